using System;
using System.Collections.Generic;

namespace IntelligentTransducer
{
    /// <summary>
    /// The transducer as its NET_UNIT reply describes it.
    /// </summary>
    public class Transducer
    {
        public byte[] identity;
        public ushort model;
        public List<Channel> channels = new List<Channel>();
        public DateTime calibration;
        public DateTime expiry;

        /// <summary>
        /// Copies the unit data; channels becomes a list of that many empty slots, filled by index
        /// as each channel is fetched.
        /// </summary>
        public void fillFromPacket(SolnoRel.packetNET_UNIT reply)
        {
            identity = reply.identity;
            model = reply.model;
            channels = new List<Channel>(new Channel[reply.channels]);
            calibration = reply.calibration;
            expiry = reply.expiry;
        }
    }

    /// <summary>
    /// One channel of the transducer as its NET_CHANNEL reply describes it.
    /// </summary>
    public class Channel
    {
        public byte type;
        public float supply;
        public string unit;
        public byte measure;

        public void fillFromPacket(SolnoRel.packetNET_CHANNEL reply)
        {
            type = reply.channelType;
            supply = reply.supply;
            unit = reply.unit;
            measure = reply.measure;
        }

        /// <summary>
        /// The SI symbol of the measured quantity; an unknown code is shown as its number.
        /// </summary>
        public string measureString()
        {
            switch (measure)
            {
                case 0: return "";
                case 1: return "K";
                case 2: return "Pa";
                case 3: return "V";
                case 4: return "A";
                case 5: return "Ohm";
                default: return measure.ToString();
            }
        }
    }
}
