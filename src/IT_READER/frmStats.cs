/*
 * Keeps a running count, minimum, maximum and sum of the readings passed to addSample and shows
 * them, with the average, in read-only text boxes. Nothing resets the totals, so they cover every
 * sample since the form was constructed.
 */
using System;
using System.Windows.Forms;

namespace IT_READER
{
    /// <summary>
    /// Statistics of the readings taken since the window was created.
    /// </summary>
    public class frmStats : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblCount;
        private System.Windows.Forms.Label lblMinimum;
        private System.Windows.Forms.Label lblMaximum;
        private System.Windows.Forms.Label lblAverage;
        private System.Windows.Forms.TextBox txtCount;
        private System.Windows.Forms.TextBox txtMinimum;
        private System.Windows.Forms.TextBox txtMaximum;
        private System.Windows.Forms.TextBox txtAverage;

        /// <summary>
        /// While count is 0, minimum and maximum hold no reading yet, and the first sample sets
        /// both.
        /// </summary>
        private int count = 0;
        private float minimum;
        private float maximum;
        /// <summary>
        /// The average is sum / count: readings 300 and 310 give 610 / 2 = 305.
        /// </summary>
        private double sum = 0;

        public frmStats()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            lblCount = new System.Windows.Forms.Label();
            lblMinimum = new System.Windows.Forms.Label();
            lblMaximum = new System.Windows.Forms.Label();
            lblAverage = new System.Windows.Forms.Label();
            txtCount = new System.Windows.Forms.TextBox();
            txtMinimum = new System.Windows.Forms.TextBox();
            txtMaximum = new System.Windows.Forms.TextBox();
            txtAverage = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            lblCount.AutoSize = true;
            lblCount.Location = new System.Drawing.Point(12, 15);
            lblCount.Name = "lblCount";
            lblCount.Size = new System.Drawing.Size(47, 13);
            lblCount.TabIndex = 0;
            lblCount.Text = "Number:";
            lblMinimum.AutoSize = true;
            lblMinimum.Location = new System.Drawing.Point(12, 41);
            lblMinimum.Name = "lblMinimum";
            lblMinimum.Size = new System.Drawing.Size(51, 13);
            lblMinimum.TabIndex = 1;
            lblMinimum.Text = "Minimum:";
            lblMaximum.AutoSize = true;
            lblMaximum.Location = new System.Drawing.Point(12, 67);
            lblMaximum.Name = "lblMaximum";
            lblMaximum.Size = new System.Drawing.Size(54, 13);
            lblMaximum.TabIndex = 2;
            lblMaximum.Text = "Maximum:";
            lblAverage.AutoSize = true;
            lblAverage.Location = new System.Drawing.Point(12, 93);
            lblAverage.Name = "lblAverage";
            lblAverage.Size = new System.Drawing.Size(50, 13);
            lblAverage.TabIndex = 3;
            lblAverage.Text = "Average:";
            txtCount.Location = new System.Drawing.Point(80, 12);
            txtCount.Name = "txtCount";
            txtCount.ReadOnly = true;
            txtCount.Size = new System.Drawing.Size(135, 20);
            txtCount.TabIndex = 4;
            txtCount.Text = "0";
            txtMinimum.Location = new System.Drawing.Point(80, 38);
            txtMinimum.Name = "txtMinimum";
            txtMinimum.ReadOnly = true;
            txtMinimum.Size = new System.Drawing.Size(135, 20);
            txtMinimum.TabIndex = 5;
            txtMaximum.Location = new System.Drawing.Point(80, 64);
            txtMaximum.Name = "txtMaximum";
            txtMaximum.ReadOnly = true;
            txtMaximum.Size = new System.Drawing.Size(135, 20);
            txtMaximum.TabIndex = 6;
            txtAverage.Location = new System.Drawing.Point(80, 90);
            txtAverage.Name = "txtAverage";
            txtAverage.ReadOnly = true;
            txtAverage.Size = new System.Drawing.Size(135, 20);
            txtAverage.TabIndex = 7;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(227, 122);
            this.Controls.Add(txtAverage);
            this.Controls.Add(txtMaximum);
            this.Controls.Add(txtMinimum);
            this.Controls.Add(txtCount);
            this.Controls.Add(lblAverage);
            this.Controls.Add(lblMaximum);
            this.Controls.Add(lblMinimum);
            this.Controls.Add(lblCount);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmStats";
            this.Text = "Statistics";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Adds a reading and brings the number, minimum, maximum and average up to date.
        /// </summary>
        public void addSample(float value)
        {
            if (count == 0 || value < minimum)
                minimum = value;
            if (count == 0 || value > maximum)
                maximum = value;
            count++;
            sum += value;
            txtCount.Text = count.ToString();
            txtMinimum.Text = minimum.ToString();
            txtMaximum.Text = maximum.ToString();
            txtAverage.Text = (sum / count).ToString();
        }
    }
}
