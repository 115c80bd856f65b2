// Stand-in for the reader and its intelligent transducer at the other end of the serial line: it
// answers the NET_UNIT, NET_CHANNEL and NET_READ requests from a description file (see
// stubs/transducer.txt). Usage: TransducerSim.exe <port> <description file> [--rs485]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SolnoRel;

namespace TransducerSim
{
    class simChannel
    {
        public byte type;
        public byte measure;
        public float supply;
        public string unit;
        public List<float> values = new List<float>();
        public int next = 0;
    }

    // The half-duplex line: every byte received is sent back as its echo.
    class echoLine : device
    {
        device port;
        public echoLine(device port) { this.port = port; }
        public string[] listDevices() { return port.listDevices(); }
        public bool open(int device, uint baud) { return port.open(device, baud); }
        public bool close() { return port.close(); }
        public bool flush() { return port.flush(); }
        public bool synchronize() { return port.synchronize(); }
        public bool signal(bool on) { return port.signal(on); }
        public bool putByte(byte b) { return port.putByte(b); }
        public bool getByte(ref byte b) { return port.getByte(ref b) && port.putByte(b); }
    }

    class Program
    {
        static byte[] identity = new byte[8];
        static ushort model;
        static DateTime calibration, expiry;
        static List<simChannel> channels = new List<simChannel>();

        static void load(string fileName)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            foreach (string line in File.ReadAllLines(fileName))
            {
                string[] w = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length < 2 || w[0].StartsWith("#"))
                    continue;
                switch (w[0])
                {
                    case "identity":
                        for (int i = 0; i < 8 && i + 1 < w.Length; i++)
                            identity[i] = byte.Parse(w[i + 1], NumberStyles.HexNumber);
                        break;
                    case "model": model = ushort.Parse(w[1]); break;
                    case "calibration": calibration = DateTime.ParseExact(w[1], "yyyy-MM-dd", inv); break;
                    case "expiry": expiry = DateTime.ParseExact(w[1], "yyyy-MM-dd", inv); break;
                    case "channel":
                        simChannel c = new simChannel();
                        c.type = byte.Parse(w[1]);
                        c.measure = byte.Parse(w[2]);
                        c.supply = float.Parse(w[3], inv);
                        c.unit = w[4];
                        for (int i = 5; i < w.Length; i++)
                            c.values.Add(float.Parse(w[i], inv));
                        channels.Add(c);
                        break;
                }
            }
        }

        static packet answer(packet request)
        {
            if (request.type == new packetNET_UNIT().type)
            {
                packetNET_UNIT unit = new packetNET_UNIT();
                unit.identity = identity;
                unit.model = model;
                unit.channels = (ushort)channels.Count;
                unit.calibration = calibration;
                unit.expiry = expiry;
                return unit;
            }
            if (request.type == new packetNET_CHANNEL().type)
            {
                packetNET_CHANNEL reply = new packetNET_CHANNEL();
                request.copyTo(reply);
                if (reply.channel < channels.Count)
                {
                    simChannel c = channels[reply.channel];
                    reply.channelType = c.type;
                    reply.measure = c.measure;
                    reply.supply = c.supply;
                    reply.unit = c.unit;
                }
                return reply;
            }
            packetNET_READ read = new packetNET_READ();
            request.copyTo(read);
            if (read.channel >= channels.Count)
                read.error = 0x0001;
            else if (read.command == 1)
                read.error = 0xFE00;
            else
            {
                simChannel c = channels[read.channel];
                read.error = 0;
                read.value = c.values[c.next];
                c.next = (c.next + 1) % c.values.Count;
            }
            return read;
        }

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: TransducerSim.exe <port> <description file> [--rs485]");
                return 2;
            }
            load(args[1]);
            deviceRS232 port = new deviceRS232();
            int index = Array.IndexOf(port.listDevices(), args[0]);
            if (index < 0 || !port.open(index, 9600))
            {
                Console.Error.WriteLine("Cannot open " + args[0]);
                return 1;
            }
            communication line = new communication();
            line.setReaderPort(Array.IndexOf(args, "--rs485") > 1 ? (device)new echoLine(port) : port);
            Console.WriteLine("TransducerSim answering on " + args[0]);
            while (true)
            {
                packet request = new packet();
                try
                {
                    line.receivePacket(request, 1000);
                }
                catch (error)
                {
                    continue;
                }
                packet reply = answer(request);
                reply.dest = packet.MASTER_ID;
                reply.source = request.dest;
                reply.type = request.type;
                reply.sequence = request.sequence;
                line.sendPacket(reply);
            }
        }
    }
}
