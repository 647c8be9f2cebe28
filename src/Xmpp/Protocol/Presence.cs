/*
 * Represents an XMPP presence stanza in both directions. Static builders return outgoing stanzas
 * as XML strings: own status, directed presence, photo vCard upload, subscription requests and
 * replies, and photo-hash broadcast. Parse turns an incoming stanza into a Presence. It reads
 * from, to and type on the first element, maps the type text to PresenceType, reads status, show
 * and a photo hash from the children, lets show refine the enum, then derives the gateway from the
 * sender's host through XmppClient. Show and status text is escaped with SecurityElement.Escape
 * before insertion.
 */
using System;
using System.Text;
using System.Security;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Collections.Generic;


namespace Xmpp.Protocol
{
    public class Presence : Packet
    {
        private XmppId to;
        public XmppId To
        {
            get { return to; }
            set { to = value; }
        }

        private XmppId from;
        internal XmppId From
        {
            get { return from; }
            set { from = value; }
        }

        private string type;
        internal string Type
        {
            get { return type; }
            set { type = value; }
        }

        private string show;
        internal string Show
        {
            get { return show; }
            set { show = value; }
        }

        private string status;
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// The values are explicit. Unavailable is 0, so a Presence whose TypeEnum was never set
        /// reads as Unavailable.
        /// </summary>
        public enum PresenceType
        {
            Unavailable=0,
            Available=1,
            Away=2,
            Busy=3,
            Custom=4,
            Unsubscribe=5,
            Unsubscribed=6,
            Subscribe=7,
            Subscribed=8
        }

        private VCard vcard;
        public VCard VCARD
        {
            get { return vcard; }
            set { vcard = value; }
        }

        private PresenceType typeEnum;
        public PresenceType TypeEnum
        {
            set { typeEnum = value; }
            get { return typeEnum; }
        }

        private GatewayType gateway;
        public GatewayType Gateway
        {
            get { return gateway; }
            set { gateway = value; }
        }

        /// <summary>
        /// Parse fills this from the photo child of an x element, the same shape
        /// BroadcastVCardChange sends.
        /// </summary>
        private string imageHashCode;
        public string ImageHashCode
        {
            get { return imageHashCode; }
            set { imageHashCode = value; }
        }

        /// <summary>
        /// Create presence packet for current user
        /// </summary>
        /// <param name="status"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string GetMyPresencePacket(string status, string message)
        {
            StringBuilder sb = new StringBuilder();

            // Priority is fixed at 10. Status goes into show and message into status, and both are
            // escaped so characters such as < or & cannot break the XML.
            sb.Append("<presence>");
            sb.Append("<priority>10</priority>");
            sb.Append("<show>");
            sb.Append(SecurityElement.Escape(status));
            sb.Append("</show>");
            sb.Append("<status>");
            sb.Append(SecurityElement.Escape(message));
            sb.Append("</status>");
            sb.Append("</presence>");

            return sb.ToString();
        }

        /// <summary>
        /// Create presence packet for other people 
        /// </summary>
        /// <param name="XID"> your self</param>
        /// <param name="presence"> presence info</param>
        /// <returns></returns>
        public static string SetPresencePacket(XmppId XID, Presence presence)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<presence");
            sb.Append(" from='" + XID.ToString() + "'");
            // With a gateway, the stanza is addressed to that gateway under the user's host: if
            // GatewayName returns g and Host is h, to becomes g.h. Without one, it goes straight
            // to h.
            if (presence.Gateway != GatewayType.None)
            {
                sb.Append(" to='" + XmppClient.GatewayName(presence.Gateway) + "." + XID.Host + "'");
            }
            else
            {
                sb.Append(" to='" + XID.Host + "'");
            }
            // Only Unavailable writes a type attribute. Every other value, Away and Busy included,
            // goes out without a type and is distinguished only by show.
            if (presence.TypeEnum == PresenceType.Unavailable)
            {
                sb.Append(" type='unavailable'");
            }
            sb.Append(">");
            sb.Append("<priority>10</priority>");
            // Show and status are left out entirely when null or empty.
            if (presence.Show != null && presence.Show.Length > 0)
            {
                sb.Append("<show>");
                sb.Append(SecurityElement.Escape(presence.Show));
                sb.Append("</show>");
            }
            if (presence.Status != null && presence.Status.Length > 0)
            {
                sb.Append("<status>");
                sb.Append(SecurityElement.Escape(presence.Status));
                sb.Append("</status>");
            }
            sb.Append("</presence>");

            return sb.ToString();
        }

        /// <summary>
        /// Create packet for broadcast new image to contact list
        /// </summary>
        /// <param name="b64ImageData"> Base64 encoded image </param>
        /// <returns></returns>
        public static string GetMyImagePacket(string b64ImageData)
        {
            StringBuilder sb = new StringBuilder();

            // The id is a fixed string and the MIME type is always image/jpeg. The base64 data
            // goes in unescaped; the base64 alphabet has no XML-special characters.
            sb.Append("<iq type='set' id='IxleLioImahe'>");
            sb.Append("<vCard xmlns='vcard-temp' version='2.0'>");
            sb.Append("<photo>");
            sb.Append("<type>image/jpeg</type>");
            sb.Append("<binval>");
            sb.Append(b64ImageData);
            sb.Append("</binval>");
            sb.Append("</photo>");
            sb.Append("</vCard>");
            sb.Append("</iq>");

            return sb.ToString();
        }

