/*
 * Turns raw XMPP stanza strings into typed events on a background thread. Callers queue strings
 * with AddPacket. StartPaser launches a worker that polls the shared queue and hands each string
 * to ProcessPacket, and Stop ends the worker and empties the queue. ProcessPacket recognises the
 * stream close and stream features by string matching, parses everything else as XML, and
 * dispatches on the root element and, for iq stanzas, on the IQResponse type. Every event is
 * raised on the worker thread, so subscribers that touch UI must marshal the call themselves.
 */
namespace Xmpp.Protocol
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Threading;
    using System.Xml;
    using System.Xml.Linq;
    using System.IO;

    public class XmppParser
    {
        #region Delegates
        public delegate void OnAuth(Authentication.AutenticationResult authResult);
        public delegate void PresenceReceived(Presence presence);
        public delegate void RosterReceived(List<RosterItem> rosterCollection);
        public delegate void MessageReceived(Message message);
        public delegate void RegisterSuccess(XmppId From, XmppId To);
        public delegate void StreamClosed();
        public delegate void AddRequest(XmppId XID);
        public delegate void ContactAdded(Presence presence);
        public delegate void RegisterError(XmppId To, string ErrorCode);
        public delegate void VCardReceived(VCard vCard);
        public delegate void RegisterRequired(GatewayType Gateway);
        public delegate void RegistrationReceived(XmppGatewayInfo gatewayInfo);
        public delegate void IncomingTransfer(XmppFileInfo xmppFileInfo);
        public delegate void StreamFeatures(ExStreamFeatures streamfeatures);
        public delegate void StepCompleted(Challenge challenge);
        public delegate void BindReceived(Bind bind);
        public delegate void TryLater();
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
        public event StreamFeatures OnStreamFeaturesReceived;
        public event StepCompleted OnStepCompleted;
        public event BindReceived OnSessionReceived;
        public event BindReceived OnBindReceived;
        public event TryLater OnTryLater;
        #endregion

        /// <summary>
        /// Read by the worker loop on each pass; StartPaser sets it and Stop clears it from other
        /// threads.
        /// </summary>
        private bool keepRunning = true;
        /// <summary>
        /// Shared between AddPacket callers and the worker. Every Enqueue, Dequeue and Clear takes
        /// this queue's lock.
        /// </summary>
        private Queue<string> packetQueue;
        private DispatcherTimer timer;
        private Thread parserThread;

        /// <summary>
        /// Public flag. Stream features are handled only while it is true, and ProcessPacket clears
        /// it after the first features packet, so later features packets are dropped until a caller
        /// sets it back to true.
        /// </summary>
        public bool processStreamFeature = true;

        public XmppParser()
        {
            this.packetQueue = new Queue<string>();
        }

        //解析线程worker
        private void ParserThreadMethod()
        {
            // Stop's Interrupt throws ThreadInterruptedException when this thread is sleeping or
            // blocked; catching it here lets the thread end quietly.
            try
            {
                while (keepRunning)
                {
                    // When the queue is empty the worker sleeps and polls again every 50 ms
                    // instead of waiting on a signal, so a new packet can wait up to about 50 ms
                    // before it is parsed.
                    if (packetQueue.Count == 0)
                        Thread.Sleep(50);
                    else {
                        string queuePacket = string.Empty;
                        lock (packetQueue)
                        {
                            // Count is checked again under the lock because Stop can clear the
                            // queue between the unlocked check and this Dequeue.
                            if (packetQueue.Count > 0) { queuePacket = packetQueue.Dequeue(); }
                        }

                        // Null or empty entries are dequeued and then discarded without raising
                        // anything.
                        if (!string.IsNullOrEmpty(queuePacket)) { ProcessPacket(queuePacket); }
                    }
                }
            }
            catch (ThreadInterruptedException)
            {

            }
        }

        public void StartPaser()
        {
            keepRunning = true;
            // Each call creates and starts a new thread. The field keeps only the latest one, and
            // that is the thread Stop interrupts.
            this.parserThread = new Thread(new ThreadStart(ParserThreadMethod));
            this.parserThread.Start();
        }

        public void Stop()
        {
            // Clearing the flag makes a worker that is busy in ProcessPacket exit at its next loop
            // check; Interrupt wakes one that is sleeping.
            keepRunning = false;
            try
            {
                if (parserThread != null)
                {
                    parserThread.Interrupt();
                    // Pending packets are discarded, so a later StartPaser begins with an empty
                    // queue. This happens only if a thread was ever started.
                    lock (packetQueue) { packetQueue.Clear(); }
                }
            }
            catch (Exception) { }
        }

        public void AddPacket(string packet)
        { lock (packetQueue) { packetQueue.Enqueue(packet); } }

        private void ProcessPacket(string packet)
        {
            // These two cases are matched as text before XML parsing: a lone closing tag, or an
            // opening stream:features tag with an undeclared prefix, is not a well-formed document
            // on its own. The stream-close test is an exact match, so the string with added
            // whitespace would fall through to parsing and be dropped.
            if (packet.Equals("</stream:stream>")) { if (OnStreamClosed != null) { OnStreamClosed(); } return; }

            // A prefix match, so the whole features string is passed to ExStreamFeatures.Parse and
            // then processStreamFeature is cleared.
            if (packet.StartsWith("<stream:features")) { if (processStreamFeature) { ExStreamFeatures sf = new ExStreamFeatures(); sf.Parse(packet); if (OnStreamFeaturesReceived != null) { OnStreamFeaturesReceived(sf); } processStreamFeature = false; } return; }

            XDocument doc = null;
            try
            {
                // DTDs are rejected and no external resources are resolved. Any parse error leaves
                // doc null, and the packet is then silently ignored.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(new StringReader(packet), settings)) { doc = XDocument.Load(reader, LoadOptions.None); }
            }
            catch (Exception) { doc = null; }

            if (doc != null)
            {
                // An XDocument has at most one root element, so this loop body runs once per
                // packet, with e as the stanza itself.
                foreach (XElement e in doc.Elements())
                {
                    switch (e.Name.LocalName)
                    {
                        case "iq":
                            {
                                IQ.IQResponse response = new IQ.IQResponse(e);
                                // IQResponse decides the category; any type not listed below falls
                                // through the switch without raising an event.
                                switch (response.GetResponseType())
                                {
                                    case IQ.IQResponse.ResponseType.ValidCredentialsResponse:
                                        {
                                            if (OnAuthResult != null) { OnAuthResult(Authentication.AutenticationResult.Authorized); }
                                            break;
                                        }
                                    case IQ.IQResponse.ResponseType.InvalidCredentialsResponse:
                                        {
                                            if (OnAuthResult != null) { OnAuthResult(Authentication.AutenticationResult.Unauthorized); }
                                            break;
                                        }
                                    case IQ.IQResponse.ResponseType.Roster:
                                        {
                                            if (e.HasElements)
                                            {
                                                foreach (XElement x in e.Elements())
                                                {
                                                    // The break after the first child means only the
                                                    // first child element of the iq is parsed. The whole
                                                    // document is passed along with it.
                                                    List<RosterItem> items = IQ.Parse(x, doc);
                                                    if (OnRosterReceived != null) { OnRosterReceived(items); }
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    case IQ.IQResponse.ResponseType.Register:
                                        {
                                            // Both addresses are wrapped in new XmppId instances
                                            // taken from the iq's from and to attributes.
                                            if (OnRegisterSuccess != null) { OnRegisterSuccess(new XmppId(response.From), new XmppId(response.To)); }
                                            break;
                                        }
                                    case IQ.IQResponse.ResponseType.RegisterDenied:
                                        {
                                            // Only the sender and the error code taken from the
                                            // response are reported; the to address is not passed
                                            // on.
                                            if (OnRegisterError != null) { OnRegisterError(new XmppId(response.From), response.ErrorCode); }
                                            break;
                                        }
                                    case IQ.IQResponse.ResponseType.Unregister:
                                        {
                                            if (OnUnregisterSuccess != null) { OnUnregisterSuccess(new XmppId(response.From), new XmppId(response.To)); }
                                            break;
                                        }
                                    case IQ.IQResponse.ResponseType.UnregisterAccountRequired:
                                        {
                                            if (OnRegisterRequired != null) { OnRegisterRequired(XmppClient.GetGatewayType(response.From, true)); }
                                            break;
                                        }
                                    case IQ.IQResponse.ResponseType.VCard:
                                        {
                                            if (e.HasElements)
                                            {
                                                foreach (XElement x in e.Elements())
                                                {
                                                    VCard vc = new VCard(x);
                                                    // The XID is set only when the iq carries a from
                                                    // address; otherwise it keeps whatever VCard's
                                                    // constructor gave it.
                                                    if (response.From != null)
                                                        vc.XID = new XmppId(response.From);
                                                    if (OnVCardReceived != null) { OnVCardReceived(vc); }
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    case IQ.IQResponse.ResponseType.RegistrationGet:
                                        {
                                            if (e.HasElements)
                                            {
                                                foreach (XElement x in e.Elements())
                                                {
                                                    XmppGatewayInfo gatewayInfo = IQ.ParseRegistrationReceive(x);
                                                    // The gateway type is looked up from the host part
                                                    // of the iq's sender, not from the child element.
                                                    gatewayInfo.Gateway = XmppClient.GetGatewayType(((XmppId)response.From).Host, true);
                                                    if (OnRegistrationReceived != null) { OnRegistrationReceived(gatewayInfo); }
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    case IQ.IQResponse.ResponseType.FileIncoming:
                                        {
                                            if (e.HasElements)
                                            {
                                                foreach (XElement x in e.Elements())
                                                {
                                                    XmppFileInfo info = IQ.Transfer.Parse(x);
                                                    // The id and sender come from the enclosing iq and
                                                    // overwrite whatever Transfer.Parse produced for
                                                    // them.
                                                    info.Id = response.Id;
                                                    info.From = response.From;
                                                    if (OnIncomingTransfer != null) { OnIncomingTransfer(info); }
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    case IQ.IQResponse.ResponseType.Bind:
                                        {
                                            Bind bind = new Bind();
                                            // Unlike the cases above, every child named bind is
                                            // handled, and each one is parsed into the same Bind
                                            // instance and raised again.
                                            foreach (XElement x in e.Elements())
                                            {
                                                if (x.Name.LocalName == "bind") { bind.Parse(x); if (OnBindReceived != null) { OnBindReceived(bind); } }
                                            }
                                            break;
                                        }
                                    case IQ.IQResponse.ResponseType.Session:
                                        {
                                            // Nothing is parsed from the body; only the iq's type
                                            // is copied onto an otherwise empty Bind.
                                            Bind bind = new Bind();
                                            bind.Type = response.Type;
                                            if (OnSessionReceived != null) { OnSessionReceived(bind); }
                                            break;
                                        }
                                    case IQ.IQResponse.ResponseType.TryLater:
                                        {
                                            if (OnTryLater != null) { OnTryLater(); }
                                            break;
                                        }
                                }
                                break;
                            }
                        case "presence":
                            {
                                // Parses from the document's elements rather than from e alone;
                                // because there is a single root, they refer to the same stanza.
                                Presence p = Presence.Parse(doc.Elements(), doc);
                                // A subscribe request reports only the sender. A subscribed
                                // presence without a VCARD counts as a newly added contact. Every
                                // other presence, including a subscribed one with a VCARD, goes to
                                // OnPresenceReceived.
                                if (p.Type == "subscribe")
                                {
                                    if (OnAddRequest != null) { OnAddRequest(p.From); }
                                    break;
                                }
                                else if (p.Type == "subscribed" && p.VCARD == null)
                                {
                                    if (OnContactAdded != null) { this.OnContactAdded(p); }
                                    break;
                                }
                                else
                                { if (OnPresenceReceived != null) { OnPresenceReceived(p); } break; }
                            }
                        case "message":
                            {
                                Message m = Message.Parse(e, doc);
                                if (OnMessageReceived != null) { OnMessageReceived(m); }
                                break;
                            }
                        case "challenge":
                            {
                                // The challenge data is parsed from the element and handed on
                                // through OnStepCompleted.
                                Challenge challenge = new Challenge();
                                challenge.Parse(e);
                                if (OnStepCompleted != null) { OnStepCompleted(challenge); }
                                break;
                            }
                        case "failure":
                            {
                                // A failure element is reported the same way as rejected iq
                                // credentials, as Unauthorized.
                                if (OnAuthResult != null) { OnAuthResult(Authentication.AutenticationResult.Unauthorized); }
                                break;
                            }
                        case "success":
                            {
                                // Success carries no parsed data. A Challenge marked Step3 is
                                // built here, so completion arrives through the same
                                // OnStepCompleted event as the earlier challenges.
                                Challenge challenge = new Challenge();
                                challenge.Step = ChallengeStep.Step3;
                                if (OnStepCompleted != null) { OnStepCompleted(challenge); }
                                break;
                            }
                    }
                }
            }
        }
    }
}
