using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using IxleLio.Configuration;
using WelleNo;
using Xmpp;
using Xmpp.Protocol;
using Xunit;

namespace MelneRix.Tests
{
    /// <summary>
    /// Chat sessions as IMTabPage keeps them: one per bare JID, with unread counts, and the
    /// chat-sessions pane's filtered list mapping back to the full list.
    /// </summary>
    public class ImChatSessionTests
    {
        static void Receive(ChatSessions sessions, string from, string body)
        {
            Receive(sessions, new Message(XElement.Parse("<message from='" + from + "' to='alice@localhost/VDIM' type='chat'><body>" + body + "</body></message>")));
        }

        /// <summary>
        /// The steps of IMTabPage.OnMessageReceived for a chat message: one without text is
        /// dropped; the session is keyed by the sender's bare JID; a new one is selected only when
        /// it is the first.
        /// </summary>
        static void Receive(ChatSessions sessions, Message message)
        {
            if (String.IsNullOrEmpty(message.Body))
                return;

            XmppId xmppId = new XmppId(message.From.LoginEscape, message.From.Host, null);
            ChatSession chatSession = sessions.GetSession(xmppId);
            if (chatSession != null)
            {
                chatSession.HasNewMessage = true;
                chatSession.MessageCount++;
                chatSession.AddMessage(message.From.Login, message.Body);
                return;
            }

            chatSession = new ChatSession();
            chatSession.MessageCount = 1;
            chatSession.id = new XmppId(message.From.LoginEscape, message.From.Host, null);
            chatSession.HasNewMessage = true;
            chatSession.IsSelected = sessions.NumberOfSessions == 0;
            chatSession.AllowChat = true;
            chatSession.Name = message.From.Login;
            chatSession.AddMessage(chatSession.Name, message.Body);
            sessions.AddSession(chatSession);
        }

        [Fact]
        public void ReceivedMessagesOpenOneSessionPerBareJidAndCountUnread()
        {
            ChatSessions sessions = ChatSessions.GetInstance();
            sessions.Sessions.Clear();

            Receive(sessions, "bob@localhost/VDIM", "hi");
            Receive(sessions, "bob@localhost/Phone", "again");
            Receive(sessions, "carol@localhost/VDIM", "hello");

            Assert.Equal(2, sessions.NumberOfSessions);
            ChatSession bob = sessions.GetSession(new XmppId("bob@localhost"));
            Assert.Equal(2, bob.MessageCount);
            Assert.True(bob.HasNewMessage);
            Assert.Equal(new[] { "hi", "again" }, bob.Messages.Select(m => m.Message));
            Assert.Same(bob, sessions.GetSelected());
            Assert.Equal(1, sessions.GetSession(new XmppId("carol@localhost")).MessageCount);
        }

        [Fact]
        public void FilteredSessionMapsBackToItsIndexInTheFullList()
        {
            ChatSessions sessions = ChatSessions.GetInstance();
            sessions.Sessions.Clear();
            Receive(sessions, "bob@localhost/VDIM", "hi");
            Receive(sessions, "carol@localhost/VDIM", "hi");
            Receive(sessions, "dave@localhost/VDIM", "hi");

            Assert.Equal(3, sessions.GetFilteredSessionList(string.Empty).Count);
            ChatSession row = sessions.GetFilteredSessionList("DA").Single();

            // As ChatSessionsChildTabPane finds the index it closes (IMTabPage RemoveAt).
            int index = sessions.Sessions.IndexOf(sessions.GetSession(new XmppId(row.id.ToString())));
            Assert.Equal(2, index);
            sessions.Sessions.RemoveAt(index);
            Assert.Equal(new[] { "bob", "carol" }, sessions.Sessions.Select(s => s.Name));
        }
    }

    /// <summary>
    /// The contact list the IM contacts pane is built from.
    /// </summary>
    public class ImContactListTests
    {
        static void AddRosterItem(ContactList contactList, string jid, string name)
        {
            contactList.Add(new RosterItem(XElement.Parse("<item jid='" + jid + "' name='" + name + "' subscription='both'/>")));
        }

        static void AddPresence(ContactList contactList, string stanza)
        {
            XDocument document = XDocument.Parse(stanza);
            contactList.Add(Presence.Parse(document.Elements(), document));
        }

