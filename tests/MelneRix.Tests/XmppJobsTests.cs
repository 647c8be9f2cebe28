/*
 * Integration tests that drive XmppClient through contact handling, profile cards, nudges,
 * DIGEST-MD5 sign-in and gateway registration, mostly against a running XMPP server and transport.
 * Each test attaches event handlers that feed BlockingCollection or ManualResetEventSlim objects,
 * triggers a client call, and then waits on those objects with the shared Timeout, read here as
 * milliseconds. The contact tests remove leftover roster entries first through Unfriend or
 * Befriend. The sign-in test instead plays the server itself over a loopback socket through
 * LoopbackServer, and checks the digest with the RFC 2831 helpers. Wait, Eventually,
 * AcceptRequests and Bare are the small helpers that every test leans on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using IxleLio.Common.Services.Messenger;
using Xmpp;
using Xmpp.Protocol;
using Xunit;
using AutenticationResult = Xmpp.Protocol.Authentication.AutenticationResult;

namespace MelneRix.Tests
{
    /// <summary>
    /// The XMPP jobs beyond sign-in (contacts, requests, profile cards, nudge, DIGEST-MD5 sign-in,
    /// gateway transports) through XmppClient as IMTabPage drives it, against prosody and the
    /// transport stand-in (stubs/start.sh). Each test has accounts of its own and first undoes what
    /// an earlier run may have left on the server.
    /// </summary>
    [Collection("Xmpp")]
    public class XmppJobsTests : XmppTestClient
    {
        #region Contacts
        /// <summary>
        /// Both sides accept requests automatically, and the accepting side also records the
        /// request it saw, so the test can check who asked.
        /// </summary>
        [Fact]
        public void AddContact_AcceptedRequest_BothRostersHoldEachOther()
        {
            BlockingCollection<XmppId> graceRequests = new BlockingCollection<XmppId>();
            BlockingCollection<RosterItem> frankRoster = new BlockingCollection<RosterItem>();
            BlockingCollection<RosterItem> graceRoster = new BlockingCollection<RosterItem>();
            BlockingCollection<string> addedAtFrank = new BlockingCollection<string>();
            XmppClient frank = SignIn("frank", setup: c => AcceptRequests(c));
            XmppClient grace = SignIn("grace", setup: c => AcceptRequests(c, graceRequests));
            // Removing the contact on both sides first means the request, the added event and both
            // roster pushes asserted below can only come from this run's AddContact.
            Unfriend(frank, "grace");
            Unfriend(grace, "frank");
            // Attached after Unfriend, so only roster items pushed by the new subscription are
            // collected.
            frank.OnRosterItemReceived += item => frankRoster.Add(item);
            grace.OnRosterItemReceived += item => graceRoster.Add(item);
            // What the contact list shows at the moment the contact is reported added.
            frank.OnContactAdded += p =>
            {
                int index;
                ContactDetails details;
                // Reads the contact list as it is inside the added event, and not after it
                // settles.
                frank.ContactList.GetContactDetails(Bare("grace"), out index, out details);
                // Status and SortExpr are joined into one string, so the assertion below compares
                // them in one step as "available 0".
                addedAtFrank.Add(details.Status + " " + details.SortExpr);
            };

            // GatewayType.None asks for a plain XMPP contact with no transport involved.
            frank.AddContact("grace", GatewayType.None);

            XmppId request;
            Assert.True(graceRequests.TryTake(out request, Timeout), "grace got no request");
            Assert.Equal(Bare("frank"), request);
            string added;
            Assert.True(addedAtFrank.TryTake(out added, Timeout), "frank was not told grace accepted");
            Assert.Equal("available 0", added);
            // Wait discards roster items for other addresses and fails only if no matching item
            // comes within Timeout.
            Assert.True(Wait(frankRoster, item => item.XID == Bare("grace")), "grace is not in frank's roster");
            Assert.True(Wait(graceRoster, item => item.XID == Bare("frank")), "frank is not in grace's roster");
            // GetIndex answers -1 for an address that is not in the contact list.
            Assert.NotEqual(-1, frank.ContactList.GetIndex(Bare("grace")));
            Assert.NotEqual(-1, grace.ContactList.GetIndex(Bare("frank")));
        }

        /// <summary>
        /// The requester keeps a pending roster item, with Ask equal to "subscribe", until the
        /// other side answers. Refusing must make the server remove that item.
        /// </summary>
        [Fact]
        public void RespondAddRequest_Refused_RequesterNotInRoster()
        {
            BlockingCollection<XmppId> ivanRequests = new BlockingCollection<XmppId>();
            BlockingCollection<RosterItem> heidiRoster = new BlockingCollection<RosterItem>();
            BlockingCollection<XmppId> removedAtHeidi = new BlockingCollection<XmppId>();
            XmppClient heidi = SignIn("heidi");
            // This side only records the request and does not answer it, so the test chooses the
            // refusal itself.
            XmppClient ivan = SignIn("ivan", setup: c => c.OnAddRequest += xid => ivanRequests.Add(xid));
            Unfriend(heidi, "ivan");
            heidi.OnRosterItemReceived += item => heidiRoster.Add(item);
            heidi.AddContact("ivan", GatewayType.None);
            XmppId request;
            Assert.True(ivanRequests.TryTake(out request, Timeout), "ivan got no request");
            // Ask == "subscribe" marks the outgoing request as still pending on the server.
            Assert.True(Wait(heidiRoster, item => item.XID == Bare("ivan") && item.Ask == "subscribe"), "heidi does not wait for ivan");
            // Attached only now, so the removal push caused by Unfriend above cannot be taken for
            // the refusal.
            heidi.OnRosterItemRemoved += xid => removedAtHeidi.Add(xid);

            // false refuses the subscription instead of accepting it.
            ivan.RespondAddRequest(request, false);

            // heidi's pending item goes, and ivan's roster, asked again, does not hold heidi.
            Assert.True(Wait(removedAtHeidi, xid => xid == Bare("ivan")), "heidi still waits for ivan");
            // Polls the contact list until the entry is gone, because the event alone does not
            // show that the list has been updated.
            Assert.True(Eventually(() => heidi.ContactList.GetIndex(Bare("ivan")) == -1));
            ManualResetEventSlim rosterReceived = new ManualResetEventSlim();
            ivan.OnRosterReceived += n => rosterReceived.Set();
            // A fresh roster fetch makes the last assertion check server state and not what the
            // client cached before the refusal.
            ivan.GetRooster();
            Assert.True(rosterReceived.Wait(Timeout));
            Assert.Equal(-1, ivan.ContactList.GetIndex(Bare("heidi")));
        }

        /// <summary>
        /// kate has signed out, so only judy's client changes the contact list.
        /// </summary>
        [Fact]
        public void DeleteContact_RosterPushRemovesContact()
        {
            XmppClient judy = SignIn("judy", setup: c => AcceptRequests(c));
            XmppClient kate = SignIn("kate", setup: c => AcceptRequests(c));
            // Befriend returns only after each side has seen the other available, so the contact
            // exists before the deletion.
            Befriend(judy, kate);
            ManualResetEventSlim kateGone = new ManualResetEventSlim();
            judy.OnPresenceReceived += p => { if (p.From.Login == "kate" && p.TypeEnum == Presence.PresenceType.Unavailable) kateGone.Set(); };
            // Waiting for the unavailable presence before deleting means the other client cannot
            // answer or re-add anything during the test.
            kate.Disconnect();
            Assert.True(kateGone.Wait(Timeout));
            BlockingCollection<XmppId> removed = new BlockingCollection<XmppId>();
            judy.OnRosterItemRemoved += xid => removed.Add(xid);
            // Precondition: without the contact in the list, the removal checks below would prove
            // nothing.
            Assert.NotEqual(-1, judy.ContactList.GetIndex(Bare("kate")));

            judy.DeleteContact(Bare("kate"));

            Assert.True(Wait(removed, xid => xid == Bare("kate")), "judy was not told kate is gone");
            // The removal event alone is not enough; the contact list entry must also disappear
            // within Timeout.
            Assert.True(Eventually(() => judy.ContactList.GetIndex(Bare("kate")) == -1));
        }
        #endregion

        #region Profile cards
        /// <summary>
        /// The server reflects the own presence (and the picture hash broadcast with the card), yet
        /// the user does not become one of their own contacts.
        /// </summary>
        [Fact]
        public void SetVCard_GetMyVCard_ReturnsCard_OwnAddressNotAContact()
        {
            // A random suffix makes the nickname unique per run, so a card left on the server by
            // an earlier run cannot satisfy the Wait below.
            string nick = "Liam " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The picture is just base64 text. Hash decodes it again and takes SHA-1, so the hash
            // sent and the hash expected are computed the same way.
            string photo = Convert.ToBase64String(Encoding.UTF8.GetBytes("picture of " + nick));
            BlockingCollection<VCard> cards = new BlockingCollection<VCard>();
            BlockingCollection<Presence> own = new BlockingCollection<Presence>();
            XmppClient liam = SignIn("liam", setup: c =>
            {
                c.OnVCardReceived += card => cards.Add(card);
                // Only presences from the user's own login are kept, so the hash check looks at
                // the server's reflection of the own broadcast.
                c.OnPresenceReceived += p => { if (p.From.Login == "liam") own.Add(p); };
            });

            // The second argument is the picture hash that is broadcast with the next presence.
            liam.SetVCard(new VCard { NickName = nick, PhotoB64 = photo, PhotoType = "image/png" }, Hash(photo));
            liam.GetMyVCard();

            VCard mine = null;
            // The lambda stores each card it inspects in mine, so after a match mine holds the
            // card that carried the new nickname.
            Assert.True(Wait(cards, card => (mine = card).NickName == nick), "no card with the new nick name");
            Assert.Equal(Bare("liam"), mine.XID);
            Assert.Equal(photo, mine.PhotoB64);
            Assert.Equal("image/png", mine.PhotoType);
            // Checks that the reflected own presence carries the SHA-1 of the picture that was
            // just set.
            Assert.True(Wait(own, p => p.ImageHashCode == Hash(photo)), "the hash was not broadcast");
            // Receiving its own presence must not put the own address into the contact list.
            Assert.Equal(-1, liam.ContactList.GetIndex(Bare("liam")));
        }

        /// <summary>
        /// nina already knows mike, who has no picture, when he sets one and broadcasts its hash:
        /// her client asks the server for mike's card by itself and keeps the new hash.
        /// </summary>
        [Fact]
        public void ContactBroadcastsPictureHash_CardFetchedAndHashKept()
        {
            // A GUID in the picture changes its hash on every run, so an old cached hash can never
            // match the new one.
            string photo = Convert.ToBase64String(Encoding.UTF8.GetBytes("mike " + Guid.NewGuid()));
            BlockingCollection<VCard> ninaCards = new BlockingCollection<VCard>();
            BlockingCollection<Presence> mikeOwn = new BlockingCollection<Presence>();
            XmppClient mike = SignIn("mike", setup: c =>
            {
                AcceptRequests(c);
                c.OnPresenceReceived += p => { if (p.From.Login == "mike") mikeOwn.Add(p); };
            });
            // No picture left from an earlier run.
            mike.SetVCard(new VCard { NickName = "Mike" }, null);
            // Sends a presence with no picture hash, which replaces any hash still broadcast from
            // an earlier run.
            mike.SetMyPresence(Presence.PresenceType.Available, "");
            // An empty ImageHashCode confirms the broadcast no longer names a picture.
            Assert.True(Wait(mikeOwn, p => p.ImageHashCode == ""), "mike still has a picture");
            XmppClient nina = SignIn("nina", setup: c =>
            {
                AcceptRequests(c);
                c.OnVCardReceived += card => ninaCards.Add(card);
            });
            // The second client signs in only after the picture was cleared, so its first fetch of
            // the card sees no photo.
            Befriend(nina, mike);
            // nina's first sight of mike fetched his card as it was.
            Assert.True(Wait(ninaCards, card => card.XID == Bare("mike")), "nina did not fetch mike's card");

            // Only this side acts from here on; the other client gets no request to fetch a card
            // from the test.
            mike.SetVCard(new VCard { NickName = "Mike", PhotoB64 = photo, PhotoType = "image/png" }, Hash(photo));

            // The second card carrying the new photo shows the client fetched it on its own after
            // seeing the new hash.
            Assert.True(Wait(ninaCards, card => card.XID == Bare("mike") && card.PhotoB64 == photo), "nina did not fetch mike's new card");
            // ContactsPersonalImages is a process-wide instance keyed by the bare address as a
            // string; it must now hold the hash that was broadcast.
            Assert.Equal(Hash(photo), ContactsPersonalImages.GetInstance().Get("mike@localhost").HashCode);
        }
        #endregion

        #region Nudge
        /// <summary>
        /// A nudge within 15 seconds of the last one (or of the client's start) is not sent.
        /// </summary>
        [Fact]
        public void SendNudge_ArrivesAsBuzz_OnlyOncePer15Seconds()
        {
            BlockingCollection<Message> atPeggy = new BlockingCollection<Message>();
            // Only messages from the nudging account are collected; the From null check skips
            // messages that have no sender.
            XmppClient peggy = SignIn("peggy", setup: c => c.OnMessageReceived += m => { if (m.From != null && m.From.Login == "oscar") atPeggy.Add(m); });
            // Taken before the nudging client signs in. The sleep below waits until 15.5 seconds
            // after this moment; for example, a 3 s sign-in leaves 12.5 s to sleep.
            DateTime started = DateTime.Now;
            XmppClient oscar = SignIn("oscar");
            TimeSpan left = started.AddSeconds(15.5) - DateTime.Now;
            if (left > TimeSpan.Zero)
                Thread.Sleep(left);
            // Nudges an earlier run left for peggy offline have arrived by now.
            Message stale;
            // Takes without waiting, so only what has already arrived is dropped.
            while (atPeggy.TryTake(out stale)) { }

            oscar.SendNudge(Bare("peggy"));
            // Sent at once after the first, inside the 15-second window, so the client must not
            // send it.
            oscar.SendNudge(Bare("peggy"));
            // A plain message used as an end marker. Stanzas on one XMPP stream arrive in order,
            // so every nudge that was sent comes before it.
            oscar.SendMessage(Bare("peggy"), "after the nudges");

            List<Message> received = new List<Message>();
            // The lambda records every message up to and including the marker, so the Buzz
            // messages can be counted afterwards.
            Assert.True(Wait(atPeggy, m => { received.Add(m); return m.Body == "after the nudges"; }), "peggy got nothing");
            // Exactly one Buzz among the collected messages proves that the second nudge was
            // suppressed.
            Message buzz = Assert.Single(received, m => m.MessageType == Message.MessageTypes.Buzz);
            Assert.Equal("just sent you a nudge!", buzz.Body);
        }
        #endregion

        #region DIGEST-MD5 sign-in
        /// <summary>
        /// The test plays a server that offers only DIGEST-MD5 and checks the client's digest the
        /// RFC 2831 way from the password it knows. When the session then drops, connecting again
        /// starts a new sign-in.
        /// </summary>
        [Fact]
        public void DigestMd5SignIn_BindsSession_AsksRoster()
        {
            // The expected digest is computed from this exact password string, so the client must
            // hash it as is for the response to match.
            const string user = "zoe", password = "pass & <word>", nonce = "OA6MG9tEQGm2hh", realm = "localhost";
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint for
            // the client.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            XmppClient client = NewClient(user, password, ((IPEndPoint)listener.LocalEndpoint).Port);
            BlockingCollection<AutenticationResult> results = new BlockingCollection<AutenticationResult>();
            client.OnAuthenticationResponse += r => results.Add(r);
            ManualResetEventSlim dropped = new ManualResetEventSlim();
            // The connection error event is how the test notices that the closed socket ended the
            // session.
            client.OnConnectionError += ex => dropped.Set();
            // Reused for the reconnect below. Only DIGEST-MD5 is offered, so the client has no
            // other mechanism to pick.
            string features = "<?xml version='1.0'?><stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' id='s1' from='localhost' version='1.0'>"
                + "<stream:features><mechanisms xmlns='urn:ietf:params:xml:ns:xmpp-sasl'><mechanism>DIGEST-MD5</mechanism></mechanisms></stream:features>";
            try
            {
                client.Connect();
                using (TcpClient socket = listener.AcceptTcpClient())
                {
                    LoopbackServer server = new LoopbackServer(socket.GetStream());
                    server.Receive("<stream:stream");
                    server.Send(features);
                    // The auth element is self-closing, so the marker "/>" ends the read at its
                    // end.
                    Assert.Contains("mechanism='DIGEST-MD5'", server.Receive("/>"));
                    // The first RFC 2831 challenge: realm, nonce, qop=auth, UTF-8 charset and
                    // md5-sess.
                    server.Send("<challenge xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + Base64("realm=\"" + realm + "\",nonce=\"" + nonce + "\",qop=\"auth\",charset=utf-8,algorithm=md5-sess") + "</challenge>");

                    string response = server.Receive("</response>");
                    Dictionary<string, string> fields = DigestFields(response);
                    Assert.Equal(user, fields["username"]);
                    Assert.Equal(nonce, fields["nonce"]);
                    // nc must be 00000001 because this is the client's first use of the nonce.
                    Assert.Equal("00000001", fields["nc"]);
                    Assert.Equal("xmpp/localhost", fields["digest-uri"]);
                    // The client's response digest uses "AUTHENTICATE:" as the A2 prefix, while
                    // the server's rspauth below uses ":".
                    Assert.Equal(Digest(user, realm, password, fields, "AUTHENTICATE:"), fields["response"]);

                    // rspauth proves the server knows the password. The client answers with an
                    // empty response element, which is read up to "/>".
                    server.Send("<challenge xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + Base64("rspauth=" + Digest(user, realm, password, fields, ":")) + "</challenge>");
                    server.Receive("/>");
                    server.Send("<success xmlns='urn:ietf:params:xml:ns:xmpp-sasl'/>");
                    // After success the client must open a new stream, which the test waits for
                    // before sending the second features.
                    server.Receive("<stream:stream");
                    server.Send("<stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' id='s2' from='localhost' version='1.0'>"
                        + "<stream:features><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></stream:features>");
                    // The bind request carries the resource the client holds before binding.
                    Assert.Contains("<resource>" + client.Account.Resource + "</resource>", server.Receive("</iq>"));
                    // The server assigns the resource "bound", which the client must adopt in
                    // place of its own.
                    server.Send("<iq type='result' id='XmppBind'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><jid>zoe@localhost/bound</jid></bind></iq>");
                    Assert.Contains("xmpp-session", server.Receive("</iq>"));
                    Assert.Equal("bound", client.Account.Resource);
                    // Answering the session request completes sign-in; only then come the
                    // Authorized result and the roster query.
                    server.Send("<iq type='result' id='XmppSession' from='localhost'/>");

                    AutenticationResult result;
                    Assert.True(results.TryTake(out result, Timeout), "no sign-in answer");
                    Assert.Equal(AutenticationResult.Authorized, result);
                    Assert.Contains("jabber:iq:roster", server.Receive("</iq>"));
                }

                // Leaving the using block disposed the socket, and the client has to report that
                // as a connection error.
                Assert.True(dropped.Wait(Timeout), "the dropped session was not reported");
                // The second Connect must start over with the features and a new DIGEST-MD5 auth.
                // ">" ends the read at the first complete tag.
                client.Connect();
                using (TcpClient socket = listener.AcceptTcpClient())
                {
                    LoopbackServer server = new LoopbackServer(socket.GetStream());
                    server.Receive("<stream:stream");
                    server.Send(features);
                    Assert.Contains("mechanism='DIGEST-MD5'", server.Receive(">"));
                }
            }
            finally
            {
                // Stopped in finally, so the listening socket is released even when an assertion
                // fails.
                listener.Stop();
            }
        }

        /// <summary>
        /// RFC 2831 2.1.2.1: HEX(KD(HEX(H(A1)), nonce:nc:cnonce:qop:HEX(H(A2)))), with
        /// A1 = H(user:realm:password):nonce:cnonce and A2 = prefix + digest-uri.
        /// </summary>
        static string Digest(string user, string realm, string password, Dictionary<string, string> fields, string a2Prefix)
        {
            // cnonce, qop, nc and digest-uri come from the client's own response, so the check
            // fits whatever values the client chose.
            using (MD5 md5 = MD5.Create())
            {
                byte[] secret = md5.ComputeHash(Encoding.UTF8.GetBytes(user + ":" + realm + ":" + password));
                // A1 is the raw 16-byte MD5 of user:realm:password, not its hex, followed by
                // ":nonce:cnonce".
                byte[] a1 = secret.Concat(Encoding.UTF8.GetBytes(":" + fields["nonce"] + ":" + fields["cnonce"])).ToArray();
                string ha1 = Hex(md5.ComputeHash(a1));
                string ha2 = Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(a2Prefix + fields["digest-uri"])));
                // KD(k, s) is MD5 of k:s, with both HA1 and HA2 as lowercase hex.
                return Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(ha1 + ":" + fields["nonce"] + ":" + fields["nc"] + ":" + fields["cnonce"] + ":" + fields["qop"] + ":" + ha2)));
            }
        }

        /// <summary>
        /// The fields of a &lt;response&gt; with a base64 digest-response.
        /// </summary>
        static Dictionary<string, string> DigestFields(string response)
        {
            // The base64 payload sits between the first '>' and the next '<', for example the text
            // inside <response ...>payload</response>.
            string text = response.Substring(response.IndexOf('>') + 1);
            text = Encoding.UTF8.GetString(Convert.FromBase64String(text.Substring(0, text.IndexOf('<'))));
            // Each field splits at its first '=' only, and surrounding quotes are trimmed, so
            // nc=00000001 gives ("nc", "00000001") and qop="auth" gives ("qop", "auth").
            return text.Split(',').Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => f[1].Trim('"'));
        }

        static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        static string Hex(byte[] bytes)
        {
            // Two lowercase hex digits per byte, the form RFC 2831 digests use; 16 MD5 bytes give
            // 32 characters.
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// The server side of the loopback socket: reads what the client sent up to a marker.
        /// </summary>
        class LoopbackServer
        {
            NetworkStream stream;
            /// <summary>
            /// Holds text read past the last returned marker, so the next Receive can find it
            /// without reading again.
            /// </summary>
            StringBuilder received = new StringBuilder();

            public LoopbackServer(NetworkStream stream)
            {
                this.stream = stream;
                // With a read timeout set, a client that sends nothing makes Read throw an
                // IOException instead of blocking the test forever.
                stream.ReadTimeout = Timeout;
            }

            public void Send(string text)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }

            /// <summary>
            /// Everything received up to the end of the first tag that ends with marker (or up to
            /// the end of marker).
            /// </summary>
            public string Receive(string marker)
            {
                // The buffer is searched before each read, so a marker that is already buffered is
                // returned without touching the socket.
                byte[] buffer = new byte[4096];
                while (true)
                {
                    string text = received.ToString();
                    int at = text.IndexOf(marker, StringComparison.Ordinal);
                    // The search for '>' starts at the marker's last character. For "/>" the '>'
                    // is the marker itself; for "<stream:stream" it is the end of the whole
                    // opening tag.
                    int end = at < 0 ? -1 : text.IndexOf('>', at + marker.Length - 1);
                    if (end >= 0)
                    {
                        // Only the returned part is removed; anything after it stays buffered for
                        // the next call.
                        received.Remove(0, end + 1);
                        return text.Substring(0, end + 1);
                    }
                    int read = stream.Read(buffer, 0, buffer.Length);
                    // A read of 0 bytes means the client closed its side, which fails the test
                    // instead of looping forever.
                    Assert.True(read > 0, "the client closed the stream");
                    received.Append(Encoding.UTF8.GetString(buffer, 0, read));
                }
            }
        }
        #endregion

        #region Gateway transports
        /// <summary>
        /// quinn and rose register with the MSN transport stand-in and are each other's MSN
        /// contacts there.
        /// </summary>
        [Fact]
        public void Gateway_RegisterChatUnregister()
        {
            // A third event set serves the second sign-in of the first user, so its registration
            // report is not mixed into the first session's events.
            GatewayEvents q = new GatewayEvents(), r = new GatewayEvents(), q2 = new GatewayEvents();
            // Kept null until signed in, so the finally block skips clients that never started.
            XmppClient quinn = null, rose = null;
            try
            {
                quinn = SignIn("quinn", setup: c => q.Hook(c));
                // An empty password must be refused with a register error for that gateway.
                quinn.RegisterService("quinn@hotmail.test", "", GatewayType.WindowsLive);
                Assert.True(Wait(q.RegisterErrors, g => g == GatewayType.WindowsLive), "no register error without a password");

                LoginToGateway(quinn, "quinn@hotmail.test", q);
                rose = SignIn("rose", setup: c => r.Hook(c));
                LoginToGateway(rose, "rose@hotmail.test", r);

                // Each sees the other as an MSN contact and they chat through the transport.
                XmppId roseOnMsn = new XmppId("rose%hotmail.test", "msn.localhost", null), quinnOnMsn = new XmppId("quinn%hotmail.test", "msn.localhost", null);
                // The transport pushes the other user's gateway address into the roster after both
                // have logged in.
                Assert.True(Wait(q.Roster, item => item.XID == roseOnMsn), "rose is not in quinn's roster");
                int index;
                ContactDetails details;
                quinn.ContactList.GetContactDetails(roseOnMsn, out index, out details);
                // ContactDetails.Gateway holds the gateway as an int, so the enum is cast to
                // compare.
                Assert.Equal((int)GatewayType.WindowsLive, details.Gateway);
                quinn.SendMessage(roseOnMsn, "hi rose");
                // The message must arrive from the sender's transport address, not from the
                // sender's own XMPP address.
                Assert.True(Wait(r.Messages, m => m.From == quinnOnMsn && m.Body == "hi rose"), "rose got no message");
                rose.SendMessage(quinnOnMsn, "hi quinn");
                Assert.True(Wait(q.Messages, m => m.From == roseOnMsn && m.Body == "hi quinn"), "quinn got no message");

                // Signing in again, quinn learns of the registration.
                SignIn("quinn", setup: c => q2.Hook(c));
                XmppGatewayInfo msn = null;
                // The lambda stores each report in msn, so the matching registration can be
                // checked field by field.
                Assert.True(Wait(q2.Registrations, info => (msn = info).Gateway == GatewayType.WindowsLive), "no MSN registration at sign-in");
                Assert.Equal("quinn@hotmail.test", msn.UserName);
                // LoginToGateway registered with "secret-" plus the user name, and the sign-in
                // report must return it.
                Assert.Equal("secret-quinn@hotmail.test", msn.Password);

                // as IMTabPage.LogoutFromGateway does
                quinn.ContactList.RemoveAllContacts(GatewayType.WindowsLive);
                // Contacts for the gateway are removed from the list before unregistering, in the
                // same order as IMTabPage.LogoutFromGateway.
                quinn.UnregisterService(GatewayType.WindowsLive);
                Assert.True(Wait(q.Unregistered, g => g == GatewayType.WindowsLive), "quinn was not unregistered");
                // Set to null so the finally block does not unregister this user a second time.
                quinn = null;
            }
            finally
            {
                // Leaves the transport without registrations, also after a failure.
                foreach (XmppClient client in new[] { quinn, rose })
                {
                    // Clients that were never created or have lost their connection cannot
                    // unregister.
                    if (client == null || !client.Connected)
                        continue;
                    GatewayEvents events = client == quinn ? q : r;
                    client.UnregisterService(GatewayType.WindowsLive);
                    // The result is ignored: cleanup waits for the answer but does not fail the
                    // test over it.
                    Wait(events.Unregistered, g => g == GatewayType.WindowsLive);
                }
                // Resets the process-wide Services instance that the Hook handlers update.
                Services.GetInstance().Reset();
            }
        }

        /// <summary>
        /// As IMTabPage.LoginToGateway: the registration, then an available presence.
        /// </summary>
        void LoginToGateway(XmppClient client, string userName, GatewayEvents events)
        {
            // The password is "secret-" plus the user name, which the registration check in the
            // test expects back.
            client.RegisterService(userName, "secret-" + userName, GatewayType.WindowsLive);
            Presence p = new Presence();
            p.TypeEnum = Presence.PresenceType.Available;
            // The available presence goes after the registration request and is what lets the
            // transport log the user in.
            client.SetPresence(p);
            Assert.True(Wait(events.Registered, g => g == GatewayType.WindowsLive), userName + " was not registered");
            // Registered and LoggedIn are separate events, and both must arrive within Timeout.
            Assert.True(Wait(events.LoggedIn, g => g == GatewayType.WindowsLive), userName + " did not log in to the gateway");
        }

        /// <summary>
        /// What a client reports about gateways, with the IMTabPage handlers the jobs rely on:
        /// requests accepted, the service marked logged in and out.
        /// </summary>
        class GatewayEvents
        {
            /// <summary>
            /// One collection per gateway event, so each Wait only looks at the kind of report it
            /// expects.
            /// </summary>
            public BlockingCollection<XmppGatewayInfo> Registrations = new BlockingCollection<XmppGatewayInfo>();
            public BlockingCollection<GatewayType> Registered = new BlockingCollection<GatewayType>();
            public BlockingCollection<GatewayType> RegisterErrors = new BlockingCollection<GatewayType>();
            public BlockingCollection<GatewayType> LoggedIn = new BlockingCollection<GatewayType>();
            public BlockingCollection<GatewayType> Unregistered = new BlockingCollection<GatewayType>();
            public BlockingCollection<RosterItem> Roster = new BlockingCollection<RosterItem>();
            public BlockingCollection<Message> Messages = new BlockingCollection<Message>();

            public void Hook(XmppClient client)
            {
                // Requests are accepted automatically, so contacts pushed by the transport are
                // subscribed without a prompt.
                AcceptRequests(client);
                client.OnRegistrationReceived += info => Registrations.Add(info);
                client.OnGatewayRegistered += g => Registered.Add(g);
                client.OnGatewayRegisterError += g => RegisterErrors.Add(g);
                // Marks the service as logged in on the shared Services instance, as the IMTabPage
                // handler does, before recording the event.
                client.OnGatewayLoggedIn += g => { Services.GetInstance().SetServiceStatus(g, Services.ServiceStatus.LoggedIn); LoggedIn.Add(g); };
                client.OnGatewayLoggedOut += g => Services.GetInstance().SetServiceStatus(g, Services.ServiceStatus.Loggout);
                client.OnGatewayUnregistered += g => Unregistered.Add(g);
                client.OnRosterItemReceived += item => Roster.Add(item);
                client.OnMessageReceived += m => Messages.Add(m);
            }
        }
        #endregion

        #region Helpers
        static XmppId Bare(string user)
        {
            // A bare address on localhost with no resource, the form the roster, contact list and
            // presence filters compare against.
            return new XmppId(user, "localhost", null);
        }

        /// <summary>
        /// Takes items until one matches; false when none comes in time. Items taken before stay taken.
        /// </summary>
        static bool Wait<T>(BlockingCollection<T> items, Func<T, bool> match)
        {
            // The deadline is fixed once. Each TryTake gets only the time left, so skipped items
            // never stretch the total wait beyond Timeout.
            DateTime until = DateTime.Now.AddMilliseconds(Timeout);
            T item;
            // Math.Max keeps the remaining time from going negative, since TryTake treats -1 as an
            // infinite wait and throws for other negative values.
            while (items.TryTake(out item, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
            {
                if (match(item))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts every subscription request, as IMTabPage.OnAddRequest does when the user says OK.
        /// </summary>
        static void AcceptRequests(XmppClient client, BlockingCollection<XmppId> requests = null)
        {
            client.OnAddRequest += xid =>
            {
                // The request is recorded before it is answered, so a test can read the requester
                // even when the accept fails.
                if (requests != null)
                    requests.Add(xid);
                // true accepts the subscription.
                client.RespondAddRequest(xid, true);
            };
        }

        /// <summary>
        /// Makes two signed-in users (both accepting requests) contacts of each other and waits
        /// until each sees the other online.
        /// </summary>
        void Befriend(XmppClient one, XmppClient other)
        {
            // Both handlers are attached before AddContact, so an available presence that comes
            // quickly is still caught.
            ManualResetEventSlim oneSeesOther = SeesOnline(one, other), otherSeesOne = SeesOnline(other, one);
            one.AddContact(other.Account.User, GatewayType.None);
            Assert.True(oneSeesOther.Wait(Timeout), one.Account.User + " does not see " + other.Account.User);
            // A request one was asked while the other already had it may need asking back.
            if (!otherSeesOne.Wait(2000))
                other.AddContact(one.Account.User, GatewayType.None);
            // A second, full wait is allowed after any repeated request.
            Assert.True(otherSeesOne.Wait(Timeout), other.Account.User + " does not see " + one.Account.User);
        }

        static ManualResetEventSlim SeesOnline(XmppClient client, XmppClient contact)
        {
            ManualResetEventSlim seen = new ManualResetEventSlim();
            client.OnPresenceReceived += p =>
            {
                // Counts only available presences from the contact's localhost address, not its
                // gateway addresses or unavailable ones.
                if (p.From.Login == contact.Account.User && p.From.Host == "localhost" && p.TypeEnum == Presence.PresenceType.Available)
                    seen.Set();
            };
            return seen;
        }

        /// <summary>
        /// Takes the user out of the client's roster, so the test starts from no relationship
        /// whatever an earlier run left, and waits until the client has dealt with the removal.
        /// </summary>
        void Unfriend(XmppClient client, string user)
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            // Compares with the bare address, which is the form the removal event reports.
            XmppClient.RosterItemRemoved removed = xid => { if (xid == Bare(user)) done.Set(); };
            // an error answer: the user was not in the roster
            XmppClient.RawPacketReceived notThere = packet => { if (packet.StartsWith("<iq") && packet.Contains("remove1") && packet.Contains("error")) done.Set(); };
            // Both handlers are attached before DeleteContact, so neither possible answer can
            // arrive unseen.
            client.OnRosterItemRemoved += removed;
            client.OnRawPacketReceived += notThere;
            client.DeleteContact(Bare(user));
            // A removal push and an error answer both count, so the call works whether or not the
            // contact was in the roster.
            Assert.True(done.Wait(Timeout), "the roster removal was not answered");
            // Detached afterwards, so these handlers do not stay on the client and react to
            // removals later in the test.
            client.OnRosterItemRemoved -= removed;
            client.OnRawPacketReceived -= notThere;
        }

        static bool Eventually(Func<bool> condition)
        {
            // Polls the condition until it holds or Timeout passes, and returns false on timeout.
            return SpinWait.SpinUntil(condition, Timeout);
        }

        /// <summary>
        /// The picture hash IMTabPage.UpdateImage sends: SHA-1 of the picture, in hex.
        /// </summary>
        static string Hash(string photoB64)
        {
            // SHA-1 of the decoded picture bytes in lowercase hex; 20 bytes give 40 characters.
            using (SHA1 sha = SHA1.Create())
                return Hex(sha.ComputeHash(Convert.FromBase64String(photoB64)));
        }
        #endregion
    }
}
