/*
 * Drives frmMain's handlers by name through the form helper and checks the controls they fill.
 * Each test gets a new frmMain whose communication object uses the program's end of linePair; a
 * transducerEnd built from a reply function answers on the other end inside its using block, and
 * outside one a refresh times out, as the first test shows. The transducer method fakes a
 * two-channel unit, and reads numbers the successful polls so readings on channel 0 come out as
 * 300, 310 and so on. Tests in the line collection do not run in parallel with one another.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using IntelligentTransducer;
using SolnoRel;
using Xunit;

namespace IT_READER.Tests
{
    /// <summary>
    /// The main window's jobs, run through its handlers with its reader port on the program's end of
    /// the line and a transducer answering at the other.
    /// </summary>
    [Collection("line")]
    public class jobsTests : IDisposable
    {
        frmMain main = new frmMain();
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test starts this at 0.
        /// </summary>
        int reads = 0;

        public jobsTests()
        {
            form.get<communication>(main, "communication").setReaderPort(linePair.open(new deviceRS232(), linePair.PROGRAM));
        }

        public void Dispose()
        {
            form.get<communication>(main, "communication").freeReaderPort();
            main.Dispose();
        }

        // Two channels: 0 a PT100 in K, 1 a pressure in Pa whose readings fail with error 0x0102.
        packet transducer(packet request)
        {
            // Type 1 is NET_UNIT and type 2 NET_CHANNEL, as their constructors set; any other
            // request is answered as NET_READ.
            if (request.type == 1)
            {
                packetNET_UNIT unit = new packetNET_UNIT();
                unit.identity = new byte[] { 0x49, 0x54, 0, 0, 0, 1, 2, 0xA5 };
                unit.model = 3102;
                unit.channels = 2;
                unit.calibration = new DateTime(2026, 3, 15);
                unit.expiry = new DateTime(2027, 3, 15);
                return unit;
            }
            if (request.type == 2)
            {
                packetNET_CHANNEL channel = new packetNET_CHANNEL();
                request.copyTo(channel);
                // Channel n gets type and measure n + 1, so channel 1 has measure 2, which
                // measureString shows as Pa.
                channel.channelType = (byte)(channel.channel + 1);
                channel.measure = (byte)(channel.channel + 1);
                channel.supply = 1.5f;
                channel.unit = channel.channel == 0 ? "PT100" : "MPX4250";
                return channel;
            }
            packetNET_READ read = new packetNET_READ();
            request.copyTo(read);
            // Channel 1 answers every read with error 0x0102; on channel 0 a start (command 1)
            // gets 0xFE00, in progress, and a poll gets a value.
            if (read.channel == 1)
                read.error = 0x0102;
            else if (read.command == 1)
                read.error = 0xFE00;
            else
                read.value = 290 + 10 * ++reads;
            return read;
        }

        T control<T>(string name)
        {
            return form.get<T>(main, name);
        }

        void refreshAndChoose(int channel)
        {
            using (new transducerEnd(transducer))
                form.call(main, "btnRefresh_Click");
            control<ComboBox>("lstChannel").SelectedIndex = channel;
        }

        void read()
        {
            using (new transducerEnd(transducer))
                form.call(main, "btnRead_Click");
        }

        [Fact]
        public void refreshShowsTheTransducerOrTheTimeout()
        {
            // No transducerEnd is open here, so nothing answers.
            form.call(main, "btnRefresh_Click");
            Assert.Equal("Timeout during communication", control<ToolStripStatusLabel>("tslInfo").Text);

            using (new transducerEnd(transducer))
                form.call(main, "btnRefresh_Click");
            Assert.Equal("OK", control<ToolStripStatusLabel>("tslInfo").Text);
            Assert.Equal("49 54 00 00 00 01 02 A5", control<TextBox>("txtIdentity").Text);
            Assert.Equal("3102", control<TextBox>("txtModel").Text);
            Assert.Equal("2", control<TextBox>("txtChannels").Text);
            Assert.Equal("15-Mar-2026", control<TextBox>("txtCalibration").Text);
            Assert.Equal("15-Mar-2027", control<TextBox>("txtExpiry").Text);
            Assert.Equal(new object[] { "0: PT100", "1: MPX4250" }, control<ComboBox>("lstChannel").Items.Cast<object>());

            // A NET_READ reply, type 3, to a channel request, type 2, fails exchangePacket's type
            // check.
            using (new transducerEnd(request => request.type == 1 ? transducer(request) : new packetNET_READ()))
                form.call(main, "btnRefresh_Click");
            Assert.Equal("Bad message type", control<ToolStripStatusLabel>("tslInfo").Text);
            // Channel 0 still shows PT100 after the failed refresh.
            control<ComboBox>("lstChannel").SelectedIndex = 0;
            Assert.Equal("PT100", control<TextBox>("txtUnit").Text);
        }

        [Fact]
        public void choosingAChannelShowsItAndEnablesRead()
        {
            refreshAndChoose(1);
            Assert.Equal("2", control<TextBox>("txtType").Text);
            // The expected text formats 1.5 in the current culture, so it matches under any
            // decimal separator.
            Assert.Equal(1.5f.ToString() + " mA", control<TextBox>("txtSupply").Text);
            Assert.Equal("MPX4250", control<TextBox>("txtUnit").Text);
            Assert.Equal("Pa", control<TextBox>("txtMeasure").Text);
            Assert.True(control<Button>("btnRead").Enabled);
        }

        [Fact]
        public void readAddsTheReadingOrTheError()
        {
            refreshAndChoose(0);
            read();
            ListBox lstRead = control<ListBox>("lstRead");
            // The poll gives 300 K, and 300 - 273.15 is the Celsius part, formatted in the current
            // culture.
            Assert.Equal("300 = " + (300f - 273.15) + "°C", lstRead.Items[0]);

            control<ComboBox>("lstChannel").SelectedIndex = 1;
            read();
            // The error code is expected as four hex digits.
            Assert.Equal("Error: 0102", lstRead.Items[1]);
        }

        [Fact]
        public void clearEmptiesTheReadings()
        {
            refreshAndChoose(0);
            read();
            form.call(main, "btnClear_Click");
            Assert.Empty(control<ListBox>("lstRead").Items);
        }

        [Fact]
        public void autoReadStartsAndStopsTheTimer()
        {
            Timer tmrRead = control<Timer>("tmrRead");
            control<CheckBox>("chkAutoRead").Checked = true;
            // Checking the box gives an interval of 10 and a timer running at 10 × 1000 = 10000
            // ms.
            Assert.Equal("10", control<TextBox>("edtAutoRead").Text);
            Assert.Equal(10000, tmrRead.Interval);
            Assert.True(tmrRead.Enabled);

            control<CheckBox>("chkAutoRead").Checked = false;
            Assert.False(tmrRead.Enabled);

            // An interval of 0 still leaves the timer at 10000 ms.
            control<TextBox>("edtAutoRead").Text = "0";
            control<CheckBox>("chkAutoRead").Checked = true;
            Assert.Equal(10000, tmrRead.Interval);
        }

        [Fact]
        public void statisticsCoverTheReadingsTakenWhileOpen()
        {
            refreshAndChoose(0);
            // Readings taken after the statistics window opens reach it: 300 and 310 give count 2,
            // minimum 300, maximum 310 and average 305.
            form.call(main, "btnStats_Click");
            frmStats stats = control<frmStats>("stats");
            Assert.True(stats.Visible);
            read();
            read();
            Assert.Equal("2", form.get<TextBox>(stats, "txtCount").Text);
            Assert.Equal("300", form.get<TextBox>(stats, "txtMinimum").Text);
            Assert.Equal("310", form.get<TextBox>(stats, "txtMaximum").Text);
            Assert.Equal("305", form.get<TextBox>(stats, "txtAverage").Text);
        }

        [Theory]
        [InlineData(0, typeof(deviceRS232))]
        [InlineData(1, typeof(deviceRS485))]
        public void portSelectionOpensTheListedPortAndHandsItOn(int driver, Type driverType)
        {
            communication communication = form.get<communication>(main, "communication");
            // Runs when the port dialog appears: it picks the driver, selects the program's line
            // end by its listed name and presses OK.
            form.whenShown("frmPortSelect", dialog =>
            {
                form.get<ComboBox>(dialog, "lstDriver").SelectedIndex = driver;
                form.get<ComboBox>(dialog, "lstPort").SelectedItem = linePair.PROGRAM;
                form.call(dialog, "btnOK_Click");
            });
            form.call(main, "btnSelectPort_Click");
            // readerPort is communication's own field; the test expects it to be the chosen driver
            // type and its flush to succeed.
            device port = form.get<device>(communication, "readerPort");
            Assert.IsType(driverType, port);
            Assert.True(port.flush());
        }

        [Fact]
        public void portSelectionWithNoPortChosenLeavesNoDevice()
        {
            frmPortSelect dialog = new frmPortSelect();
            // Closes the message about the missing port so btnOK_Click can return.
            form.whenShown("MessageBoxForm", box => box.Close());
            form.call(dialog, "btnOK_Click");
            Assert.Null(dialog.device);
            dialog.Dispose();
        }
    }
}
