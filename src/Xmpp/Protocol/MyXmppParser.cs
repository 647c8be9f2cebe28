/*
 * Turns raw XMPP stanza strings into typed objects and raises one event per recognised stanza.
 * Other code feeds strings in through AddPacket, which may run on any thread because the queue is
 * locked. StartPaser blocks its own calling thread, waking every 100 ms to take at most one packet
 * and pass it to ProcessPacket, so all events fire on that thread. ProcessPacket parses the string
 * as XML and switches on the root element name (iq, presence or message); for iq it also switches
 * on the response type reported by IQ.IQResponse. Stop only clears the flag the loop checks.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Threading;
using Xmpp;

namespace Xmpp.Protocol
{
    public class MyXmppParser
    {
        #region Delegates
        public delegate void OnAuth(Authentication.AutenticationResult authResult);
        public delegate void PresenceReceived(Presence presence);
        public delegate void RosterReceived(List<RosterItem> rosterCollection);
        public delegate void MessageReceived(Message message);
        public delegate void RegisterSuccess(XmppId From, XmppId To);
        public delegate void RegistrationReceived(XmppGatewayInfo gatewayInfo);
        public delegate void StreamClosed();
        public delegate void AddRequest(XmppId XID);
        public delegate void ContactAdded(Presence presence);
        public delegate void RegisterError(XmppId To, string ErrorCode);
        public delegate void RegisterRequired(GatewayType Gateway);
        public delegate void VCardReceived(VCard vCard);
        public delegate void IncomingTransfer(XmppFileInfo xmppFileInfo);
        #endregion

        #region Events
        public event OnAuth OnAuthResult;
        public event PresenceReceived OnPresenceReceived;
        public event RosterReceived OnRosterReceived;
        public event MessageReceived OnMessageReceived;
        public event RegisterSuccess OnRegisterSuccess;
        public event RegisterSuccess OnUnregisterSuccess;
        public event StreamClosed OnStreamClosed;
        public event AddRequest OnAddRequest;
        public event ContactAdded OnContactAdded;
        public event RegisterError OnRegisterError;
        public event VCardReceived OnVCardReceived;
        public event RegisterRequired OnRegisterRequired;
        public event RegistrationReceived OnRegistrationReceived;
        public event IncomingTransfer OnIncomingTransfer;
        #endregion

        #region Members
        /// <summary>
        /// Shared across the process; the Parser property creates it on first read.
        /// </summary>
        static XmppParser parser;
        /// <summary>
        /// Written by AddPacket and read by ProcessStack; every Enqueue and Dequeue happens under a
        /// lock on this queue object.
        /// </summary>
        Queue<string> packetQueue = new Queue<string>();
        /// <summary>
        /// Loop flag for StartPaser. Stop sets it false, and the loop exits after the iteration in
        /// progress, leaving any queued packets unprocessed.
        /// </summary>
        bool runParser = false;
        #endregion

        #region Properties
        public static XmppParser Parser
        {
            get
            {
                if (parser == null)
                {
                    parser = new XmppParser();
                }
                return parser;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The only constructor is private, so code outside this class cannot create an instance
        /// with new.
        /// </summary>
        private MyXmppParser()
        {
            runParser = false;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Blocks the calling thread until Stop is called. Each pass sleeps 100 ms and then handles
        /// at most one packet, so a burst of N packets takes roughly N tenths of a second to drain;
        /// for example, 20 queued stanzas need about two seconds.
        /// </summary>
        public void StartPaser()
        {
            runParser = true;
            while (runParser)
            {
                Thread.Sleep(100);
                ProcessStack();
            }
        }

        public void Stop()
        {
            runParser = false;
        }

        /// <summary>
        /// Packets are processed in the order they are added here, one at a time.
        /// </summary>
        public void AddPacket(string packet)
        {
            lock (packetQueue)
            {
                packetQueue.Enqueue(packet);
            }
        }

        /// <summary>
        /// An empty queue just returns so the loop sleeps again. Otherwise the oldest packet is
        /// removed under the lock and handled outside it, so AddPacket is not held up while events
        /// run.
        /// </summary>
        void ProcessStack()
        {
            if (packetQueue.Count == 0)
            {
                return;
            }
            string packet = string.Empty;
            lock (packetQueue)
            {
                packet = packetQueue.Dequeue();
            }

            ProcessPacket(packet);
        }

        void ProcessPacket(string packet)
        {
            // A closing stream tag on its own is not a well-formed XML document, so it is matched
            // by exact text before parsing. Any extra whitespace makes it fall through to the
            // parser, which then rejects it.
            if (packet.Equals("</stream:stream>"))
            {
                if (OnStreamClosed != null)
                    OnStreamClosed();
                return;
            }
            XDocument xdoc;
            try
            {
                xdoc = XDocument.Parse(packet);
            }
            catch
            {
                xdoc = null;
            }

            if (xdoc != null)
            {
                // A parsed XDocument has a single root element, so this loop runs once, for the
                // stanza itself.
                foreach (XElement xelem in xdoc.Elements())
                {
                    // XName.ToString includes the namespace in braces when there is one. Only
                    // elements with no namespace match these labels, and anything else is ignored.
                    switch (xelem.Name.ToString())
                    {
                        case "iq":
                            {
                                IQ.IQResponse iq = new IQ.IQResponse(xelem);
                                switch (iq.GetResponseType())
                                {
                                    case IQ.IQResponse.ResponseType.ValidCredentialsResponse:
                                        if (OnAuthResult != null)
                                            OnAuthResult(Authentication.AutenticationResult.Authorized);
                                        break;

                                    case IQ.IQResponse.ResponseType.InvalidCredentialsResponse:
                                        if (OnAuthResult != null)
                                            OnAuthResult(Authentication.AutenticationResult.Unauthorized);
                                        break;
                                    case IQ.IQResponse.ResponseType.Roster:
                                        // Only the first child of the iq is parsed into the
                                        // roster, because the break inside the loop stops it after
                                        // one pass. An iq with no children raises nothing.
                                        if (xelem.HasElements)
                                        {
                                            foreach (XElement query in xelem.Elements())
                                            {
                                                List<RosterItem> rosterCollection = IQ.Parse(query, xdoc);
                                                if (OnRosterReceived != null)
                                                    OnRosterReceived(rosterCollection);
                                                break;
                                            }
                                        }
                                        break;
                                    case IQ.IQResponse.ResponseType.Register:
                                        if (OnRegisterSuccess != null)
                                            OnRegisterSuccess(new XmppId(iq.From), new XmppId(iq.To));
                                        break;
                                    case IQ.IQResponse.ResponseType.RegisterDenied:
                                        if (OnRegisterError != null)
                                            OnRegisterError(new XmppId(iq.From), iq.ErrorCode);
                                        break;
                                    case IQ.IQResponse.ResponseType.Unregister:
                                        if (OnUnregisterSuccess != null)
                                            OnUnregisterSuccess(new XmppId(iq.From), new XmppId(iq.To));
                                        break;

                                    case IQ.IQResponse.ResponseType.UnregisterAccountRequired:
                                        if (OnRegisterRequired != null)
                                            OnRegisterRequired(XmppClient.GetGatewayType(iq.From, true));
                                        break;

                                    case IQ.IQResponse.ResponseType.VCard:
                                        if (xelem.HasElements)
                                        {
                                            foreach (XElement vcard in xelem.Elements())
                                            {
                                                VCard vCard = new VCard(vcard);
                                                // The card's owner is taken from the iq's From
                                                // attribute, because the VCard constructor does not
                                                // set XID.
                                                vCard.XID = new XmppId(iq.From);
                                                if (OnVCardReceived != null)
                                                    OnVCardReceived(vCard);
                                                break;
                                            }
                                        }
                                        break;

                                    case IQ.IQResponse.ResponseType.RegistrationGet:
                                        if (xelem.HasElements)
                                        {
                                            foreach (XElement vcard in xelem.Elements())
                                            {
                                                XmppGatewayInfo gatewayInfo = IQ.ParseRegistrationReceive(vcard);
                                                // The registration fields come from
                                                // IQ.ParseRegistrationReceive; the sender is then
                                                // cast to XmppId, and only its Host is used to pick
                                                // the gateway.
                                                gatewayInfo.Gateway = XmppClient.GetGatewayType(((XmppId)iq.From).Host, true);
                                                if (OnRegistrationReceived != null)
                                                    OnRegistrationReceived(gatewayInfo);
                                                break;
                                            }
                                        }
                                        break;
                                    case IQ.IQResponse.ResponseType.FileIncoming:
                                        if (xelem.HasElements)
                                        {
                                            foreach (XElement file in xelem.Elements())
                                            {
                                                XmppFileInfo xfile = IQ.Transfer.Parse(file);
                                                // The transfer info takes its Id and From from the
                                                // enclosing iq rather than from the child element.
                                                xfile.Id = iq.Id;
                                                xfile.From = iq.From;
                                                if (OnIncomingTransfer != null)
                                                    OnIncomingTransfer(xfile);
                                                // Using return rather than break ends ProcessPacket
                                                // for this packet, which has the same effect here
                                                // since the root loop runs once.
                                                return;
                                            }
                                        }
                                        break;
                                }
                                break;
                            }

                        case "presence":
                            {
                                // Presence.Parse receives the document's top-level elements and
                                // the document, not xelem alone.
                                Presence presence = Presence.Parse(xdoc.Elements(), xdoc);
                                // A subscribe request is routed only to OnAddRequest and never
                                // reaches OnPresenceReceived.
                                if (presence.Type == "subscribe")
                                {
                                    if (OnAddRequest != null)
                                        OnAddRequest(presence.From);
                                    return;
                                }

                                // A subscribed presence without a VCARD counts as a newly added
                                // contact. One that carries a VCARD falls through and is reported
                                // as ordinary presence.
                                if (presence.Type == "subscribed" && presence.VCARD == null)
                                {
                                    if(OnContactAdded != null)
                                        OnContactAdded(presence);
                                    return;
                                }
                                if (OnPresenceReceived != null)
                                    OnPresenceReceived(presence);
                                break;
                            }

                        case "message":
                            {
                                // Messages are not filtered: every message stanza is parsed and
                                // passed to OnMessageReceived.
                                Message message = Message.Parse(xelem, xdoc);
                                if (OnMessageReceived != null)
                                    OnMessageReceived(message);
                                break;
                            }
                    }
                }
            }
        }
        #endregion
    }
}
