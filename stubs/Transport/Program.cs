// Stand-in for the gateway transports MelneRix's XMPP client talks to: MSN, Yahoo, GTalk, Skype, AIM,
// ICQ, Facebook, Twitter and VSIP (the foreign networks are gone). One XMPP external component
// (XEP-0114) per transport domain ("msn.localhost", ..., and "vsip.presence.test" on the SIP presence
// server), connected to prosody on 127.0.0.1:5347.
// Each transport keeps its registrations in memory (local bare JID -> user name, password), answers
// jabber:iq:register get/set/remove (ids as the client sends them), subscribes to a registered user,
// sends its own presence while the user is online, and stands in for the foreign network by listing
// the other local users registered on the same transport as contacts "<user name>@<transport>" (an "@" in
// the user name, as in an MSN id, escaped as "%", as the client escapes it),
// relaying their presence and messages. Started by stubs/start.sh; writes a ready file (argument 1)
// once every transport has connected.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// One thread per domain runs a Gateway that connects to the XMPP server as a component, sends the
/// handshake, then reads each top-level stanza and hands iq, presence and message to handlers that
/// share that gateway's account table. The callback in Main counts completed handshakes with
/// Interlocked, and since the count only rises, the ready file is written once, when it reaches the
/// number of domains. A gateway that loses its connection logs the error, waits two seconds and
/// reconnects with its accounts intact.
/// </summary>
static class Program
{
    const string Server = "localhost";
    static readonly string[] Prefixes = { "msn", "yahoo", "gtalk", "skype", "aim", "icq", "facebook", "twitter", "vsip" };
    static readonly string[] Domains = Prefixes.Select(p => p + "." + Server).Append("vsip.presence.test").ToArray();
    static int connected;

    static void Main(string[] args)
    {
        string readyFile = args.Length > 0 ? args[0] : "/tmp/melnerix-prosody/transport.ready";
        var threads = Domains.Select(d => new Thread(() => new Gateway(d).Run(() =>
        {
            if (Interlocked.Increment(ref connected) == Domains.Length)
                File.WriteAllText(readyFile, string.Join("\n", Domains) + "\n");
        }))).ToList();
        threads.ForEach(t => t.Start());
        threads.ForEach(t => t.Join());
    }
}

class Gateway
{
    const string Host = "127.0.0.1", Secret = "transport";
    const int Port = 5347;
    static readonly XNamespace C = "jabber:component:accept", Register = "jabber:iq:register",
        Stanzas = "urn:ietf:params:xml:ns:xmpp-stanzas";

    class Account
    {
        public string Bare, User, Password, Show, Status;
        public HashSet<string> Resources = new HashSet<string>();   // full JIDs of the user that are online
    }

    readonly string domain;
    readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();   // by local bare JID
    Stream stream;

    public Gateway(string domain) { this.domain = domain; }