        [Fact]
        public void SearchPutsOnlineFirstThenGatewayThenNameAndHonoursTheOfflineFilter()
        {
            ContactList contactList = ContactList.GetInstance();
            AddRosterItem(contactList, "imzoe@localhost", "Imtest Zoe");
            AddRosterItem(contactList, "imamy@localhost", "Imtest Amy");
            AddRosterItem(contactList, "imbea@yahoo.localhost", "Imtest Bea");
            AddRosterItem(contactList, "imcid@localhost", "Imtest Cid");
            AddRosterItem(contactList, "imdan@localhost", "Imtest Dan");
            AddPresence(contactList, "<presence from='imzoe@localhost/VDIM' to='alice@localhost'/>");
            AddPresence(contactList, "<presence from='imamy@localhost/VDIM' to='alice@localhost'><show>away</show></presence>");
            AddPresence(contactList, "<presence from='imbea@yahoo.localhost/VDIM' to='alice@localhost'/>");
            AddPresence(contactList, "<presence from='imdan@localhost/VDIM' to='alice@localhost'/>");
            AddPresence(contactList, "<presence from='imdan@localhost/VDIM' to='alice@localhost' type='unavailable'/>");

            bool showOffline = GlobalConfiguration.ShowOfflineContacts;
            try
            {
                GlobalConfiguration.ShowOfflineContacts = true;
                Assert.Equal(new[] { "Imtest Amy", "Imtest Zoe", "Imtest Bea", "Imtest Cid", "Imtest Dan" },
                    contactList.Search("IMTEST").Select(c => c.Name));
                Assert.Equal("away", contactList.Search("amy").Single().Status);
                Assert.Equal((int)GatewayType.Yahoo, contactList.Search("bea").Single().Gateway);

                GlobalConfiguration.ShowOfflineContacts = false;
                Assert.Equal(new[] { "Imtest Amy", "Imtest Zoe", "Imtest Bea" },
                    contactList.Search("imtest").Select(c => c.Name));
            }
            finally
            {
                GlobalConfiguration.ShowOfflineContacts = showOffline;
            }
        }
    }

    /// <summary>
    /// Facebook chat: a second XmppClient built as IMTabPage.LoginToFacebook builds it, against the
    /// chat.facebook.test VirtualHost of the prosody stand-in.
    /// </summary>
    public class ImFacebookTests
    {
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Signs in as IMTabPage does for Facebook: authenticate once connected, ask for the roster
        /// on success, send the own presence when it arrives.
        /// </summary>
        static XmppClient SignIn(string user, string password, Action<Message> onMessage)
        {
            CommandLine commandLine = ShellRegistry.CommandLine;
            XmppClient facebookClient = new XmppClient();
            facebookClient.Host = commandLine.FacebookServerHost;
            facebookClient.Port = commandLine.FacebookServerPort;
            facebookClient.Account = new XmppAccount(user, password, "VDIM", facebookClient.Host, XmppServices.Jabber);

            ManualResetEvent rosterReceived = new ManualResetEvent(false);
            Authentication.AutenticationResult authResult = Authentication.AutenticationResult.Unauthorized;
            facebookClient.OnConnectionEstablished += () => facebookClient.Authenticate();
            facebookClient.OnAuthenticationResponse += result =>
            {
                authResult = result;
                if (result == Authentication.AutenticationResult.Success)
                    facebookClient.GetRooster();
                else
                    rosterReceived.Set();
            };
            facebookClient.OnRosterReceived += count =>
            {
                facebookClient.SetMyPresence(Presence.PresenceType.Available, string.Empty);
                rosterReceived.Set();
            };
            facebookClient.OnMessageReceived += message => onMessage(message);

            facebookClient.Connect();
            Assert.True(rosterReceived.WaitOne(Timeout), user + " got no roster");
            Assert.Equal(Authentication.AutenticationResult.Success, authResult);
            return facebookClient;
        }

        [Fact]
        public void FacebookClientSignsInToItsServerAndAMessageCrossesIt()
        {
            GlobalConfiguration.GatewaySettings.Facebook.UserId = "fbalice";
            GlobalConfiguration.GatewaySettings.Facebook.Password = "secret";
            Assert.Equal("chat.facebook.test", ShellRegistry.CommandLine.FacebookServerHost);

            Message received = null;
            ManualResetEvent messageReceived = new ManualResetEvent(false);
            XmppClient facebookClient = SignIn(GlobalConfiguration.GatewaySettings.Facebook.UserId, GlobalConfiguration.GatewaySettings.Facebook.Password, message => { });
            XmppClient friend = SignIn("fbbob", "secret", message =>
            {
                received = message;
                messageReceived.Set();
            });
            try
            {
                // A Facebook contact's session id; IMTabPage sends on facebookClient for its host.
                XmppId contact = new XmppId("fbbob", "chat.facebook.test", null);
                Assert.Equal(GatewayType.Facebook, XmppClient.GetGatewayType(contact.Host));
                facebookClient.SendMessage(contact, "hello from facebook");

                Assert.True(messageReceived.WaitOne(Timeout), "fbbob got no message");
                Assert.Equal("hello from facebook", received.Body);
                Assert.Equal("fbalice", received.From.Login);
                Assert.Equal(GatewayType.Facebook, XmppClient.GetGatewayType(received.From.Host));
            }
            finally
            {
                facebookClient.LogOut();
                friend.LogOut();
                facebookClient.Cleanup();
                friend.Cleanup();
            }
        }
    }
}
