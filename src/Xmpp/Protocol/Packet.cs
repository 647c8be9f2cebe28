/*
 * Abstract base that keeps a packet's raw text. RawData is an empty string unless a constructor
 * supplies it.
 */
using System;

namespace Xmpp.Protocol
{
    public abstract class Packet
    {
        private string rawData = String.Empty;
        public string RawData
        {
            get { return rawData; }
            set { rawData = value; }
        }

        public Packet() { }

        public Packet(string rawData)
        {
            this.rawData = rawData;
        }
    }
}
