/*
 * Holds the result of XMPP resource binding and builds the two requests around it. BindResource
 * asks the server to bind the resource of the given id, and BindSession starts a session on its
 * host. Parse fills XID from the jid child of a bind element.
 */
using System;
using System.Xml.Linq;

namespace Xmpp.Protocol
{
    public class Bind
    {
        /// <summary>
        /// The JID of this resource
        /// </summary>
        public XmppId XID { get; set; }

        public string Type { get; set; }

        public Bind()
        {
            XID = null;
        }

        public void Parse(XElement node)
        {
            foreach (XElement child in node.Elements())
            {
                string name = child.Name.LocalName;
                switch (name)
                {
                    case "jid":
                        XID = new XmppId(child.Value);
                        break;
                }
            }
        }
        /// <summary>
        /// Xmpp-bind xml
        /// </summary>
        internal static string BindResource(XmppId XID)
        {
            // The id attributes XmppBind and XmppSession let the replies be matched to these
            // requests.
            return "<iq id='XmppBind' type='set' to='" + XID.Host + "'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>" + XID.Resource + "</resource></bind></iq>";
        }

        /// <summary>
        /// Xmpp bind session
        /// </summary>
        internal static string BindSession(XmppId XID)
        {
            return "<iq id='XmppSession' type='set' to='" + XID.Host + "'><session xmlns='urn:ietf:params:xml:ns:xmpp-session' /></iq>";
        }
    }
}
