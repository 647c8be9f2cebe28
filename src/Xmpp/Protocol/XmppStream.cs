/*
 * Produces the opening XMPP stream header for a host. ToString emits only the unclosed opening
 * stream:stream tag, with the host XML-escaped into its to attribute.
 */
using System.Security;
using System.Security.Cryptography;

namespace Xmpp.Protocol
{
    public class XmppStream : Packet
    {
        string host;

        public XmppStream(string host)
            : base()
        {
            this.host = host;
        }

        public XmppStream(string rawData, string host) : base(rawData) 
        {
            this.host = host;
        }

        public override string ToString()
        {
            return @"<stream:stream xmlns:stream=""http://etherx.jabber.org/streams"" version=""1.0"" xmlns=""jabber:client"" to=""" + SecurityElement.Escape(host) + @""" xml:lang=""en"" xmlns:xml=""http://www.w3.org/XML/1998/namespace"">";
        }
    }
}
