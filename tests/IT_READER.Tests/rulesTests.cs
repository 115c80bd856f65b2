/*
 * Checks the frames and error paths of communication and the buffering and echo rules of the two
 * drivers, over the pty pair shared through the "line" collection. xUnit builds a new instance for
 * each test, so every test gets its own communication for the program's end and a freshly opened
 * driver on the transducer's end, and Dispose releases both. Tests that need the program's end
 * open it themselves, and send pushes raw bytes from the other side.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using IntelligentTransducer;
using SolnoRel;
using Xunit;

namespace IT_READER.Tests
{
    /// <summary>
    /// The frames and error paths of communication and the drivers' rules, over the pty pair.
    /// </summary>
    [Collection("line")]
    public class rulesTests : IDisposable
    {
        communication program = new communication();
        /// <summary>
        /// Opened for every test. A test that needs this end taken by transducerEnd must close it
        /// first.
        /// </summary>
        deviceRS232 transducerPort = linePair.open(new deviceRS232(), linePair.TRANSDUCER);

        public void Dispose()
        {
            program.freeReaderPort();
            transducerPort.close();
        }

        // Writes bytes from the transducer's end; its driver sends buffered bytes before a read.
        void send(params byte[] bytes)
        {
            byte b = 0;
            foreach (byte x in bytes)
                transducerPort.putByte(x);
            transducerPort.getByte(ref b);
        }

        [Fact]
        public void aFrameGoesOverTheLineWhole()
        {
            program.setReaderPort(linePair.open(new deviceRS232(), linePair.PROGRAM));
            communication transducer = new communication();
            transducer.setReaderPort(transducerPort);
            send(0x00, 0x13);
            packetNET_CHANNEL sent = new packetNET_CHANNEL();
            sent.dest = packet.MASTER_ID;
            sent.sequence = 0x1234;
            sent.channel = 0x0102;
            sent.channelType = 7;
            sent.measure = 1;
            sent.supply = 1.5f;
            sent.unit = "PT100";
            transducer.sendPacket(sent);
            // With no bytes, send only does the read, which pushes out the frame that sendPacket
            // left buffered.
            send();

            packetNET_CHANNEL received = new packetNET_CHANNEL();
            program.receivePacket(received, 1000);
            // Source is expected to be MASTER_ID as well. For this NET_CHANNEL the type must be 2,
            // the size 24, and the sequence must come back as 0x1234.
            Assert.Equal(new object[] { packet.MASTER_ID, packet.MASTER_ID, (byte)2, (ushort)24, (ushort)0x1234 },
                new object[] { received.dest, received.source, received.type, received.size, received.sequence });
            // Only the 24 content bytes that the size covers are compared.
            Assert.Equal(sent.content.Take(24), received.content.Take(24));
        }

        [Fact]
        public void exchangeFailsWithNoPortARefusedByteNoAnswerOrAnotherType()
        {
            // Without any port set, the exchange fails with errorNOPORT.
            Assert.Throws<errorNOPORT>(() => program.exchangePacket(new packetNET_UNIT(), new packetNET_UNIT(), 100));
            // A driver that was set but never opened gives errorTIMEOUT instead.
            program.setReaderPort(new deviceRS232());
            Assert.Throws<errorTIMEOUT>(() => program.exchangePacket(new packetNET_UNIT(), new packetNET_UNIT(), 100));

            program.setReaderPort(linePair.open(new deviceRS232(), linePair.PROGRAM));
            // The line is open, but nothing answers, so the exchange times out after 200 ms.
            Assert.Throws<errorTIMEOUT>(() => program.exchangePacket(new packetNET_UNIT(), new packetNET_UNIT(), 200));
            // Frees the transducer's end so that transducerEnd can open it.
            transducerPort.close();
            // The reply is a NET_READ where a NET_UNIT is awaited, so the exchange throws
            // errorBADTYPE.
            using (new transducerEnd(request => new packetNET_READ()))
                Assert.Throws<errorBADTYPE>(() => program.exchangePacket(new packetNET_UNIT(), new packetNET_UNIT(), 1000));
        }

        [Fact]
        public void receiveRejectsAnOversizeOrBadChecksumFrame()
        {
            program.setReaderPort(linePair.open(new deviceRS232(), linePair.PROGRAM));
            // The first frame must be refused for its size. The last two frames differ only in
            // their final byte, so the second fails on its checksum alone and the third is
            // accepted.
            send(0x55, 0, 0xFF, 3, 0x03, 0x02, 1, 0);
            Assert.Throws<errorFORMAT>(() => program.receivePacket(new packet(), 500));
            send(0x55, 0, 0xFF, 3, 1, 0, 1, 0, 0x42, 0x45);
            Assert.Throws<errorFORMAT>(() => program.receivePacket(new packet(), 500));
            send(0x55, 0, 0xFF, 3, 1, 0, 1, 0, 0x42, 0x46);
            program.receivePacket(new packet(), 500);
        }

        [Fact]
        public void rs232SendsBufferedBytesWhenFullOrBeforeARead()
        {
            deviceRS232 port = linePair.open(new deviceRS232(), linePair.PROGRAM);
            program.setReaderPort(port);
            byte b = 0;
            port.putByte(1);
            port.putByte(2);
            // Two bytes sit in the buffer with nothing sent until the read that follows.
            Thread.Sleep(100);
            Assert.False(transducerPort.getByte(ref b));
            port.getByte(ref b);
            Assert.Equal(new byte[] { 1, 2 }, linePair.receive(transducerPort, 2));

            // Sixty-four puts without any read still all arrive in order.
            for (int i = 0; i < 64; i++)
                port.putByte((byte)i);
            Assert.Equal(Enumerable.Range(0, 64).Select(i => (byte)i), linePair.receive(transducerPort, 64));
        }

        [Fact]
        public void rs485WantsTheEchoOfEachByteAndKeepsItOutOfTheData()
        {
            deviceRS485 port = linePair.open(new deviceRS485(), linePair.PROGRAM);
            program.setReaderPort(port);
            byte b = 0;
            Assert.True(port.putByte(0x11));
            Assert.Equal(new byte[] { 0x11 }, linePair.receive(transducerPort, 1));
            // The echo of 0x11 comes back from the other end, so the next put succeeds.
            send(0x11);
            Assert.True(port.putByte(0x22));
            Assert.Equal(new byte[] { 0x22 }, linePair.receive(transducerPort, 1));
            // A wrong echo for 0x22 makes the following put return false.
            send(0x99);
            Assert.False(port.putByte(0x33));

            // After that failure, puts succeed again. With no echo and no data arriving, getByte
            // finds nothing.
            Assert.True(port.putByte(0x44));
            Assert.False(port.getByte(ref b));

            Assert.True(port.putByte(0x55));
            // getByte drops the echo 0x55 and returns only the data byte 0x66.
            send(0x55, 0x66);
            Assert.True(port.getByte(ref b));
            Assert.Equal(0x66, b);
        }

        [Theory]
        [InlineData(typeof(deviceRS232))]
        [InlineData(typeof(deviceRS485))]
        public void aListedPortThatFailsToOpenIsNotKept(Type driverType)
        {
            // A plain file named like a port is expected to be listed but to fail to open. After a
            // failed open, putByte must also fail, so nothing of that port is kept.
            File.WriteAllText("/dev/ttyUSB29", "");
            device port = (device)Activator.CreateInstance(driverType);
            try
            {
                Assert.False(port.open(Array.IndexOf(port.listDevices(), "/dev/ttyUSB29"), 9600));
                Assert.False(port.putByte(1));
            }
            finally
            {
                // Removed even when an assertion fails, so later listDevices calls do not see it.
                File.Delete("/dev/ttyUSB29");
            }
        }

        [Theory]
        [InlineData(0, "")]
        [InlineData(1, "K")]
        [InlineData(2, "Pa")]
        [InlineData(3, "V")]
        [InlineData(4, "A")]
        [InlineData(5, "Ohm")]
        [InlineData(9, "9")]
        public void measureStringGivesTheSymbolOrTheCode(byte measure, string symbol)
        {
            // Codes 1 to 5 give their unit symbols, 0 gives an empty string, and an unmapped code
            // such as 9 comes back as its decimal digits.
            Channel channel = new Channel();
            channel.measure = measure;
            Assert.Equal(symbol, channel.measureString());
        }
    }
}
