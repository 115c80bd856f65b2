/*
 * Lets a user query a transducer through the reader port held by the communication object and show
 * what it reports. On first display the form asks for a port. Refresh sends one unit request, then
 * one channel request per channel, and builds a Transducer that fills both group boxes. Picking a
 * channel shows its details and enables reading. Read starts a measurement, polls until the reply
 * is no longer busy, and logs the result to the list and to the statistics window. The timer
 * repeats the read. A port must be chosen before Refresh, and Refresh must succeed before a
 * channel can be picked, because the channel list indexes the transducer field.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace IT_READER
{
    /// <summary>
    /// Main form of the transducer reader.
    /// </summary>
    public class frmMain : System.Windows.Forms.Form
    {
        private System.Windows.Forms.GroupBox grpTransducer;
        private System.Windows.Forms.Label lblChannels;
        private System.Windows.Forms.Label lblModel;
        private System.Windows.Forms.Label lblIdentity;
        private System.Windows.Forms.TextBox txtExpiry;
        private System.Windows.Forms.TextBox txtCalibration;
        private System.Windows.Forms.TextBox txtChannels;
        private System.Windows.Forms.TextBox txtModel;
        private System.Windows.Forms.TextBox txtIdentity;
        private System.Windows.Forms.Label lblExpiry;
        private System.Windows.Forms.Label lblCalibration;
        private System.Windows.Forms.GroupBox grpChannel;
        private System.Windows.Forms.Label lblUnit;
        private System.Windows.Forms.Label lblSupply;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.Label lblChannel;
        private System.Windows.Forms.TextBox txtMeasure;
        private System.Windows.Forms.TextBox txtUnit;
        private System.Windows.Forms.TextBox txtSupply;
        private System.Windows.Forms.TextBox txtType;
        private System.Windows.Forms.ComboBox lstChannel;
        private System.Windows.Forms.Label lblMeasure;
        private System.Windows.Forms.ListBox lstRead;
        private System.Windows.Forms.Button btnRead;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnSelectPort;
        private System.Windows.Forms.StatusStrip ssBottom;
        private System.Windows.Forms.ToolStripStatusLabel tslInfo;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.TextBox edtAutoRead;
        private System.Windows.Forms.CheckBox chkAutoRead;
        private System.Windows.Forms.Timer tmrRead;
        private System.Windows.Forms.Button btnStats;
        /// <summary>
        /// Null until the first Refresh that succeeds. It is then replaced as a whole, and its
        /// channel order matches the items in lstChannel.
        /// </summary>
        private IntelligentTransducer.Transducer transducer;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// One link object serves the form's whole lifetime. The port dialog rebinds it to another
        /// device but never replaces it.
        /// </summary>
        private SolnoRel.communication communication = new SolnoRel.communication();
        /// <summary>
        /// Created on first use and created again after the user closes it, since a closed form is
        /// disposed.
        /// </summary>
        private frmStats stats = null;
        private bool inTmrRead = false;

        public frmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The read timer was created with this container, so disposing the container also
            // disposes the timer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            grpTransducer = new System.Windows.Forms.GroupBox();
            txtExpiry = new System.Windows.Forms.TextBox();
            txtCalibration = new System.Windows.Forms.TextBox();
            txtChannels = new System.Windows.Forms.TextBox();
            txtModel = new System.Windows.Forms.TextBox();
            txtIdentity = new System.Windows.Forms.TextBox();
            lblExpiry = new System.Windows.Forms.Label();
            lblCalibration = new System.Windows.Forms.Label();
            lblChannels = new System.Windows.Forms.Label();
            lblModel = new System.Windows.Forms.Label();
            lblIdentity = new System.Windows.Forms.Label();
            grpChannel = new System.Windows.Forms.GroupBox();
            btnStats = new System.Windows.Forms.Button();
            edtAutoRead = new System.Windows.Forms.TextBox();
            chkAutoRead = new System.Windows.Forms.CheckBox();
            btnClear = new System.Windows.Forms.Button();
            lstRead = new System.Windows.Forms.ListBox();
            btnRead = new System.Windows.Forms.Button();
            txtMeasure = new System.Windows.Forms.TextBox();
            txtUnit = new System.Windows.Forms.TextBox();
            txtSupply = new System.Windows.Forms.TextBox();
            txtType = new System.Windows.Forms.TextBox();
            lstChannel = new System.Windows.Forms.ComboBox();
            lblMeasure = new System.Windows.Forms.Label();
            lblUnit = new System.Windows.Forms.Label();
            lblSupply = new System.Windows.Forms.Label();
            lblType = new System.Windows.Forms.Label();
            lblChannel = new System.Windows.Forms.Label();
            btnRefresh = new System.Windows.Forms.Button();
            btnSelectPort = new System.Windows.Forms.Button();
            ssBottom = new System.Windows.Forms.StatusStrip();
            tslInfo = new System.Windows.Forms.ToolStripStatusLabel();
            tmrRead = new System.Windows.Forms.Timer(components);
            grpTransducer.SuspendLayout();
            grpChannel.SuspendLayout();
            ssBottom.SuspendLayout();
            this.SuspendLayout();
            grpTransducer.Controls.Add(txtExpiry);
            grpTransducer.Controls.Add(txtCalibration);
            grpTransducer.Controls.Add(txtChannels);
            grpTransducer.Controls.Add(txtModel);
            grpTransducer.Controls.Add(txtIdentity);
            grpTransducer.Controls.Add(lblExpiry);
            grpTransducer.Controls.Add(lblCalibration);
            grpTransducer.Controls.Add(lblChannels);
            grpTransducer.Controls.Add(lblModel);
            grpTransducer.Controls.Add(lblIdentity);
            grpTransducer.Location = new System.Drawing.Point(12, 12);
            grpTransducer.Name = "grpTransducer";
            grpTransducer.Size = new System.Drawing.Size(215, 156);
            grpTransducer.TabIndex = 0;
            grpTransducer.TabStop = false;
            grpTransducer.Text = "Transducer";
            txtExpiry.Location = new System.Drawing.Point(74, 123);
            txtExpiry.Name = "txtExpiry";
            txtExpiry.ReadOnly = true;
            txtExpiry.Size = new System.Drawing.Size(135, 20);
            txtExpiry.TabIndex = 9;
            txtCalibration.Location = new System.Drawing.Point(74, 97);
            txtCalibration.Name = "txtCalibration";
            txtCalibration.ReadOnly = true;
            txtCalibration.Size = new System.Drawing.Size(135, 20);
            txtCalibration.TabIndex = 8;
            txtChannels.Location = new System.Drawing.Point(74, 71);
            txtChannels.Name = "txtChannels";
            txtChannels.ReadOnly = true;
            txtChannels.Size = new System.Drawing.Size(135, 20);
            txtChannels.TabIndex = 7;
            txtModel.Location = new System.Drawing.Point(74, 45);
            txtModel.Name = "txtModel";
            txtModel.ReadOnly = true;
            txtModel.Size = new System.Drawing.Size(135, 20);
            txtModel.TabIndex = 6;
            txtIdentity.Location = new System.Drawing.Point(74, 19);
            txtIdentity.Name = "txtIdentity";
            txtIdentity.ReadOnly = true;
            txtIdentity.Size = new System.Drawing.Size(135, 20);
            txtIdentity.TabIndex = 5;
            lblExpiry.AutoSize = true;
            lblExpiry.Location = new System.Drawing.Point(6, 126);
            lblExpiry.Name = "lblExpiry";
            lblExpiry.Size = new System.Drawing.Size(38, 13);
            lblExpiry.TabIndex = 4;
            lblExpiry.Text = "Expiry:";
            lblCalibration.AutoSize = true;
            lblCalibration.Location = new System.Drawing.Point(6, 100);
            lblCalibration.Name = "lblCalibration";
            lblCalibration.Size = new System.Drawing.Size(59, 13);
            lblCalibration.TabIndex = 3;
            lblCalibration.Text = "Calibration:";
            lblChannels.AutoSize = true;
            lblChannels.Location = new System.Drawing.Point(6, 74);
            lblChannels.Name = "lblChannels";
            lblChannels.Size = new System.Drawing.Size(54, 13);
            lblChannels.TabIndex = 2;
            lblChannels.Text = "Channels:";
            lblModel.AutoSize = true;
            lblModel.Location = new System.Drawing.Point(6, 48);
            lblModel.Name = "lblModel";
            lblModel.Size = new System.Drawing.Size(39, 13);
            lblModel.TabIndex = 1;
            lblModel.Text = "Model:";
            lblIdentity.AutoSize = true;
            lblIdentity.Location = new System.Drawing.Point(6, 22);
            lblIdentity.Name = "lblIdentity";
            lblIdentity.Size = new System.Drawing.Size(44, 13);
            lblIdentity.TabIndex = 0;
            lblIdentity.Text = "Identity:";
            grpChannel.Controls.Add(btnStats);
            grpChannel.Controls.Add(edtAutoRead);
            grpChannel.Controls.Add(chkAutoRead);
            grpChannel.Controls.Add(btnClear);
            grpChannel.Controls.Add(lstRead);
            grpChannel.Controls.Add(btnRead);
            grpChannel.Controls.Add(txtMeasure);
            grpChannel.Controls.Add(txtUnit);
            grpChannel.Controls.Add(txtSupply);
            grpChannel.Controls.Add(txtType);
            grpChannel.Controls.Add(lstChannel);
            grpChannel.Controls.Add(lblMeasure);
            grpChannel.Controls.Add(lblUnit);
            grpChannel.Controls.Add(lblSupply);
            grpChannel.Controls.Add(lblType);
            grpChannel.Controls.Add(lblChannel);
            grpChannel.Location = new System.Drawing.Point(233, 12);
            grpChannel.Name = "grpChannel";
            grpChannel.Size = new System.Drawing.Size(256, 389);
            grpChannel.TabIndex = 1;
            grpChannel.TabStop = false;
            grpChannel.Text = "Channel";
            btnStats.Location = new System.Drawing.Point(170, 357);
            btnStats.Name = "btnStats";
            btnStats.Size = new System.Drawing.Size(74, 23);
            btnStats.TabIndex = 15;
            btnStats.Text = "Statistics";
            btnStats.UseVisualStyleBackColor = true;
            btnStats.Click += new System.EventHandler(btnStats_Click);
            edtAutoRead.Location = new System.Drawing.Point(116, 331);
            edtAutoRead.Name = "edtAutoRead";
            edtAutoRead.Size = new System.Drawing.Size(128, 20);
            edtAutoRead.TabIndex = 14;
            chkAutoRead.AutoSize = true;
            chkAutoRead.Enabled = false;
            chkAutoRead.Location = new System.Drawing.Point(10, 333);
            chkAutoRead.Name = "chkAutoRead";
            chkAutoRead.Size = new System.Drawing.Size(95, 17);
            chkAutoRead.TabIndex = 13;
            chkAutoRead.Text = "Read every (s)";
            chkAutoRead.UseVisualStyleBackColor = true;
            chkAutoRead.CheckedChanged += new System.EventHandler(chkAutoRead_CheckedChanged);
            btnClear.Location = new System.Drawing.Point(10, 357);
            btnClear.Name = "btnClear";
            btnClear.Size = new System.Drawing.Size(74, 23);
            btnClear.TabIndex = 12;
            btnClear.Text = "Clear";
            btnClear.UseVisualStyleBackColor = true;
            btnClear.Click += new System.EventHandler(btnClear_Click);
            lstRead.FormattingEnabled = true;
            lstRead.Location = new System.Drawing.Point(10, 162);
            lstRead.Name = "lstRead";
            lstRead.Size = new System.Drawing.Size(234, 160);
            lstRead.TabIndex = 11;
            btnRead.Enabled = false;
            btnRead.Location = new System.Drawing.Point(90, 357);
            btnRead.Name = "btnRead";
            btnRead.Size = new System.Drawing.Size(74, 23);
            btnRead.TabIndex = 10;
            btnRead.Text = "Read";
            btnRead.UseVisualStyleBackColor = true;
            btnRead.Click += new System.EventHandler(btnRead_Click);
            txtMeasure.Location = new System.Drawing.Point(73, 123);
            txtMeasure.Name = "txtMeasure";
            txtMeasure.ReadOnly = true;
            txtMeasure.Size = new System.Drawing.Size(135, 20);
            txtMeasure.TabIndex = 9;
            txtUnit.Location = new System.Drawing.Point(73, 97);
            txtUnit.Name = "txtUnit";
            txtUnit.ReadOnly = true;
            txtUnit.Size = new System.Drawing.Size(135, 20);
            txtUnit.TabIndex = 8;
            txtSupply.Location = new System.Drawing.Point(73, 71);
            txtSupply.Name = "txtSupply";
            txtSupply.ReadOnly = true;
            txtSupply.Size = new System.Drawing.Size(135, 20);
            txtSupply.TabIndex = 7;
            txtType.Location = new System.Drawing.Point(73, 45);
            txtType.Name = "txtType";
            txtType.ReadOnly = true;
            txtType.Size = new System.Drawing.Size(135, 20);
            txtType.TabIndex = 6;
            lstChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            lstChannel.FormattingEnabled = true;
            lstChannel.Location = new System.Drawing.Point(73, 19);
            lstChannel.Name = "lstChannel";
            lstChannel.Size = new System.Drawing.Size(135, 21);
            lstChannel.TabIndex = 5;
            lstChannel.SelectedIndexChanged += new System.EventHandler(lstChannel_SelectedIndexChanged);
            lblMeasure.AutoSize = true;
            lblMeasure.Location = new System.Drawing.Point(7, 126);
            lblMeasure.Name = "lblMeasure";
            lblMeasure.Size = new System.Drawing.Size(48, 13);
            lblMeasure.TabIndex = 4;
            lblMeasure.Text = "Measure";
            lblUnit.AutoSize = true;
            lblUnit.Location = new System.Drawing.Point(7, 100);
            lblUnit.Name = "lblUnit";
            lblUnit.Size = new System.Drawing.Size(29, 13);
            lblUnit.TabIndex = 3;
            lblUnit.Text = "Unit:";
            lblSupply.AutoSize = true;
            lblSupply.Location = new System.Drawing.Point(7, 74);
            lblSupply.Name = "lblSupply";
            lblSupply.Size = new System.Drawing.Size(42, 13);
            lblSupply.TabIndex = 2;
            lblSupply.Text = "Supply:";
            lblType.AutoSize = true;
            lblType.Location = new System.Drawing.Point(6, 48);
            lblType.Name = "lblType";
            lblType.Size = new System.Drawing.Size(34, 13);
            lblType.TabIndex = 1;
            lblType.Text = "Type:";
            lblChannel.AutoSize = true;
            lblChannel.Location = new System.Drawing.Point(6, 22);
            lblChannel.Name = "lblChannel";
            lblChannel.Size = new System.Drawing.Size(49, 13);
            lblChannel.TabIndex = 0;
            lblChannel.Text = "Channel:";
            btnRefresh.Location = new System.Drawing.Point(12, 174);
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Size = new System.Drawing.Size(209, 23);
            btnRefresh.TabIndex = 2;
            btnRefresh.Text = "Refresh transducer";
            btnRefresh.UseVisualStyleBackColor = true;
            btnRefresh.Click += new System.EventHandler(btnRefresh_Click);
            btnSelectPort.Location = new System.Drawing.Point(12, 366);
            btnSelectPort.Name = "btnSelectPort";
            btnSelectPort.Size = new System.Drawing.Size(209, 23);
            btnSelectPort.TabIndex = 3;
            btnSelectPort.Text = "Select port";
            btnSelectPort.UseVisualStyleBackColor = true;
            btnSelectPort.Click += new System.EventHandler(btnSelectPort_Click);
            ssBottom.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { tslInfo });
            ssBottom.Location = new System.Drawing.Point(0, 408);
            ssBottom.Name = "ssBottom";
            ssBottom.Size = new System.Drawing.Size(499, 22);
            ssBottom.TabIndex = 4;
            tslInfo.Name = "tslInfo";
            tslInfo.Size = new System.Drawing.Size(0, 17);
            tmrRead.Tick += new System.EventHandler(tmrRead_Tick);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(499, 430);
            this.Controls.Add(ssBottom);
            this.Controls.Add(btnSelectPort);
            this.Controls.Add(btnRefresh);
            this.Controls.Add(grpChannel);
            this.Controls.Add(grpTransducer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmMain";
            this.Text = "Intelligent Transducer";
            this.Shown += new System.EventHandler(frmMain_Shown);
            grpTransducer.ResumeLayout(false);
            grpTransducer.PerformLayout();
            grpChannel.ResumeLayout(false);
            grpChannel.PerformLayout();
            ssBottom.ResumeLayout(false);
            ssBottom.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Releases the current port before the dialog so a new one can be bound. Choosing no
        /// device closes this form. Forms shown with ShowDialog are not disposed when they close,
        /// so the dialog is disposed here.
        /// </summary>
        private void btnSelectPort_Click(object sender, System.EventArgs e)
        {
            frmPortSelect portSelect = new frmPortSelect();
            communication.freeReaderPort();
            portSelect.ShowDialog();
            if (portSelect.device == null)
                Close();
            else
                communication.setReaderPort(portSelect.device);
            portSelect.Dispose();
        }

        /// <summary>
        /// Shown fires once, so the port dialog runs before any packet can be exchanged.
        /// </summary>
        private void frmMain_Shown(object sender, System.EventArgs e)
        {
            btnSelectPort_Click(null, null);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits separated by spaces, so {0x0A, 0xFF} gives
        /// "0A FF" and an empty array gives "".
        /// </summary>
        private string byteArrayToString(byte[] bytes)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (byte b in bytes)
            {
                if (sb.Length != 0)
                    sb.Append(" ");
                sb.Append(string.Format("{0:X2}", b));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds the channel list from scratch with items of the form "index: unit". A null
        /// channel gives an item such as "3: " with no unit.
        /// </summary>
        private void showTransducerData(IntelligentTransducer.Transducer transducer)
        {
            txtIdentity.Text = byteArrayToString(transducer.identity);
            txtModel.Text = "" + transducer.model;
            txtChannels.Text = "" + transducer.channels.Count;
            txtCalibration.Text = string.Format("{0:dd-MMM-yyyy}", transducer.calibration);
            txtExpiry.Text = string.Format("{0:dd-MMM-yyyy}", transducer.expiry);
            lstChannel.Items.Clear();
            for (int i = 0; i < transducer.channels.Count; i++)
            {
                string item = i.ToString() + ": ";
                if (transducer.channels[i] != null)
                    item += transducer.channels[i].unit;
                lstChannel.Items.Add(item);
            }
        }

        /// <summary>
        /// Disabling also unchecks auto-read and stops the timer, so no timed read can start while
        /// reading is off.
        /// </summary>
        private void enableRead(bool how)
        {
            btnRead.Enabled = how;
            chkAutoRead.Enabled = how;
            if (!how)
            {
                chkAutoRead.Checked = false;
                tmrRead.Enabled = false;
            }
        }

        private void btnRefresh_Click(object sender, System.EventArgs e)
        {
            // Reading is turned off for the whole refresh and stays off if it fails, until a
            // channel is picked again.
            enableRead(false);
            SolnoRel.packetNET_UNIT unitRequest = new SolnoRel.packetNET_UNIT();
            SolnoRel.packetNET_UNIT unitReply = new SolnoRel.packetNET_UNIT();
            IntelligentTransducer.Transducer newTransducer;
            try
            {
                communication.exchangePacket(unitRequest, unitReply, 500);
                // The new transducer replaces the field only once all its channels are fetched, so
                // after a failed request the field still matches the channel list shown.
                newTransducer = new IntelligentTransducer.Transducer();
                newTransducer.fillFromPacket(unitReply);
            }
            catch (SolnoRel.error ex)
            {
                tslInfo.Text = ex.Message;
                return;
            }

            SolnoRel.packetNET_CHANNEL channelRequest = new SolnoRel.packetNET_CHANNEL();
            SolnoRel.packetNET_CHANNEL channelReply = new SolnoRel.packetNET_CHANNEL();
            try
            {
                // The channel count comes from the unit reply. Channels are fetched in index order
                // with a 500 ms timeout each, and the first error stops the loop.
                for (int i = 0; i < newTransducer.channels.Count; i++)
                {
                    channelRequest.channel = (ushort)i;
                    communication.exchangePacket(channelRequest, channelReply, 500);
                    IntelligentTransducer.Channel channel = new IntelligentTransducer.Channel();
                    channel.fillFromPacket(channelReply);
                    newTransducer.channels[i] = channel;
                }
                tslInfo.Text = "OK";
            }
            catch (SolnoRel.error ex)
            {
                tslInfo.Text = ex.Message;
                return;
            }
            transducer = newTransducer;
            showTransducerData(transducer);
        }

        /// <summary>
        /// The selected index is used directly as a channel index, which relies on the items having
        /// been built from this same transducer. An index of -1 clears the fields and turns reading
        /// off.
        /// </summary>
        private void lstChannel_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (lstChannel.SelectedIndex >= 0)
            {
                IntelligentTransducer.Channel channel = transducer.channels[lstChannel.SelectedIndex];
                txtType.Text = channel.type.ToString();
                txtSupply.Text = channel.supply.ToString() + " mA";
                txtUnit.Text = channel.unit;
                txtMeasure.Text = channel.measureString();
                enableRead(true);
            }
            else
            {
                txtType.Text = "";
                txtSupply.Text = "";
                txtUnit.Text = "";
                txtMeasure.Text = "";
                enableRead(false);
            }
        }

        /// <summary>
        /// Setting Visible shows the window without blocking this form, so readings can keep
        /// arriving while it is open.
        /// </summary>
        private void btnStats_Click(object sender, System.EventArgs e)
        {
            if (stats == null || stats.IsDisposed)
                stats = new frmStats();
            stats.Visible = true;
        }

        /// <summary>
        /// Command 1 starts a measurement on the selected channel. Command 0 then polls while the
        /// high byte of the error is 0xFE, pausing 500 ms between polls. For example, replies of
        /// 0xFE01 that keep coming for more than 5000 ms after the first reply end with "Measure
        /// not completed".
        /// </summary>
        private void btnRead_Click(object sender, System.EventArgs e)
        {
            SolnoRel.packetNET_READ request = new SolnoRel.packetNET_READ();
            SolnoRel.packetNET_READ reply = new SolnoRel.packetNET_READ();
            try
            {
                request.command = 1;
                request.channel = (ushort)lstChannel.SelectedIndex;
                communication.exchangePacket(request, reply, 5000);
                int start = System.Environment.TickCount;
                request.command = 0;
                while ((reply.error & 0xFF00) == 0xFE00)
                {
                    request.command = 0;
                    communication.exchangePacket(request, reply, 5000);
                    System.Threading.Thread.Sleep(500);
                    if (System.Environment.TickCount - start > 5000)
                    {
                        lstRead.Items.Add("Measure not completed");
                        return;
                    }
                }

                // Error 0 logs the value. When the measure box reads exactly "K", a Celsius figure
                // is added, so 300 becomes "300 = about 26.85°C". Any other code is logged as four
                // hex digits, so 0x0102 becomes "Error: 0102".
                if (reply.error == 0)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    sb.Append(reply.value.ToString());
                    if (txtMeasure.Text.Equals("K"))
                    {
                        sb.Append(" = ");
                        sb.Append(reply.value - 273.15);
                        sb.Append("°C");
                    }
                    lstRead.Items.Add(sb.ToString());
                }
                else
                    lstRead.Items.Add("Error: " + string.Format("{0:X4}", reply.error));

                // Only a reading without error is passed to the stats window.
                if (stats != null && reply.error == 0)
                    stats.addSample(reply.value);
                // Selecting the last item scrolls the list to the newest line.
                lstRead.SelectedIndex = lstRead.Items.Count - 1;
            }
            catch (SolnoRel.error ex)
            {
                // Link errors go to both the list and the status bar. Exceptions of other types
                // are not caught here.
                lstRead.Items.Add(ex.Message);
                tslInfo.Text = ex.Message;
            }
        }

        private void btnClear_Click(object sender, System.EventArgs e)
        {
            lstRead.Items.Clear();
        }

        private void chkAutoRead_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkAutoRead.Checked)
            {
                uint seconds;
                // Text that is empty or not a whole number from 1 to int.MaxValue / 1000 falls back
                // to 10 seconds and is written back to the box, so the interval stays a positive int.
                if (!uint.TryParse(edtAutoRead.Text, out seconds) || seconds == 0 || seconds > int.MaxValue / 1000)
                {
                    seconds = 10;
                    edtAutoRead.Text = "10";
                }
                // Seconds become milliseconds, so "2" gives an interval of 2000.
                tmrRead.Interval = (int)seconds * 1000;
                tmrRead.Enabled = true;
            }
            else
                tmrRead.Enabled = false;
        }

        /// <summary>
        /// The arguments are not used by the read handler. Each tick reads whichever channel is
        /// selected at that moment.
        /// </summary>
        private void tmrRead_Tick(object sender, System.EventArgs e)
        {
            if (inTmrRead)
                return;
            btnRead_Click(null, null);
        }
    }
}