        /// <summary>
        /// Parse presence packet
        /// </summary>
        /// <param name="nodes"></param>
        public static Presence Parse(IEnumerable<XElement> nodes, XDocument doc)
        {
            Presence presence = new Presence();
            // Starts as available, because a presence without a type attribute means available. A
            // type attribute found below overwrites it.
            presence.type = "available";
            //fill base properties
            XElement item = null;

            foreach (XElement e in nodes)
            {
                item = e;
                //loop through each attrib of current element
                foreach (XAttribute attrib in item.Attributes())
                {
                    // Attribute names are compared in lower case, so From and from both match.
                    // Attributes other than from, to and type are ignored.
                    switch (attrib.Name.ToString().ToLower())
                    {
                        case "from":
                            presence.From = new XmppId(attrib.Value);
                            break;
                        case "to":
                            presence.To = new XmppId(attrib.Value);
                            break;
                        case "type":
                            presence.Type = attrib.Value;
                            break;
                    }
                }

                // Only the first element of nodes is examined. This break ends the loop after its
                // attributes, and the same element's children are read below.
                break;
            }

            //validate type
            if (presence.type == "available")
            {
                presence.typeEnum = PresenceType.Available;
            }
            else if (presence.type == "unsubscribed")
            {
                presence.typeEnum = PresenceType.Unsubscribed;  
            }
            else if (presence.type == "subscribed")
            {
                presence.typeEnum = PresenceType.Subscribed;
            }
            else if(presence.type == "subscribe")
            {
                presence.typeEnum = PresenceType.Subscribe;
            }
            else if (presence.type == "unsubscribe")
            {
                presence.typeEnum = PresenceType.Unsubscribe;
            }
            else
            {
                // Any other text, such as unavailable or error, maps to Unavailable.
                presence.typeEnum = PresenceType.Unavailable;
            }

            // nodes must yield at least one element. Otherwise item is still null here and this
            // access throws NullReferenceException.
            if (item.HasElements)
            {
                foreach (var node in item.Elements())
                {
                    switch (node.Name.LocalName.ToLower())
                    {
                        case "status":
                            presence.Status = node.Value;
                            break;
                        case "show":
                            presence.Show = node.Value;
                            break;
                        // Any child named x is searched for a photo element, whatever its
                        // namespace. Its text is the photo hash that BroadcastVCardChange puts in
                        // a vcard-temp:x:update block.
                        case "x":
                            foreach (var vc in node.Elements())
                            {
                                switch (vc.Name.LocalName.ToLower())
                                {
                                    case "photo":
                                        presence.imageHashCode = vc.Value;
                                        break;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

            }

            //compute status 
            if (presence.show != null)
            {
                // Show overrides the type-based result: away and xa become Away, dnd becomes Busy,
                // chat becomes Available, and other values change nothing. For example, no type
                // plus show dnd ends as Busy. This also runs when type was unavailable.
                switch (presence.show)
                {
                    case "away":
                        presence.typeEnum = PresenceType.Away;
                        break;
                    case "xa":
                        presence.typeEnum = PresenceType.Away;
                        break;
                    case "dnd":
                        presence.typeEnum = PresenceType.Busy;
                        break;
                    case "chat":
                        presence.typeEnum = PresenceType.Available;
                        break;
                    default:
                        break;
                }
            }

            //determine gateway type
            if (presence.from != null)
                presence.gateway = XmppClient.GetGatewayType(presence.from.Host, true);

            // When from was present, the gateway comes from XmppClient.GetGatewayType on its host.
            // Without from, Gateway keeps its default value.
            return presence;
        }

        /// <summary>
        /// Create response packet for add request
        /// </summary>
        /// <param name="xmppId">this systems JID</param>
        /// <param name="XID">responding contact's JID</param>
        /// <param name="Accepted">Did user accept authorization</param>
        /// <returns></returns>
        internal static string GetAddResponsePacket(XmppId xmppId, XmppId XID, bool Accepted)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<presence type='");
            // Accepted gives subscribed, which grants the contact's subscription request;
            // otherwise unsubscribed refuses it.
            if (Accepted)
            {
                sb.Append("subscribed");
            }
            else
            {
                sb.Append("unsubscribed");
            }
            // Both addresses use the ids' full ToString form, and the element closes itself with
            // no children.
            sb.Append("' from='" + xmppId.ToString() + "' ");
            sb.Append("to='" + XID.ToString() + "'/>");

            return sb.ToString();
        }

        /// <summary>
        /// Create presence add contact packet
        /// </summary>
        /// <param name="xmppId">this systems JID</param>
        /// <param name="XID">contact's JID</param>
        /// <returns></returns>
        internal static string GetAddContactPacket(XmppId xmppId, XmppId XID)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<presence type='");
            // A subscribe presence asks the contact for permission to see their presence. Parse
            // maps the subscribed or unsubscribed reply to the matching enum value.
            sb.Append("subscribe");
            sb.Append("' from='" + xmppId.ToString() + "' ");
            sb.Append("to='" + XID.ToString() + "'/>");

            return sb.ToString();
        }

        /// <summary>
        /// Broadcast to contact presence vCard informartion
        /// </summary>
        /// <param name="XId"></param>
        /// <param name="hashCode"></param>
        /// <returns></returns>
        internal static string BroadcastVCardChange(XmppId XId, string hashCode)
        {
            StringBuilder sb = new StringBuilder();
            // There is no to attribute, so the server broadcasts this presence to subscribers. The
            // hash goes in unescaped, and Parse on the receiving side reads it back into
            // ImageHashCode.
            sb.Append("<presence from='" + XId.ToString() + "'>");
            sb.Append("<x xmlns='vcard-temp:x:update'>");
            sb.Append("<photo>" + hashCode + "</photo>");
            sb.Append("</x>");
            sb.Append("</presence>");

            return sb.ToString();
        }



    }
}
