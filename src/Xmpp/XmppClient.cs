/*
 * Sign-in client for one XMPP account, built around one XmppConnection and the XmppParser it reads
 * through. The constructor attaches private handlers to both objects; each handler updates shared
 * state (the account resource, the contact list, cached contact images, sign-in flags) and then
 * raises a public event. Sign-in runs in order: Connect, then stream features raise
 * OnConnectionEstablished, then the caller calls Authenticate, which sends either a plain packet
 * or DIGEST-MD5, whose challenge steps, resource bind and session lead to parser_OnAuthResult. On
 * success the client requests the roster and, on the plain path, each gateway's registration.
 * Disconnect resets the flags for the next sign-in, and Cleanup detaches everything the
 * constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xmpp;
using Xmpp.Protocol;
using AutenticationResult = Xmpp.Protocol.Authentication.AutenticationResult;
using Xmpp.Connectivity;

namespace Xmpp
{
    /// <summary>
    /// Every outgoing packet goes through connection.Write, and every incoming event comes through
    /// the parser handlers below, so this class is the only place where protocol replies turn into
    /// public events.
    /// </summary>
    public class XmppClient : IXmppClient
    {
        #region Members
        /// <summary>
        /// TCP Connection object
        /// </summary>
        XmppConnection connection;

        /// <summary>
        /// Xmpp Parser object
        /// </summary>
        XmppParser parser;

        /// <summary>
        /// The Acc member
        /// </summary>
        XmppAccount acc = new XmppAccount();

        /// <summary>
        /// While true, roster removals caused by unregistering a gateway drop contacts silently and
        /// do not raise OnRosterItemRemoved. Only UnregisterService would set it, and only while
        /// bFirstTimeUnReg is false, which it never is.
        /// </summary>
        bool UnRegStarted = false;
        /// <summary>
        /// Set true when an Authorized result arrives and cleared by Disconnect.
        /// </summary>
        bool Authenticated = false;

        /// <summary>
        /// True from construction or Disconnect until the first roster push arrives in
        /// parser_OnRosterReceived, including an empty or null one.
        /// </summary>
        bool earlyPresence = true;

        TransferManager transferManager=new TransferManager();

        /// <summary>
        /// Holds the features from the first, pre-authentication stream only; Authenticate reads
        /// its Mechanisms to choose between the plain packet and DIGEST-MD5.
        /// </summary>
        ExStreamFeatures streamFeatures = new ExStreamFeatures();

        /// <summary>
        /// True from the moment Authenticate picks DIGEST-MD5 until Disconnect, LogOut or a
        /// connection error. While true, a stream-features reply starts resource binding instead of
        /// raising OnConnectionEstablished, and an Authorized result skips the gateway registration
        /// queries.
        /// </summary>
        bool bNonPlainAuthStarted = false;

        /// <summary>
        /// Set again by a connection error and by Disconnect, and never cleared, so
        /// UnregisterService never sets UnRegStarted.
        /// </summary>
        bool bFirstTimeUnReg = true;

        /// <summary>
        /// The contact list that roster and presence handlers add to and remove from; the
        /// ContactList property exposes this same instance.
        /// </summary>
        ContactList contactList = ContactList.GetInstance();

        /// <summary>
        /// These four flags are cleared to false by Disconnect.
        /// </summary>
        bool MSNUnsubscribbed = false;
        bool YahooUnsubscribbed = false;
        bool GTalkUnsubscribbed = false;
        bool SkypeUnsubscribbed = false;
        #endregion

        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public XmppClient()
        {
            // The parser is created first because the connection is built around it and hands it
            // the data it reads.
            parser = new XmppParser();
            connection = new XmppConnection(parser);
            // The connection events carry transport state; protocol content reaches this class
            // only through the parser events wired below.
            connection.OnConnectionEstablished += new EventHandler(connection_OnConnectionEstablished);

            connection.OnPacketReceived += new EventHandler(connection_OnPacketReceived);
            connection.OnConnectionError += new EventHandler(connection_OnConnectionError);
            // Each parser event goes to a private handler that may answer on the wire before
            // re-raising a public event.
            parser.OnAuthResult += new XmppParser.OnAuth(parser_OnAuthResult);
            parser.OnPresenceReceived += new XmppParser.PresenceReceived(parser_OnPresenceReceived);
            parser.OnRosterReceived += new XmppParser.RosterReceived(parser_OnRosterReceived);
            parser.OnMessageReceived += new XmppParser.MessageReceived(parser_OnMessageReceived);
            parser.OnRegisterSuccess += new XmppParser.RegisterSuccess(parser_OnRegisterSuccess);
            parser.OnUnregisterSuccess += new XmppParser.RegisterSuccess(parser_OnUnregisterSuccess);
            parser.OnStreamClosed += new XmppParser.StreamClosed(parser_OnStreamClosed);
            parser.OnAddRequest += new XmppParser.AddRequest(parser_OnAddRequest);
            parser.OnContactAdded += new XmppParser.ContactAdded(parser_OnContactAdded);
            parser.OnRegisterError +=new XmppParser.RegisterError(parser_OnRegisterError);

            parser.OnVCardReceived += new XmppParser.VCardReceived(parser_OnVCardReceived);
            parser.OnRegisterRequired += new XmppParser.RegisterRequired(parser_OnRegisterRequired);
            parser.OnRegistrationReceived += new XmppParser.RegistrationReceived(parser_OnRegistrationReceived);
            parser.OnIncomingTransfer += new XmppParser.IncomingTransfer(parser_OnIncomingTransfer);
            parser.OnStreamFeaturesReceived += new XmppParser.StreamFeatures(parser_OnStreamFeaturesReceived);
            parser.OnStepCompleted += new XmppParser.StepCompleted(parser_OnStepCompleted);
            parser.OnBindReceived += new XmppParser.BindReceived(parser_OnBindReceived);
            parser.OnSessionReceived += new XmppParser.BindReceived(parser_OnSessionReceived);
            parser.OnTryLater += new XmppParser.TryLater(parser_OnTryLater);
        }
        #endregion

        #region Cleanup Function
        /// <summary>
        /// Detaches every handler the constructor attached. Removing with a new delegate works
        /// because delegates compare equal when they share target and method. Call it before
        /// dropping the client, so the connection and parser stop calling into it.
        /// </summary>
        public void Cleanup()
        {
            connection.OnConnectionEstablished -= new EventHandler(connection_OnConnectionEstablished);
            connection.OnPacketReceived -= new EventHandler(connection_OnPacketReceived);
            connection.OnConnectionError -= new EventHandler(connection_OnConnectionError);
            // The connection is cleaned up before the parser handlers are detached.
            connection.Cleanup();
            parser.OnAuthResult -= new XmppParser.OnAuth(parser_OnAuthResult);
            parser.OnPresenceReceived -= new XmppParser.PresenceReceived(parser_OnPresenceReceived);
            parser.OnRosterReceived -= new XmppParser.RosterReceived(parser_OnRosterReceived);
            parser.OnMessageReceived -= new XmppParser.MessageReceived(parser_OnMessageReceived);
            parser.OnRegisterSuccess -= new XmppParser.RegisterSuccess(parser_OnRegisterSuccess);
            parser.OnUnregisterSuccess -= new XmppParser.RegisterSuccess(parser_OnUnregisterSuccess);
            parser.OnStreamClosed -= new XmppParser.StreamClosed(parser_OnStreamClosed);
            parser.OnAddRequest -= new XmppParser.AddRequest(parser_OnAddRequest);
            parser.OnContactAdded -= new XmppParser.ContactAdded(parser_OnContactAdded);
            parser.OnRegisterError -= new XmppParser.RegisterError(parser_OnRegisterError);

            parser.OnVCardReceived -= new XmppParser.VCardReceived(parser_OnVCardReceived);
            parser.OnRegisterRequired -= new XmppParser.RegisterRequired(parser_OnRegisterRequired);
            parser.OnRegistrationReceived -= new XmppParser.RegistrationReceived(parser_OnRegistrationReceived);
            parser.OnIncomingTransfer -= new XmppParser.IncomingTransfer(parser_OnIncomingTransfer);
            parser.OnStreamFeaturesReceived -= new XmppParser.StreamFeatures(parser_OnStreamFeaturesReceived);
            parser.OnStepCompleted -= new XmppParser.StepCompleted(parser_OnStepCompleted);
            parser.OnBindReceived -= new XmppParser.BindReceived(parser_OnBindReceived);
            parser.OnSessionReceived -= new XmppParser.BindReceived(parser_OnSessionReceived);
            parser.OnTryLater -= new XmppParser.TryLater(parser_OnTryLater);
        }
        #endregion

        /// <summary>
        /// The server asked the client to come back later. Any exception from Disconnect is
        /// swallowed, so subscribers still get OnTryLater.
        /// </summary>
        void parser_OnTryLater()
        {
            try
            {
                Disconnect();
            }
            catch (Exception)
            {
            }

            if (this.OnTryLater != null)
                OnTryLater();
        }
        
        /// <summary>
        /// Final step of the DIGEST-MD5 path. Any session reply whose type is not "error" counts as
        /// success and goes through the same handler as a plain login, so both paths end in the
        /// same state.
        /// </summary>
        void parser_OnSessionReceived(Xmpp.Protocol.Bind bind)
        {
            if (bind.Type != "error")
            {
                parser_OnAuthResult(AutenticationResult.Authorized);
            }
            else
                parser_OnAuthResult(AutenticationResult.Unauthorized401);
        }

        /// <summary>
        /// The server may assign a different resource than the one requested. It is stored in acc
        /// before BindSession runs, because BindSession builds the full address from it.
        /// </summary>
        void parser_OnBindReceived(Xmpp.Protocol.Bind bind)
        {
            acc.Resource = bind.XID.Resource;

            BindSession();
        }

        /// <summary>
        /// Sends the session request for the full address user@host/resource that the bind step
        /// just settled.
        /// </summary>
        void BindSession()
        {
            XmppId xid=new XmppId(acc.User,acc.Host,acc.Resource);
            connection.Write(Bind.BindSession(xid));
        }
       
        /// <summary>
        /// Answers the DIGEST-MD5 exchange one step at a time. Step 1 sends the user name and
        /// password response, step 2 the second response, and step 3 (success) opens a fresh
        /// stream. Any other step sends nothing.
        /// </summary>
        void parser_OnStepCompleted(Challenge challenge)
        {
            if (challenge.Step == ChallengeStep.Step1)
            {
                connection.Write(challenge.GetChallengeResponse(acc.User, acc.Password));
                return;
            }

            if (challenge.Step == ChallengeStep.Step2)
            {
                connection.Write(challenge.GetStep2Response());
                return;
            }

            if (challenge.Step == ChallengeStep.Step3)
            {
                // Feature parsing is switched back on so the new stream's feature list reaches
                // parser_OnStreamFeaturesReceived. There, bNonPlainAuthStarted is true, so it
                // starts the bind.
                parser.processStreamFeature = true;
                // The new stream header is addressed to the connection's host.
                XmppStream stream = new XmppStream("", Host);
                connection.Write(stream.ToString());
            }
        }

        

        /// <summary>
        /// Feature lists arrive twice on the DIGEST-MD5 path. After authentication has started,
        /// they trigger the resource bind. The first time, they are stored and
        /// OnConnectionEstablished is raised, which is the signal that Authenticate may now be
        /// called.
        /// </summary>
        void parser_OnStreamFeaturesReceived(ExStreamFeatures streamfeatures)
        {
            if (bNonPlainAuthStarted)
            {
                XmppId xid = new XmppId(Account.User, Account.Host, Account.Resource);
                connection.Write(Bind.BindResource(xid));
                return;
            }

            // The stored list is what Authenticate later checks for DIGEST-MD5.
            this.streamFeatures = streamfeatures;
            if (this.OnConnectionEstablished != null)
                OnConnectionEstablished();
        }

        
        /// <summary>
        /// Passes the offer on unchanged; accepting or rejecting it goes through
        /// AcknowledgeTransfer.
        /// </summary>
        void parser_OnIncomingTransfer(XmppFileInfo xmppFileInfo)
        {
            if (this.OnIncomingFileTransfer != null)
                OnIncomingFileTransfer(xmppFileInfo);
        }

        void parser_OnRegistrationReceived(XmppGatewayInfo gatewayInfo)
        {
            if (this.OnRegistrationReceived != null)
                OnRegistrationReceived(gatewayInfo);
        }

        /// <summary>
        /// When a gateway requires registration, the client does the same as after a successful
        /// unregister: subscribers get OnGatewayUnregistered, and for Skype the contacts are
        /// removed.
        /// </summary>
        void parser_OnRegisterRequired(GatewayType Gateway)
        {
            FireUnRegistered(Gateway);
        }

        void parser_OnVCardReceived(VCard vCard)
        {
            // The server answers for the user's own account without naming a sender.
            if (vCard.XID == null)
                vCard.XID = new XmppId(acc.User, acc.Host, null);
            // The display name is stored in the contact list before the event is raised, so
            // subscribers reading the list already see it.
            contactList.SetName(vCard.XID, vCard.Name);
            if (this.OnVCardReceived != null)
                OnVCardReceived(vCard);
        }

        void connection_OnConnectionError(object sender, EventArgs e)
        {
            // This puts the client back to its state before a connection. Stream features are
            // parsed again on the next connect and go to OnConnectionEstablished, and the
            // first-unregister rule applies again. The other sign-in flags are not reset here,
            // only in Disconnect.
            parser.processStreamFeature = true;
            // Marking the connection as not connected makes the Connected property report false
            // right away.
            connection.Connected = false;
            bFirstTimeUnReg = true;
            bNonPlainAuthStarted = false;
            // The sender is passed on as the exception. A sender that is not an Exception arrives
            // as null, because of the "as" cast.
            if (OnConnectionError != null)
                OnConnectionError(sender as Exception);
        }

        /// <summary>
        /// Maps a gateway's registration error to its gateway type. Code "404" is dropped silently.
        /// With no subscriber, nothing is done at all. Example: an error from host
        /// "yahoo.&lt;host&gt;" with code "409" raises OnGatewayRegisterError(Yahoo).
        /// </summary>
        void parser_OnRegisterError(XmppId From, string ErrorCode)
        {
            if (OnGatewayRegisterError != null)
            {
                if (!"404".Equals(ErrorCode))
                {
                    OnGatewayRegisterError(XmppClient.GetGatewayType(From.Host));
                }
            }
        }

        /// <summary>
        /// The new contact's presence is forced to available and run through the presence handler
        /// first. That way the contact list and image cache are updated before OnContactAdded is
        /// raised.
        /// </summary>
        void parser_OnContactAdded(Presence presence)
        {
            presence.Type = "available";
            presence.TypeEnum = Presence.PresenceType.Available;
            parser_OnPresenceReceived(presence);
            if (this.OnContactAdded != null)
                OnContactAdded(presence);
        }

        /// <summary>
        /// A request whose host is the Skype gateway of the account's own server ("skype." +
        /// acc.Host) is accepted at once without raising OnAddRequest. RespondAddRequest then sends
        /// only the acceptance, because that host differs from Host.
        /// </summary>
        void parser_OnAddRequest(XmppId XID)
        {
            if (XID.Host.Equals("skype." + acc.Host))
            {
                RespondAddRequest(XID, true);
                return;
            }
            if (this.OnAddRequest != null)
                OnAddRequest(XID);
        }

        /// <summary>
        /// The server closed the stream. The socket is closed and OnDisconnect is raised, but the
        /// sign-in flags are not reset, since Disconnect is not called here.
        /// </summary>
        void parser_OnStreamClosed()
        {
            connection.Disconnect();
            if (this.OnDisconnect != null)
                OnDisconnect();
        }

        #region Unregistered Result Processing
       

        /// <summary>
        /// The gateway is found by matching the prefix of the sender's host, first match wins.
        /// Example: "icq.&lt;host&gt;" gives Icq. A host matching no prefix still raises the
        /// unregistered event with GatewayType.None. This list matches a plain "facebook" prefix
        /// and has no twitter entry, unlike GetGatewayType.
        /// </summary>
        void parser_OnUnregisterSuccess(XmppId From, XmppId To)
        {
           
            // Clearing the flag lets later roster removals raise OnRosterItemRemoved again.
            this.UnRegStarted = false;
            
            GatewayType Gateway=GatewayType.None;
            if(From.Host.StartsWith("msn"))
                Gateway=GatewayType.WindowsLive;
            else if(From.Host.StartsWith("yahoo"))
                Gateway=GatewayType.Yahoo;
            else if(From.Host.StartsWith("gtalk"))
                Gateway = GatewayType.Google;
            else if(From.Host.StartsWith("skype"))
                Gateway=GatewayType.Skype;
            else if(From.Host.StartsWith("aim"))
                Gateway=GatewayType.AIM;
            else if(From.Host.StartsWith("icq"))
                Gateway=GatewayType.Icq;
            else if (From.Host.StartsWith("vsip"))
                Gateway = GatewayType.VSip;
            else if (From.Host.StartsWith("facebook"))
                Gateway = GatewayType.Facebook;

            this.UnRegStarted = false;
            
            FireUnRegistered(Gateway);
        }

        #endregion

        #region Registered Result Processing

        /// <summary>
        /// Same prefix mapping as for unregistering. Example: a reply from "msn.&lt;host&gt;"
        /// raises OnGatewayRegistered(WindowsLive). A host matching no prefix raises it with
        /// GatewayType.None.
        /// </summary>
        void parser_OnRegisterSuccess(XmppId From, XmppId To)
        {

            GatewayType Gateway = GatewayType.None;
            if (From.Host.StartsWith("msn"))
                Gateway = GatewayType.WindowsLive;
            else if (From.Host.StartsWith("yahoo"))
                Gateway = GatewayType.Yahoo;
            else if (From.Host.StartsWith("gtalk"))
                Gateway = GatewayType.Google;
            else if (From.Host.StartsWith("skype"))
                Gateway = GatewayType.Skype;
            else if (From.Host.StartsWith("aim"))
                Gateway = GatewayType.AIM;
            else if (From.Host.StartsWith("icq"))
                Gateway = GatewayType.Icq;
            else if (From.Host.StartsWith("vsip"))
                Gateway = GatewayType.VSip;
            else if (From.Host.StartsWith("facebook"))
                Gateway = GatewayType.Facebook;

            if (this.OnGatewayRegistered != null)
               OnGatewayRegistered(Gateway);
        }

        #endregion

        #region Message Received Event Handler

      
        /// <summary>
        /// Messages are passed on as parsed; nothing is stored here.
        /// </summary>
        void parser_OnMessageReceived(Xmpp.Protocol.Message message)
        {
            if (this.OnMessageReceived != null)
                OnMessageReceived(message);
        }


        #endregion

        #region Roster Items Received Event Handler

        /// <summary>
        /// Handles both the full roster and later single-item pushes. Entries with subscription
        /// "none" or "remove" and no pending ask are removed. Pending subscribe entries are never
        /// added. All other entries are added and the list is re-sorted.
        /// </summary>
        void parser_OnRosterReceived(List<RosterItem> rosterCollection)
        {
            earlyPresence = false;

            // A null collection raises no event.
            if (rosterCollection == null)
                return;

            // An empty roster still raises OnRosterReceived(0), so subscribers learn the roster
            // has arrived.
            if (rosterCollection.Count == 0)
            {
                if (this.OnRosterReceived != null)
                    OnRosterReceived(0);
                return;
            }

            // The single-item branch is taken only when OnRosterItemReceived has a subscriber.
            // Otherwise one item goes through the loop below and can raise OnRosterReceived
            // instead.
            if (rosterCollection.Count == 1 && this.OnRosterItemReceived != null)
            {
                RosterItem rosterItem = rosterCollection[0];
                // Example: a push with subscription "remove" and no ask raises OnRosterItemRemoved
                // (unless an unregister is running) and removes the contact, so it is never
                // re-added below.
                if ((rosterItem.Subscription == "none" || rosterItem.Subscription == "remove") && (rosterItem.Ask == null))
                {
                    
                    if (!UnRegStarted)
                    {
                        if (this.OnRosterItemRemoved != null)
                            OnRosterItemRemoved(rosterItem.XID);
                    }
                    contactList.Remove(rosterItem.XID);
                    return;

                }
                // A pending subscription whose whole address is the Skype gateway itself is
                // accepted at once and not added to the list.
                if (rosterItem.Ask != null && rosterItem.Ask == "subscribe"&&rosterItem.XID.ToString().Equals("skype."+acc.Host))
                {
                    RespondAddRequest(rosterItem.XID, true);
                    return;
                }
                // The list is sorted before the event, so subscribers see the new item in its
                // final place.
                contactList.Add(rosterItem);
                contactList.SortContacts();
                this.OnRosterItemReceived(rosterCollection[0]);

                return;
            }

            // Set only when at least one item is added. A batch made only of removals or pending
            // requests therefore raises no OnRosterReceived.
            bool fireEvent = false;
            foreach (RosterItem rosterItem in rosterCollection)
            {
                if ((rosterItem.Subscription == "none" || rosterItem.Subscription == "remove") && (rosterItem.Ask == null))
                {
                    if (!UnRegStarted)
                    {
                        if (this.OnRosterItemRemoved != null)
                            OnRosterItemRemoved(rosterItem.XID);
                    }
                    
                    contactList.Remove(rosterItem.XID);
                    continue;
                }
                // Pending subscriptions are skipped; only one from the Skype gateway address gets
                // an automatic acceptance.
                if (rosterItem.Ask != null && rosterItem.Ask == "subscribe")
                {
                    if (rosterItem.XID.ToString().Equals("skype." + acc.Host))
                    {
                        RespondAddRequest(rosterItem.XID, true);
                    }
                    continue;
                }

                
                contactList.Add(rosterItem);
                fireEvent = true;

            }
            if(fireEvent)
            {
                contactList.SortContacts();
                // The count passed is the size of the whole contact list after the batch, not the
                // number of items in this batch.
                if (this.OnRosterReceived != null)
                    OnRosterReceived(contactList.Count);
            }
        }

        #endregion

        #region Presence Received Event Handler

         /// <summary>
         /// Checks run in order: subscription requests, ignored unsubscribe types, a missing
         /// sender, the account's own presence, gateway presences without a user part, then
         /// ordinary contacts. After that comes the avatar check, and OnPresenceReceived is raised
         /// last.
         /// </summary>
         void parser_OnPresenceReceived(Xmpp.Protocol.Presence presence)
        {
            // A subscribe presence is handled like an add request, including the automatic
            // acceptance for the Skype gateway, and raises no OnPresenceReceived.
            if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Subscribe)
            {
                parser_OnAddRequest(presence.From);
                return;
            }
            else if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Unsubscribed)
            {
                return;
            }
            else if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Unsubscribe)
            {
                return;
            }

            // A presence without a sender is dropped with no event.
            if (presence.From == null)
                return;

            // The server reflects the user's own presence: subscribers hear of it, but the user
            // is not one of their own contacts.
            if (string.Equals(presence.From.LoginEscape, acc.User, StringComparison.OrdinalIgnoreCase) && string.Equals(presence.From.Host, acc.Host, StringComparison.OrdinalIgnoreCase))
            {
                if (this.OnPresenceReceived != null)
                    OnPresenceReceived(presence);
                return;
            }

            // A presence with no user part comes from a gateway service itself. Available raises
            // OnGatewayLoggedIn and Unavailable raises OnGatewayLoggedOut for that gateway. Other
            // types, and gateways not listed (such as None or Twitter), raise nothing. Such
            // presences never reach OnPresenceReceived.
            if (presence.From.Login == null)
            {
                switch (presence.Gateway)
                {
                    case GatewayType.AIM:
                        if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Available)
                        {
                            if (this.OnGatewayLoggedIn != null)
                                OnGatewayLoggedIn(GatewayType.AIM);
                        }
                        else if (presence.TypeEnum == Presence.PresenceType.Unavailable)
                        {
                            if (this.OnGatewayLoggedOut != null)
                                OnGatewayLoggedOut(GatewayType.AIM);
                        }
                        break;
                    case GatewayType.Google:
                        if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Available)
                        {
                            if (this.OnGatewayLoggedIn != null)
                                OnGatewayLoggedIn(GatewayType.Google);
                        }
                        else if (presence.TypeEnum == Presence.PresenceType.Unavailable)
                        {
                            if (this.OnGatewayLoggedOut != null)
                                OnGatewayLoggedOut(GatewayType.Google);
                        }
                        break;
                    case GatewayType.Icq:
                        if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Available)
                        {
                            if (this.OnGatewayLoggedIn != null)
                                OnGatewayLoggedIn(GatewayType.Icq);
                        }
                        else if (presence.TypeEnum == Presence.PresenceType.Unavailable)
                        {
                            if (this.OnGatewayLoggedOut != null)
                                OnGatewayLoggedOut(GatewayType.Icq);
                        }
                        break;
                    case GatewayType.Skype:
                        if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Available)
                        {
                            if (this.OnGatewayLoggedIn != null)
                                OnGatewayLoggedIn(GatewayType.Skype);
                        }
                        else if (presence.TypeEnum == Presence.PresenceType.Unavailable)
                        {
                            if (this.OnGatewayLoggedOut != null)
                                OnGatewayLoggedOut(GatewayType.Skype);
                        }
                        break;
                    case GatewayType.WindowsLive:
                        if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Available)
                        {
                            if (this.OnGatewayLoggedIn != null)
                                OnGatewayLoggedIn(GatewayType.WindowsLive);
                        }
                        else if (presence.TypeEnum == Presence.PresenceType.Unavailable)
                        {
                            if (this.OnGatewayLoggedOut != null)
                                OnGatewayLoggedOut(GatewayType.WindowsLive);
                        }
                        break;
                    case GatewayType.Yahoo:
                        if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Available)
                        {
                            if (this.OnGatewayLoggedIn != null)
                                OnGatewayLoggedIn(GatewayType.Yahoo);
                        }
                        else if (presence.TypeEnum == Presence.PresenceType.Unavailable)
                        {
                            if (this.OnGatewayLoggedOut != null)
                                OnGatewayLoggedOut(GatewayType.Yahoo);
                        }
                        break;

                    case GatewayType.VSip:
                        if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Available)
                        {
                            if (this.OnGatewayLoggedIn != null)
                                OnGatewayLoggedIn(GatewayType.VSip);
                        }
                        else if (presence.TypeEnum == Presence.PresenceType.Unavailable)
                        {
                            if (this.OnGatewayLoggedOut != null)
                                OnGatewayLoggedOut(GatewayType.VSip);
                        }
                        break;
                    case GatewayType.Facebook:
                        if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Available)
                        {
                            if (this.OnGatewayLoggedIn != null)
                                OnGatewayLoggedIn(GatewayType.Facebook);
                        }
                        else if (presence.TypeEnum == Presence.PresenceType.Unavailable)
                        {
                            if (this.OnGatewayLoggedOut != null)
                                OnGatewayLoggedOut(GatewayType.Facebook);
                        }
                        break;
                }
                return;
            }
            else if (presence.Gateway == GatewayType.VSip)
            {
            }
            else
            {
                // VSip presences skip this whole block and go straight to the checks below. A bare
                // address without a resource is used here, so every resource of a contact updates
                // the same entry.
                XmppId xid = new XmppId(presence.From.LoginEscape, presence.From.Host, null);

                // If the contact's gateway is marked NotRegistered in the messenger services, the
                // presence is dropped entirely: no list update, no avatar request, no event.
                IxleLio.Common.Services.Messenger.Services services = IxleLio.Common.Services.Messenger.Services.GetInstance();
                if (services.GetServiceStatus(GetGatewayType(xid.Host)) == IxleLio.Common.Services.Messenger.Services.ServiceStatus.NotRegistered)
                    return;

                // The contact's status and personal message are read before the presence is
                // applied, so they can be compared with the values afterwards. An index of -1 is
                // treated as a contact new to the list.
                ContactDetails ctd = null;
                int index = -1;

                contactList.GetContactDetails(xid, out index, out ctd);
                string sStatus = string.Empty;
                string sPersonalMessage = string.Empty;

                if (ctd != null)
                {
                    sStatus = string.IsNullOrEmpty(ctd.Status) == true ? string.Empty : ctd.Status;
                    sPersonalMessage = string.IsNullOrEmpty(ctd.PersonalMessage) == true ? string.Empty : ctd.PersonalMessage;
                }

                // The presence is applied to the list here; the second lookup below reads the
                // resulting values and the contact's position.
                contactList.Add(presence);

                ContactDetails ctd2 = null;
                int index2 = -1;

                contactList.GetContactDetails(xid, out index2, out ctd2);
                string sStatus2 = string.Empty;
                string sPersonalMessage2 = string.Empty;
                if (ctd2 != null)
                {
                    sStatus2 = string.IsNullOrEmpty(ctd2.Status) == true ? string.Empty : ctd2.Status;
                    sPersonalMessage2 = string.IsNullOrEmpty(ctd2.PersonalMessage) == true ? string.Empty : ctd2.PersonalMessage;
                }

                // At most one OnContactListUpdated is raised per presence, with the position after
                // the update: for a new contact, a changed status, or a changed personal message.
                // Null and empty text count as equal. Example: status "Away" to "Busy" with the
                // same message raises it once, but null to "" raises nothing.
                bool FireEvent = false;

                if (index == -1)
                {
                    if (this.OnContactListUpdated != null)
                        OnContactListUpdated(index2);
                    FireEvent = true;
                }

                if (!FireEvent && sStatus != sStatus2)
                {
                    if (this.OnContactListUpdated != null)
                        OnContactListUpdated(index2);
                    FireEvent = true;
                }
                if (!FireEvent && sPersonalMessage != sPersonalMessage2)
                {
                    if (this.OnContactListUpdated != null)
                        OnContactListUpdated(index2);
                    FireEvent = true;
                }
            }

            // Avatars are tracked only for available, away and busy presences, and never for Skype
            // or VSip contacts.
            if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Available || presence.TypeEnum == Presence.PresenceType.Away || presence.TypeEnum == Presence.PresenceType.Busy)
            {
                if (GetGatewayType(presence.From.Host) != GatewayType.Skype && GetGatewayType(presence.From.Host)!=GatewayType.VSip)
                {
                    ContactsPersonalImages personal = ContactsPersonalImages.GetInstance();
                    if (!string.IsNullOrEmpty(presence.ImageHashCode))
                    {
                        if(personal.Get(presence.From.ToString())!=null)
                        {
                            ContactImage ctc = personal.Get(presence.From.ToString());
                            // A new card is requested when the announced hash differs from the
                            // stored one (or none is stored yet), and the new hash is kept.
                            if (presence.ImageHashCode != ctc.HashCode)
                            {
                                personal.Add(presence.From.ToString(), ctc.Image, ctc.VCard, presence.ImageHashCode);
                                // The card is requested for the contact's bare address, so the
                                // reply updates one cached entry.
                                connection.Write(Xmpp.Protocol.IQ.GetContactVCardPacket(acc.XID, new XmppId(presence.From.LoginEscape, presence.From.Host, null)));
                            }
                        }
                        else
                        {
                            // First sighting with a hash: the hash is stored with no image or card
                            // yet, and the card is requested.
                            personal.Add(presence.From.ToString(), null, null, presence.ImageHashCode);
                            connection.Write(Xmpp.Protocol.IQ.GetContactVCardPacket(acc.XID, new XmppId(presence.From.LoginEscape, presence.From.Host, null)));
                        }
                    }
                    else
                    {
                        // No hash announced and nothing cached: an empty entry is stored and the
                        // card is requested once. Later presences without a hash find the entry
                        // and send no new request.
                        if (personal.Get(presence.From.ToString()) == null)
                        {
                            personal.Add(presence.From.ToString(), null, null, null);
                            connection.Write(Xmpp.Protocol.IQ.GetContactVCardPacket(acc.XID, new XmppId(presence.From.LoginEscape, presence.From.Host, null)));
                        }
                    }
                }
            }

            

            if (this.OnPresenceReceived != null)
                OnPresenceReceived(presence);
        }

        #endregion

        #region Authenticaion Result Event Handler

       

        /// <summary>
        /// Any result other than Authorized, for example Unauthorized401 from the session step,
        /// closes the connection and is reported as plain Unauthorized.
        /// </summary>
        void parser_OnAuthResult(AutenticationResult authResult)
        {
            if (authResult == AutenticationResult.Authorized)
            {
                Authenticated = true;
                // Only the plain path queries the registration of these seven gateways. It also
                // sends an unregister for VSip.
                if (!bNonPlainAuthStarted)
                {
                    GetRegistration(GatewayType.WindowsLive);
                    GetRegistration(GatewayType.Google);
                    GetRegistration(GatewayType.Yahoo);
                    GetRegistration(GatewayType.Skype);
                    GetRegistration(GatewayType.AIM);
                    GetRegistration(GatewayType.Icq);
                    GetRegistration(GatewayType.Facebook);

                    connection.Write(IQ.GetUnregisterServicePacket(acc.XID,GatewayType.VSip));
                }
                if (OnAuthenticationResponse != null)
                    OnAuthenticationResponse(AutenticationResult.Authorized);

                // The roster request goes out after OnAuthenticationResponse has been raised; its
                // reply arrives in parser_OnRosterReceived.
                connection.Write(IQ.GetRosterPacket(this.Account.XID));
            }
            else
            {
                connection.Disconnect();
                if (OnAuthenticationResponse != null)
                    OnAuthenticationResponse(AutenticationResult.Unauthorized);
            }
        }

        #endregion

        #region Packet Received Event Handler

        /// <summary>
        /// The connection passes the raw packet as the sender, so its text is forwarded to
        /// subscribers.
        /// </summary>
        void connection_OnPacketReceived(object sender, EventArgs e)
        {
            if (OnRawPacketReceived != null)
                OnRawPacketReceived(sender.ToString());
        }

        #endregion

        #region Connection Established Event Handler

        /// <summary>
        /// Nothing is done here. The public OnConnectionEstablished is raised from
        /// parser_OnStreamFeaturesReceived, once the server's features have been parsed.
        /// </summary>
        void connection_OnConnectionEstablished(object sender, EventArgs e)
        {
        }

        #endregion

        #region Host Property
        /// <summary>
        /// Host Property
        /// </summary>
        public string Host
        {
            get
            {
                // Host lives on the connection. It is also the account's server name used to build
                // gateway hosts ("yahoo." + Host) and to tell local contacts from gateway ones.
                // Set it before Connect.
                return connection.Host;
            }
            set
            {
                connection.Host = value;
            }
        }
        #endregion

        #region Port Property
        /// <summary>
        /// Port Property
        /// </summary>
        public int Port
        {
            get
            {
                // The port also lives on the connection and is used by the next Connect.
                return connection.Port;
            }
            set
            {
                connection.Port = value;
            }
        }
        #endregion
       
        #region Account Property
        /// <summary>
        /// The Account Property
        /// </summary>
        public XmppAccount Account
        {
            set
            {
                // The whole account is replaced. Authenticate reads User, Password and Resource
                // from it, and on the DIGEST-MD5 path the bind step overwrites Resource.
                acc = value;
            }
            get
            {
                return acc;
            }
        }
        #endregion

        public ContactList ContactList
        {
            get { return contactList; }
        }

        #region Event Declaration
        public event ConnectionEstablished OnConnectionEstablished;
        public event RawPacketReceived OnRawPacketReceived;
        public event AuthResponse OnAuthenticationResponse;
        public event GatewayLoggedIn OnGatewayLoggedIn;
        /// <summary>
        /// Logout events share the GatewayLoggedIn delegate type, just as the unregister and
        /// register-error events below share GatewayRegistered.
        /// </summary>
        public event GatewayLoggedIn OnGatewayLoggedOut;
        public event ContactListUpdated OnContactListUpdated;
        public event PresenceReceived OnPresenceReceived;
        public event RosterReceived OnRosterReceived;
        public event RosterItemReceived OnRosterItemReceived;
        public event MessageReceived OnMessageReceived;
        public event GatewayRegistered OnGatewayRegistered;
        public event GatewayRegistered OnGatewayUnregistered;
        public event GatewayRegistered OnGatewayRegisterError;
        public event RosterItemRemoved OnRosterItemRemoved;
        public event ConnectionError OnConnectionError;
        public event Disconnected OnDisconnect;
        public event AddRequest OnAddRequest;
        public event ContactAdded OnContactAdded;
        public event VCardReceived OnVCardReceived;
        public event RegistrationReceived OnRegistrationReceived;
        public event IncomingFileTransfer OnIncomingFileTransfer;
        public event StreamOpened OnStreamOpened;
        public event TryLater OnTryLater;
        #endregion

        #region Delegate Declaration
        public delegate void StreamOpened();
        public delegate void RawPacketReceived(string packet);

        public delegate void ConnectionEstablished();
        public delegate void AuthResponse(AutenticationResult result);

        public delegate void GatewayLoggedIn(GatewayType gatewayType);
        public delegate void ContactListUpdated(int Index);
        public delegate void PresenceReceived(Presence presence);
        public delegate void RosterReceived(int ItemsReceived);

        public delegate void RosterItemReceived(RosterItem rosterItem);
        public delegate void MessageReceived(Xmpp.Protocol.Message Message);
        public delegate void GatewayRegistered(GatewayType gateway);

        public delegate void RosterItemRemoved(XmppId XID);
        public delegate void ConnectionError(Exception ex);
        public delegate void Disconnected();

        public delegate void AddRequest(XmppId XID);
        public delegate void ContactAdded(Presence presence);
        public delegate void VCardReceived(VCard vCard);
        public delegate void RegistrationReceived(XmppGatewayInfo gatewayInfo);
        public delegate void IncomingFileTransfer(XmppFileInfo xmppFileInfo);

        public delegate void TryLater();
        #endregion

        #region Methods

        /// <summary>
        /// Writes raw packet WITHOUT finishing it
        /// </summary>
        /// <param name="RawPacket">Raw packet to write to</param>
        public void RawWrite(string RawPacket)
        {
            // Sends the text exactly as given, with no framing or escaping added.
            connection.Write(RawPacket);
        }
        public bool Connected
        {
            // Reports the connection's own flag, which the connection-error handler sets to false.
            get { return connection.Connected; }
        }
        /// <summary>
        /// Connect Method
        /// </summary>
        public void Connect()
        {
            // Returns before the connection is open. Success is reported later through
            // OnConnectionEstablished, once features arrive, and failure through
            // OnConnectionError.
            connection.ConnectAsync();
        }
        /// <summary>
        /// Disconnect Method
        /// </summary>
        public void Disconnect()
        {
            bFirstTimeUnReg = true;
            // The connection is closed first; the flags after it reset every sign-in state, so the
            // next Connect starts from scratch.
            connection.Disconnect();
            this.UnRegStarted = false;
            this.Authenticated = false;
            earlyPresence = true;
            bNonPlainAuthStarted = false;
            MSNUnsubscribbed = false;
            YahooUnsubscribbed = false;
            GTalkUnsubscribbed = false;
            SkypeUnsubscribbed = false;
            bFirstTimeUnReg = true;
        }
        /// <summary>
        /// Authenticate method
        /// </summary>
        public void Authenticate()
        {
            // An empty user, password or resource is reported as Unauthorized at once, and nothing
            // is written.
            if (acc.User.Length == 0 || acc.Password.Length == 0 || acc.Resource.Length == 0)
            {
                if (OnAuthenticationResponse != null)
                    OnAuthenticationResponse(AutenticationResult.Unauthorized);
                return;
            }

            // DIGEST-MD5 is used only when the stored features list it. Example: a list offering
            // only PLAIN sends the single legacy packet, whose result comes back through
            // parser_OnAuthResult.
            if (this.streamFeatures == null || this.streamFeatures.Mechanisms == null || this.streamFeatures.Mechanisms.Contains("DIGEST-MD5") == false)
            {
                connection.Write(Authentication.GetPacket(acc.User, acc.Password, acc.Resource));
            }
            else
            {
                // The flag is set before the mechanism request goes out, so later feature lists
                // and the Authorized result follow the DIGEST-MD5 path.
                bNonPlainAuthStarted = true;

                connection.Write(Authentication.SetAuthentication(AuthMechanism.DIGEST_MD5));
            }
            
        }
        /// <summary>
        /// Fires the UnRegistered event
        /// This method allows objects to Unregister gateways
        /// in a normal way, even when the registration hasn't
        /// been removed successfully from the XMPP server.
        /// </summary>
        /// <param name="gateway"></param>
        public void FireUnRegistered(GatewayType gateway)
        {
            // Subscribers are told first. Only for Skype are the gateway's contacts then removed
            // from the list.
            if (this.OnGatewayUnregistered != null)
                OnGatewayUnregistered(gateway);

            if (gateway == GatewayType.Skype)
                this.ContactList.RemoveAllContacts(gateway);
        }

        /// <summary>
        /// Sends a message to a particular user
        /// </summary>
        /// <param name="MessageTo">User to whom message is to be sent</param>
        /// <param name="Text">The body of the text</param>
        public void SendMessage(XmppId MessageTo, string Text)
        {
            // The text goes as given: GetMessagePacket escapes it once for the XML.
            connection.Write(Xmpp.Protocol.Message.GetMessagePacket(MessageTo, Account.XID, Text));
        }

        /// <summary>
        /// Sets The my presence
        /// </summary>
        /// <param name="presenceType">Presence Type</param>
        /// <param name="messsage">Message inside each presence</param>
        public void SetMyPresence(Presence.PresenceType presenceType, string messsage)
        {
            // As in SendMessage, the text goes as given: GetMyPresencePacket escapes it once.
            // The client presence types map to the words sent on the wire. Any other type sends
            // nothing.
            switch (presenceType)
            {
                case Presence.PresenceType.Available:
                    connection.Write(Presence.GetMyPresencePacket("Available", messsage));
                    break;
                case Presence.PresenceType.Away:
                    connection.Write(Presence.GetMyPresencePacket("away", messsage));
                    break;
                case Presence.PresenceType.Busy:
                    connection.Write(Presence.GetMyPresencePacket("dnd", messsage));
                    break;
                case Presence.PresenceType.Unavailable:
                    connection.Write(Presence.GetMyPresencePacket("Offline", messsage));
                    break;
            }
        }

        /// <summary>
        /// The card's address is always replaced by the account's own. The new image hash is
        /// broadcast only when one is given.
        /// </summary>
        public void SetVCard(VCard vCard, string hashCode)
        {
            vCard.XID = acc.XID;
            connection.Write(IQ.SetVCardPacket(vCard));
            if (hashCode != null)
            {
                connection.Write(Presence.BroadcastVCardChange(acc.XID, hashCode));
            }
        }

        public void RespondAddRequest(XmppId XID, bool Accepted)
        {
            // The accept or decline answer is always sent.
            connection.Write(Presence.GetAddResponsePacket(acc.XID, XID,Accepted));

            // Only for contacts on the account's own server (host exactly equal to Host): the
            // contact is added to the roster, asked for a subscription back, and sent the
            // acceptance again. Example: "user@<Host>" gets all three packets, "user@skype.<Host>"
            // only the first.
            if (Accepted && XID.Host.Equals(Host))
            {
                connection.Write(IQ.GetRosterAddPacket(acc.XID, XID));
                connection.Write(Presence.GetAddContactPacket(acc.XID,XID));
                connection.Write(Presence.GetAddResponsePacket(acc.XID, XID, true));
            }
        }

        public void RegisterService(string userName, string password, GatewayType gateway)
        {
            // The gateway's reply comes back through parser_OnRegisterSuccess or
            // parser_OnRegisterError.
            connection.Write(IQ.GetRegisterServicePacket(acc.XID,userName, password, gateway));
        }
        
        public void UnregisterService(GatewayType gateway)
        {
            if (!bFirstTimeUnReg)
                UnRegStarted = true;
            Presence presence = new Presence();
            presence.Gateway = gateway;
            presence.TypeEnum = Presence.PresenceType.Unavailable;
            // An unavailable presence is sent to the gateway before the unregister request,
            // signing the account out of that gateway first.
            this.SetPresence(presence);
            
            connection.Write(IQ.GetUnregisterServicePacket(acc.XID,gateway));
        }
        
        #region AddContact

        /// <summary>
        /// Adds a contact into the subscription list
        /// </summary>
        /// <param name="id"></param>
        public void AddContact(string id, GatewayType gateway)
        {
            // Example: Yahoo with Host "<host>" gives "yahoo.<host>"; GatewayType.None keeps the
            // plain Host.
            string hostname = "";
            if (gateway != GatewayType.None)
                hostname = GetGatewayName(gateway)+"."+this.Host;
            else
                hostname = this.Host;
            XmppId xid = new XmppId(id, hostname, null);
            // The roster entry is added first, then a subscription request is sent to the same
            // address.
            connection.Write(Xmpp.Protocol.IQ.GetRosterAddPacket(acc.XID, xid));
            connection.Write(Presence.GetAddContactPacket(acc.XID, xid));
        }

        #endregion

        #region DeleteContact

        public void DeleteContact(XmppId XID)
        {
            // Only the request is sent. The local list changes only when a roster push with
            // subscription "none" or "remove" reaches parser_OnRosterReceived.
            connection.Write(Xmpp.Protocol.IQ.GetDeleteContactPacket(acc.XID, XID));
        }

        #endregion

        #region GetGatewayType

        /// <summary>
        /// Gives the same result as the one-argument overload; the second parameter is not read.
        /// </summary>
        public static GatewayType GetGatewayType(string host, bool btemp)
        {
            GatewayType Gateway = GatewayType.None;
            if (host.StartsWith("msn"))
                Gateway = GatewayType.WindowsLive;
            else if (host.StartsWith("yahoo"))
                Gateway = GatewayType.Yahoo;
            else if (host.StartsWith("gtalk"))
                Gateway = GatewayType.Google;
            else if (host.StartsWith("skype"))
                Gateway = GatewayType.Skype;
            else if (host.StartsWith("aim"))
                Gateway = GatewayType.AIM;
            else if (host.StartsWith("icq"))
                Gateway = GatewayType.Icq;
            else if (host.StartsWith("twitter"))
                Gateway = GatewayType.Twitter;
            else if (host.StartsWith("vsip"))
                Gateway = GatewayType.VSip;
            else if (host.StartsWith("chat.facebook"))
                Gateway = GatewayType.Facebook;
            return Gateway;
        }
        /// <summary>
        /// Maps a host to its gateway by prefix, first match wins. Example: "twitter.&lt;host&gt;"
        /// gives Twitter, "chat.facebook.&lt;host&gt;" gives Facebook, and any other host,
        /// including the account's own server, gives None.
        /// </summary>
        public static GatewayType GetGatewayType(string host)
        {
            GatewayType Gateway = GatewayType.None;
            if (host.StartsWith("msn"))
                Gateway = GatewayType.WindowsLive;
            else if (host.StartsWith("yahoo"))
                Gateway = GatewayType.Yahoo;
            else if (host.StartsWith("gtalk"))
                Gateway = GatewayType.Google;
            else if (host.StartsWith("skype"))
                Gateway = GatewayType.Skype;
            else if (host.StartsWith("aim"))
                Gateway = GatewayType.AIM;
            else if (host.StartsWith("icq"))
                Gateway = GatewayType.Icq;
            else if (host.StartsWith("twitter"))
                Gateway = GatewayType.Twitter;
            else if (host.StartsWith("vsip"))
                Gateway = GatewayType.VSip;
            else if (host.StartsWith("chat.facebook"))
                Gateway = GatewayType.Facebook;
            return Gateway;
        }

        #endregion

        #region GetGatewayname
        public string GetGatewayName(GatewayType gateway)
        {
            return GatewayName(gateway);
        }

        /// <summary>
        /// Returns the host prefix used to build a gateway address in AddContact. None and any
        /// unlisted type return "".
        /// </summary>
        public static string GatewayName(GatewayType gateway)
        {
            switch (gateway)
            {
                case GatewayType.AIM:
                    return "aim";
                case GatewayType.Google:
                    return "gtalk";
                case GatewayType.Icq:
                    return "icq";
                case GatewayType.Skype:
                    return "skype";
                case GatewayType.WindowsLive:
                    return "msn";
                case GatewayType.Yahoo:
                    return "yahoo";
                case GatewayType.Twitter:
                    return "twitter";
                case GatewayType.VSip:
                    return "vsip";
                case GatewayType.Facebook:
                    return "facebook";
            }
            return "";
        }

        /// <summary>
        /// The nudge clock starts when the client is created.
        /// </summary>
        DateTime dtLastNudge = DateTime.Now;
        public void SendNudge(XmppId toXID)
        {
            // At most one nudge is sent every 15 seconds. Example: a nudge 10 seconds after the
            // last one, or 10 seconds after the client was created, is dropped silently and the
            // clock is not reset.
            if ((DateTime.Now - dtLastNudge).TotalSeconds >= 15)
            {
                connection.Write(Xmpp.Protocol.Message.GetBuzzPacket(acc.XID, toXID));
                dtLastNudge = DateTime.Now;
            }
        }
        #endregion

        #region Private Methods

        void GetRegistration(GatewayType gateway)
        {
            // Asks the gateway for its registration details; the reply arrives through
            // parser_OnRegistrationReceived.
            connection.Write(IQ.GetRegistrationPacket(acc.XID, gateway));
        }

        public void SetPresence(Presence presence)
        {
            // The packet is built from the account's address and the given presence, including its
            // Gateway and type, as UnregisterService uses it.
            connection.Write(Presence.SetPresencePacket(acc.XID, presence));
        }

        public void GetMyVCard()
        {
            // Both sender and receiver are the account's bare address; the reply goes through
            // parser_OnVCardReceived.
            connection.Write(IQ.GetContactVCardPacket(new XmppId(acc.User, acc.Host, null), new XmppId(acc.User, acc.Host, null)));
        }

        internal void AcknowledgeTransfer(XmppFileInfo xmppFileInfo, bool accepted)
        {
            // Only a rejection writes a packet; accepting sends nothing from here.
            if (!accepted)
                connection.Write(IQ.Transfer.Rejection(acc.XID, xmppFileInfo.From, xmppFileInfo.Id));
        }
        #endregion

        internal void SendFile(XmppFileInfo xmppFileInfo)
        {
            
        }

        public void GetRooster()
        {
            // Sends the same roster request that follows a successful sign-in; the reply arrives
            // in parser_OnRosterReceived.
            connection.Write(IQ.GetRosterPacket(this.Account.XID));
        }

        internal void LogOut()
        {
            // Feature parsing and the DIGEST-MD5 flag are reset, so the next sign-in starts from
            // the first stream again. Only the closing tag is written; the socket stays open until
            // the server closes its stream and parser_OnStreamClosed runs.
            parser.processStreamFeature = true;
            bNonPlainAuthStarted = false;
            connection.Write("</stream:stream>");
        }
        #endregion
    }
}
