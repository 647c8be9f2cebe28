/*
 * Models one contact entry from an XMPP roster: JID, display name, subscription state, pending ask
 * value, gateway and group names. It is built either from explicit values or from a roster item
 * element. In the element case, the gateway is derived from the JID's host through XmppClient.
 */
using System.Collections.Generic;
using System.Xml.Linq;


namespace Xmpp.Protocol
{
    /// <summary>
    /// A roster item, represents and xmpp contact
    /// </summary>
    public class RosterItem
    {
        private XmppId xid;
        public XmppId XID
        {
            get { return xid; }
            set { xid = value; }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }


        private GatewayType gateway;
        public GatewayType Gateway
        {
            get { return gateway; }
            set { gateway = value; }
        }

        private string subscription;
        public string Subscription
        {
            get { return subscription; }
            set { subscription = value; }
        }

        private string ask;
        public string Ask
        {
            // Read-only; only the element constructor sets it, from the ask attribute.
            get { return ask; }
        }

        private List<string> groups;
        public List<string> Groups
        {
            get { return groups; }
            set { groups = value; }
        }

        /// <summary>
        /// Default contructor
        /// </summary>
        public RosterItem()
        {
            // Only this constructor creates an empty list. The four-argument constructor stores
            // the caller's list reference itself, so changes made through Groups show up in that
            // same list.
            groups = new List<string>();
        }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="xid"></param>
        /// <param name="name"></param>
        /// <param name="subscription"></param>
        /// <param name="groups"></param>
        public RosterItem(XmppId xid, string name, string subscription, List<string> groups)
        {
            this.xid = xid;
            this.name = name;
            this.subscription = subscription;
            this.groups = groups;
        }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="node"></param>
        public RosterItem(XElement node)
        {
            if (node.HasAttributes)
            {
                foreach (XAttribute attrib in node.Attributes())
                {
                    // Attribute names are matched case-sensitively, and unknown attributes are
                    // skipped.
                    switch (attrib.Name.ToString())
                    {
                        case "jid":
                            // The attribute string is assigned straight to an XmppId, which relies
                            // on an implicit conversion from string. The gateway is then derived
                            // from the resulting host.
                            this.xid = attrib.Value;
                            this.gateway = XmppClient.GetGatewayType(this.xid.Host, true);
                            break;
                        case "name":
                            this.name = attrib.Value;
                            break;
                        case "subscription":
                            this.subscription = attrib.Value;
                            break;
                        case "ask":
                            this.ask = attrib.Value;
                            break;
                    }
                }
            }
            if (node.HasElements)
            {
   
                foreach (XElement e in node.Elements())
                {
                    string localName = e.Name.LocalName;
                    switch (localName)
                    {
                        case "group":
                            // This constructor does not set up groups, so it stays null when the
                            // element has no group children. Each group child adds its text,
                            // duplicates included.
                            if (this.groups == null) this.groups = new List<string>();
                            groups.Add(e.Value);
                            break;

                    }
                }

            }


        }
    }
}