    /// <summary>Connects, hands shakes and serves; reconnects (keeping the registrations) when prosody goes away.</summary>
    public void Run(Action onConnected)
    {
        while (true)
        {
            try
            {
                using (var tcp = new TcpClient(Host, Port))
                {
                    stream = tcp.GetStream();
                    Write("<stream:stream xmlns='jabber:component:accept' xmlns:stream='http://etherx.jabber.org/streams' to='" + domain + "'>");
                    var reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });
                    reader.MoveToContent();
                    string id = reader.GetAttribute("id");
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(id + Secret));
                    Write("<handshake>" + Convert.ToHexString(hash).ToLowerInvariant() + "</handshake>");
                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element || reader.Depth != 1)
                            continue;
                        XElement stanza;
                        using (var sub = reader.ReadSubtree())
                            stanza = XElement.Load(sub);
                        switch (stanza.Name.LocalName)
                        {
                            case "handshake": Console.WriteLine(domain + " connected"); onConnected(); break;
                            case "iq": OnIq(stanza); break;
                            case "presence": OnPresence(stanza); break;
                            case "message": OnMessage(stanza); break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(domain + ": " + e.Message);
            }
            Thread.Sleep(2000);
        }
    }

    #region jabber:iq:register
    void OnIq(XElement iq)
    {
        string type = (string)iq.Attribute("type"), from = (string)iq.Attribute("from");
        if (type != "get" && type != "set")
            return;
        XElement query = iq.Element(Register + "query");
        if (query == null || (string)iq.Attribute("to") != domain)
        {
            Send(Error(iq, "501", "cancel", "feature-not-implemented"));
            return;
        }
        string bare = Bare(from);
        accounts.TryGetValue(bare, out Account acc);
        if (type == "get")
        {
            var answer = new XElement(Register + "query");
            if (acc != null)
                answer.Add(new XElement(Register + "registered"), new XElement(Register + "username", acc.User), new XElement(Register + "password", acc.Password));
            else
                answer.Add(new XElement(Register + "instructions", "Enter the user name and password of your " + domain + " account."),
                    new XElement(Register + "username"), new XElement(Register + "password"));
            Send(Result(iq, answer));
        }
        else if (query.Element(Register + "remove") != null)
        {
            if (acc == null)
            {
                Send(Error(iq, "407", "auth", "registration-required"));
                return;
            }
            accounts.Remove(bare);
            Send(Result(iq, null));
            // the contacts leave both rosters, then the transport itself
            foreach (Account other in accounts.Values)
            {
                foreach (string type2 in new[] { "unsubscribe", "unsubscribed", "unavailable" })
                {
                    Send(Presence(Jid(acc), other.Bare, type2));
                    Send(Presence(Jid(other), bare, type2));
                }
            }
            Send(Presence(domain, bare, "unsubscribe"));
            Send(Presence(domain, bare, "unsubscribed"));
            Send(Presence(domain, from, "unavailable"));
        }
        else
        {
            // A real transport would sign in to the foreign network with this user name and
            // password; here any non-empty pair is accepted, and only a user name already held by
            // another local bare JID is refused.
            string user = (string)query.Element(Register + "username"), password = (string)query.Element(Register + "password");
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                Send(Error(iq, "406", "modify", "not-acceptable"));
                return;
            }
            if (accounts.Values.Any(a => a.User == user && a.Bare != bare))
            {
                Send(Error(iq, "409", "cancel", "conflict"));
                return;
            }
            if (acc == null)
                accounts[bare] = acc = new Account { Bare = bare };
            acc.User = user;
            acc.Password = password;
            Send(Result(iq, null));
            // the transport and the other users registered here ask to be in the user's roster, and the user in theirs
            Send(Presence(domain, bare, "subscribe"));
            foreach (Account other in Others(acc))
            {
                Send(Presence(Jid(other), bare, "subscribe"));
                Send(Presence(Jid(acc), other.Bare, "subscribe"));
            }
            acc.Resources.Remove(from);
            Available(acc, from, null, null);
        }
    }
    #endregion

    #region Presence
    void OnPresence(XElement p)
    {
        string type = (string)p.Attribute("type"), from = (string)p.Attribute("from"), to = Bare((string)p.Attribute("to"));
        string bare = Bare(from);
        accounts.TryGetValue(bare, out Account acc);
        Account contact = to == domain ? null : accounts.Values.FirstOrDefault(a => Jid(a) == to);
        switch (type)
        {
            case null:
                if (acc != null)
                    Available(acc, from, (string)p.Element(C + "show"), (string)p.Element(C + "status"));
                break;
            case "unavailable":
                if (acc != null && acc.Resources.Remove(from))
                {
                    Send(Presence(domain, from, "unavailable"));
                    if (acc.Resources.Count == 0)
                        foreach (Account other in Others(acc))
                            Send(Presence(Jid(acc), other.Bare, "unavailable"));
                }
                break;
            case "subscribe":
                if (to == domain)
                {
                    Send(Presence(domain, bare, "subscribed"));
                    Send(Presence(domain, bare, acc != null ? null : "unavailable"));
                }
                else if (acc != null && contact != null && contact != acc)
                {
                    Send(Presence(to, bare, "subscribed"));
                    Send(PresenceOf(contact, bare));
                }
                else
                    Send(Presence(to, bare, "unsubscribed"));
                break;
            case "subscribed":
            case "probe":
                if (to == domain)
                    Send(Presence(domain, bare, acc != null ? null : "unavailable"));
                else if (contact != null)
                    Send(PresenceOf(contact, bare));
                else if (type == "probe")
                    Send(Presence(to, bare, "unavailable"));
                break;
        }
    }

    /// <summary>A resource of a registered user is online: the transport's presence and the contacts' go to it
    /// when it is new, and the user's presence goes to the other users registered here.</summary>
    void Available(Account acc, string fullJid, string show, string status)
    {
        bool isNew = acc.Resources.Add(fullJid);
        if (!isNew && acc.Show == show && acc.Status == status)
            return;
        acc.Show = show;
        acc.Status = status;
        if (isNew)
        {
            Send(Presence(domain, fullJid, null));
            foreach (Account other in Others(acc).Where(o => o.Resources.Count > 0))
                Send(PresenceOf(other, fullJid));
        }
        foreach (Account other in Others(acc))
            Send(PresenceOf(acc, other.Bare));
    }

    XElement PresenceOf(Account acc, string to)
    {
        if (acc.Resources.Count == 0)
            return Presence(Jid(acc), to, "unavailable");
        XElement p = Presence(Jid(acc), to, null);
        if (acc.Show != null) p.Add(new XElement(C + "show", acc.Show));
        if (acc.Status != null) p.Add(new XElement(C + "status", acc.Status));
        return p;
    }
    #endregion

    #region Messages
    /// <summary>A message to "name@transport" goes to the local user registered here as "name", from the sender's own name here.</summary>
    void OnMessage(XElement m)
    {
        if ((string)m.Attribute("type") == "error")
            return;
        string from = (string)m.Attribute("from"), to = Bare((string)m.Attribute("to"));
        accounts.TryGetValue(Bare(from), out Account acc);
        Account contact = accounts.Values.FirstOrDefault(a => Jid(a) == to);
        if (acc == null || contact == null || contact == acc)
        {
            var error = new XElement(C + "message", new XAttribute("type", "error"), new XAttribute("from", (string)m.Attribute("to")), new XAttribute("to", from),
                new XElement(C + "error", new XAttribute("code", "503"), new XAttribute("type", "cancel"), new XElement(Stanzas + "service-unavailable")));
            if (m.Attribute("id") != null) error.Add(new XAttribute("id", (string)m.Attribute("id")));
            Send(error);
            return;
        }
        var relay = new XElement(C + "message", new XAttribute("from", Jid(acc)), new XAttribute("to", contact.Bare), m.Elements());
        foreach (string attr in new[] { "type", "id" })
            if (m.Attribute(attr) != null) relay.Add(new XAttribute(attr, (string)m.Attribute(attr)));
        Send(relay);
    }
    #endregion

    #region Helpers
    string Jid(Account acc) { return acc.User.Replace("@", "%") + "@" + domain; }

    IEnumerable<Account> Others(Account acc) { return accounts.Values.Where(a => a != acc).ToList(); }

    static string Bare(string jid)
    {
        if (jid == null) return null;
        int slash = jid.IndexOf('/');
        return slash < 0 ? jid : jid.Substring(0, slash);
    }

    static XElement Presence(string from, string to, string type)
    {
        var p = new XElement(C + "presence", new XAttribute("from", from), new XAttribute("to", to));
        if (type != null) p.Add(new XAttribute("type", type));
        return p;
    }

    XElement Result(XElement iq, XElement query)
    {
        return new XElement(C + "iq", new XAttribute("type", "result"), new XAttribute("id", (string)iq.Attribute("id") ?? ""),
            new XAttribute("from", domain), new XAttribute("to", (string)iq.Attribute("from")), query);
    }

    /// <summary>An error reply with the legacy code the client reads (and the condition).</summary>
    XElement Error(XElement iq, string code, string type, string condition)
    {
        return new XElement(C + "iq", new XAttribute("type", "error"), new XAttribute("id", (string)iq.Attribute("id") ?? ""),
            new XAttribute("from", (string)iq.Attribute("to")), new XAttribute("to", (string)iq.Attribute("from")), iq.Elements(),
            new XElement(C + "error", new XAttribute("code", code), new XAttribute("type", type), new XElement(Stanzas + condition)));
    }

    void Send(XElement stanza) { Write(stanza.ToString(SaveOptions.DisableFormatting)); }

    void Write(string xml)
    {
        byte[] data = Encoding.UTF8.GetBytes(xml);
        stream.Write(data, 0, data.Length);
    }
    #endregion
}
