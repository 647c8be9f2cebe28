/*
 * Tests the IM contact list, chat sessions and the sign-in and messaging path of a Facebook chat
 * client. ImContactListTests fill the shared ContactList singleton with roster items and parsed
 * presence stanzas. It then checks how Search orders and filters them, and that presences added
 * from two threads are all kept. ImFacebookTests sign in two XmppClients, each through the chain
 * connect, authenticate, request roster, send own presence. It then sends a message from one
 * client and checks what the other receives. Test contacts have their own "im…" logins and
 * "Imtest" names, so a search picks out only the test's entries from the shared list.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using IxleLio.Configuration;
using WelleNo;
using Xmpp;
using Xmpp.Protocol;
using Xunit;

namespace MelneRix.Tests
{
    /// <summary>
    /// The contact list the IM contacts pane is built from.
    /// </summary>
    public class ImContactListTests
    {
        /// <summary>
        /// The XML is built by concatenation with single-quoted attributes, so jid and name must
        /// not contain an apostrophe.
        /// </summary>
        static void AddRosterItem(ContactList contactList, string jid, string name)
        {
            contactList.Add(new RosterItem(XElement.Parse("<item jid='" + jid + "' name='" + name + "' subscription='both'/>")));
        }

        /// <summary>
        /// Presence.Parse is given the root elements together with their document.
        /// </summary>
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
            // Zoe, Bea and Dan become available and Amy away; Cid gets no presence.
            AddPresence(contactList, "<presence from='imzoe@localhost/VDIM' to='alice@localhost'/>");
            AddPresence(contactList, "<presence from='imamy@localhost/VDIM' to='alice@localhost'><show>away</show></presence>");
            AddPresence(contactList, "<presence from='imbea@yahoo.localhost/VDIM' to='alice@localhost'/>");
            AddPresence(contactList, "<presence from='imdan@localhost/VDIM' to='alice@localhost'/>");
            // Dan's second presence is unavailable, which leaves him offline like Cid.
            AddPresence(contactList, "<presence from='imdan@localhost/VDIM' to='alice@localhost' type='unavailable'/>");

            // ShowOfflineContacts is global, so its value is saved and restored in finally, even
            // if an assertion fails.
            bool showOffline = GlobalConfiguration.ShowOfflineContacts;
            try
            {
                GlobalConfiguration.ShowOfflineContacts = true;
                // Online contacts come first, Amy (away) counting as online. Amy and Zoe share the
                // localhost gateway and sort by name, then the Yahoo contact Bea follows, then
                // offline Cid and Dan. "IMTEST" matches, so the search ignores case.
                Assert.Equal(new[] { "Imtest Amy", "Imtest Zoe", "Imtest Bea", "Imtest Cid", "Imtest Dan" },
                    contactList.Search("IMTEST").Select(c => c.Name));
                Assert.Equal("away", contactList.Search("amy").Single().Status);
                Assert.Equal((int)GatewayType.Yahoo, contactList.Search("bea").Single().Gateway);

                // With offline contacts hidden, Cid and Dan drop out and the online order is
                // unchanged.
                GlobalConfiguration.ShowOfflineContacts = false;
                Assert.Equal(new[] { "Imtest Amy", "Imtest Zoe", "Imtest Bea" },
                    contactList.Search("imtest").Select(c => c.Name));
            }
            finally
            {
                GlobalConfiguration.ShowOfflineContacts = showOffline;
            }
        }

        /// <summary>
        /// Presences of new contacts arrive on two clients' threads at once, each sorting the list
        /// anew; every contact is kept.
        /// </summary>
        [Fact]
        public void PresencesOnTwoThreads_EveryContactKept()
        {
            ContactList contactList = ContactList.GetInstance();
            // 300 logins for each of two prefixes, 600 in all, one prefix per thread.
            string[] logins = Enumerable.Range(0, 300).SelectMany(i => new[] { "imrun" + i, "imrox" + i }).ToArray();
            try
            {
                // Both threads add presences for contacts not yet in the list at the same moment,
                // which makes the list re-sort under concurrent adds.
                Task.WaitAll(Task.Run(() => { foreach (string login in logins.Where(l => l.StartsWith("imrun"))) AddPresence(contactList, "<presence from='" + login + "@localhost/VDIM'/>"); }),
                    Task.Run(() => { foreach (string login in logins.Where(l => l.StartsWith("imrox"))) AddPresence(contactList, "<presence from='" + login + "@localhost/VDIM'/>"); }));

                // GetIndex returns -1 for a missing contact, so any lost login makes this
                // collection non-empty.
                Assert.Empty(logins.Where(login => contactList.GetIndex(new XmppId(login, "localhost")) == -1));
            }
            finally
            {
                // Removes all 600 test contacts so the shared singleton does not carry them into
                // other tests.
                foreach (string login in logins)
                    contactList.Remove(new XmppId(login, "localhost"));
            }
        }

        [Fact]
        public void ChatSessions_SecondMessageOfAContact_JoinsItsSession()
        {
            // The singleton may already hold sessions, so the count is taken first and only the
            // change is checked.
            ChatSessions sessions = ChatSessions.GetInstance();
            int count = sessions.NumberOfSessions;

            sessions.AddMessage(new XmppId("imsue", "localhost"), "imsue", "hi");
            sessions.AddMessage(new XmppId("imsue", "localhost"), "imsue", "again");

            // Two messages from one contact add one session holding both messages.
            Assert.Equal(count + 1, sessions.NumberOfSessions);
            Assert.Equal(2, sessions.GetSession(new XmppId("imsue", "localhost")).Messages.Count);
        }
    }

    /// <summary>
    /// Facebook chat: a second XmppClient built as IMTabPage.LoginToFacebook builds it, against the
    /// chat.facebook.test VirtualHost of the prosody stand-in.
    /// </summary>
    public class ImFacebookTests
    {
        /// <summary>
        /// Bounds every wait for the roster and for the delivered message.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Signs in as IMTabPage does for Facebook: authenticate once connected, ask for the roster
        /// on success, send the own presence when it arrives.
        /// </summary>
        static XmppClient SignIn(string user, string password, Action<Message> onMessage)
        {
            // Host and port come from the shared CommandLine; the assertion in the test checks
            // that the host is chat.facebook.test.
            CommandLine commandLine = ShellRegistry.CommandLine;
            XmppClient facebookClient = new XmppClient();
            facebookClient.Host = commandLine.FacebookServerHost;
            facebookClient.Port = commandLine.FacebookServerPort;
            facebookClient.Account = new XmppAccount(user, password, "VDIM", facebookClient.Host, XmppServices.Jabber);

            ManualResetEvent rosterReceived = new ManualResetEvent(false);
            Authentication.AutenticationResult authResult = Authentication.AutenticationResult.Unauthorized;
            // Authentication is started only once the connection is up.
            facebookClient.OnConnectionEstablished += () => facebookClient.Authenticate();
            facebookClient.OnAuthenticationResponse += result =>
            {
                authResult = result;
                // On success the roster is requested. On failure the event is still set, so the
                // wait ends and the result assertion below reports the failure.
                if (result == Authentication.AutenticationResult.Success)
                    facebookClient.GetRooster();
                else
                    rosterReceived.Set();
            };
            facebookClient.OnRosterReceived += count =>
            {
                // Own presence is sent only after the roster arrives, and the wait ends only then.
                facebookClient.SetMyPresence(Presence.PresenceType.Available, string.Empty);
                rosterReceived.Set();
            };
            // Incoming messages go to the caller's handler, which the friend client uses to catch
            // the message.
            facebookClient.OnMessageReceived += message => onMessage(message);

            facebookClient.Connect();
            Assert.True(rosterReceived.WaitOne(Timeout), user + " got no roster");
            Assert.Equal(Authentication.AutenticationResult.Success, authResult);
            return facebookClient;
        }

        [Fact]
        public void FacebookClientSignsInToItsServerAndAMessageCrossesIt()
        {
            // The test account is stored in the global gateway settings, then read back for
            // sign-in.
            GlobalConfiguration.GatewaySettings.Facebook.UserId = "fbalice";
            GlobalConfiguration.GatewaySettings.Facebook.Password = "secret";
            Assert.Equal("chat.facebook.test", ShellRegistry.CommandLine.FacebookServerHost);

            Message received = null;
            ManualResetEvent messageReceived = new ManualResetEvent(false);
            // The sending client ignores incoming messages; the friend's handler records the
            // message and releases the wait.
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
                // The host name alone must map to the Facebook gateway, for both the recipient and
                // the received sender.
                Assert.Equal(GatewayType.Facebook, XmppClient.GetGatewayType(contact.Host));
                facebookClient.SendMessage(contact, "hello from facebook");

                Assert.True(messageReceived.WaitOne(Timeout), "fbbob got no message");
                Assert.Equal("hello from facebook", received.Body);
                // The sender must arrive with the login fbalice.
                Assert.Equal("fbalice", received.From.Login);
                Assert.Equal(GatewayType.Facebook, XmppClient.GetGatewayType(received.From.Host));
            }
            finally
            {
                // Both clients are logged out and then cleaned up in finally, even when an
                // assertion fails.
                facebookClient.LogOut();
                friend.LogOut();
                facebookClient.Cleanup();
                friend.Cleanup();
            }
        }
    }
}
