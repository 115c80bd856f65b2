/*
 * Lets the user pick a serial driver (RS232 or RS485), one of the ports that driver lists, and a
 * baud rate, then opens that port and hands it over through device with DialogResult OK. Each
 * change of driver builds a new driver object and refills the port list from its listDevices, so
 * the port index passed to open refers to that driver's own list. Cancel closes the dialog without
 * setting device.
 */
using System;
using System.Windows.Forms;

namespace IT_READER
{
    /// <summary>
    /// Chooses the driver, port and baud rate of the reader and opens the port.
    /// </summary>
    public class frmPortSelect : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblDriver;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label lblBaud;
        private System.Windows.Forms.ComboBox lstDriver;
        private System.Windows.Forms.ComboBox lstPort;
        private System.Windows.Forms.ComboBox lstBaud;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// The open reader port; null while no port was chosen.
        /// </summary>
        public SolnoRel.device device = null;
        /// <summary>
        /// The driver behind the current port list; it is replaced on every driver change and
        /// becomes device only once it has opened a port.
        /// </summary>
        private SolnoRel.device driver;

        public frmPortSelect()
        {
            InitializeComponent();
            // Moving from no selection to index 0 raises lstDriver_SelectedIndexChanged, which
            // creates the RS232 driver and fills the port list.
            lstDriver.SelectedIndex = 0;
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            lblDriver = new System.Windows.Forms.Label();
            lblPort = new System.Windows.Forms.Label();
            lblBaud = new System.Windows.Forms.Label();
            lstDriver = new System.Windows.Forms.ComboBox();
            lstPort = new System.Windows.Forms.ComboBox();
            lstBaud = new System.Windows.Forms.ComboBox();
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            lblDriver.AutoSize = true;
            lblDriver.Location = new System.Drawing.Point(12, 15);
            lblDriver.Name = "lblDriver";
            lblDriver.Size = new System.Drawing.Size(38, 13);
            lblDriver.TabIndex = 0;
            lblDriver.Text = "Driver:";
            lblPort.AutoSize = true;
            lblPort.Location = new System.Drawing.Point(12, 42);
            lblPort.Name = "lblPort";
            lblPort.Size = new System.Drawing.Size(29, 13);
            lblPort.TabIndex = 1;
            lblPort.Text = "Port:";
            lblBaud.AutoSize = true;
            lblBaud.Location = new System.Drawing.Point(12, 69);
            lblBaud.Name = "lblBaud";
            lblBaud.Size = new System.Drawing.Size(56, 13);
            lblBaud.TabIndex = 2;
            lblBaud.Text = "Baud rate:";
            lstDriver.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            lstDriver.FormattingEnabled = true;
            lstDriver.Items.AddRange(new object[] { "RS232", "RS485" });
            lstDriver.Location = new System.Drawing.Point(74, 12);
            lstDriver.Name = "lstDriver";
            lstDriver.Size = new System.Drawing.Size(135, 21);
            lstDriver.TabIndex = 3;
            lstDriver.SelectedIndexChanged += new System.EventHandler(lstDriver_SelectedIndexChanged);
            lstPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            lstPort.FormattingEnabled = true;
            lstPort.Location = new System.Drawing.Point(74, 39);
            lstPort.Name = "lstPort";
            lstPort.Size = new System.Drawing.Size(135, 21);
            lstPort.TabIndex = 4;
            lstBaud.FormattingEnabled = true;
            lstBaud.Items.AddRange(new object[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" });
            lstBaud.Location = new System.Drawing.Point(74, 66);
            lstBaud.Name = "lstBaud";
            lstBaud.Size = new System.Drawing.Size(135, 21);
            lstBaud.TabIndex = 5;
            lstBaud.Text = "9600";
            btnOK.Location = new System.Drawing.Point(54, 98);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(74, 23);
            btnOK.TabIndex = 6;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new System.EventHandler(btnOK_Click);
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(135, 98);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(74, 23);
            btnCancel.TabIndex = 7;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            this.AcceptButton = btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = btnCancel;
            this.ClientSize = new System.Drawing.Size(221, 133);
            this.Controls.Add(btnCancel);
            this.Controls.Add(btnOK);
            this.Controls.Add(lstBaud);
            this.Controls.Add(lstPort);
            this.Controls.Add(lstDriver);
            this.Controls.Add(lblBaud);
            this.Controls.Add(lblPort);
            this.Controls.Add(lblDriver);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPortSelect";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select port";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private void lstDriver_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Index 1 is RS485 in lstDriver's item order; any other index gives RS232.
            if (lstDriver.SelectedIndex == 1)
                driver = new SolnoRel.deviceRS485();
            else
                driver = new SolnoRel.deviceRS232();
            // Clearing first drops the previous driver's ports, so list positions match the new
            // driver's listDevices result.
            lstPort.Items.Clear();
            lstPort.Items.AddRange(driver.listDevices());
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            uint baud;
            // The checks run in order and stop at the first failure, which shows a message and
            // leaves the dialog open; lstBaud is editable, so text such as "abc" or "-1" fails
            // TryParse.
            if (lstPort.SelectedIndex < 0)
                MessageBox.Show("Choose a port.", Text);
            else if (!uint.TryParse(lstBaud.Text, out baud))
                MessageBox.Show("The baud rate must be a whole number.", Text);
            // The driver opens the port by its index in the list it returned.
            else if (!driver.open(lstPort.SelectedIndex, baud))
                MessageBox.Show("Port " + lstPort.Text + " could not be opened.", Text);
            else
            {
                device = driver;
                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }
    }
}
