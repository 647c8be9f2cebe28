// Stand-in for the vendor's web dialer services (balance, call history and last call, country
// code, dialer contact list, contacts sync), part of the web-services stand-in. State is kept per
// account in memory, loaded from dialer.json; balances are the accounts' own (accounts.json).
// Every request names the SIP account with `username` (its login or number) and `password`.
//   /checkbalance  -> "10.00 USD"
//   /callhistory   -> <calls><call number=".." time="yyyy-MM-dd HH:mm:ss" duration="HH:MM:SS"/>..</calls>,
//                     newest first; `count` keeps only the newest n
//   /callrecord    -> the SIP server's call log (the real one is written by the vendor's SIP server):
//                     POST number, duration [, time] adds a call and charges the balance
//   /countrycode   -> country calling code of the account owning `number`, e.g. "01"
//   /contactlist   -> <contacts><contact name=".." number=".."/>..</contacts>
//   /contactssync  -> POST contacts (that XML); keeps them as the account's synced contacts,
//                     answers "200 <n> contacts synced"
// A wrong login or password answers 401.
using System.Globalization;
using System.Xml.Linq;

namespace WebServices
{
    public class DialerCall
    {
        public string Number { get; set; }
        public string Time { get; set; }
        public string Duration { get; set; }
    }

    public class DialerContact
    {
        public string Name { get; set; }
        public string Number { get; set; }
    }

    public class DialerAccount
    {
        public List<DialerCall> Calls { get; set; } = new List<DialerCall>();
        public List<DialerContact> Contacts { get; set; } = new List<DialerContact>();
        public List<DialerContact> SyncedContacts { get; set; } = new List<DialerContact>();
    }

    public class DialerData
    {
        public string Currency { get; set; }
        public decimal RatePerMinute { get; set; }
        public Dictionary<string, DialerAccount> Accounts { get; set; } = new Dictionary<string, DialerAccount>();
    }

    /// <summary>Balance, call history, country code, dialer contacts and contacts sync.</summary>
    public partial class Service
    {
        public readonly DialerData Dialer = Load<DialerData>("dialer.json");

        private static readonly Reply DialerUnauthorized = new Reply(401, "401 Invalid username or password");

        /// <summary>The dialer state of a signed-in account (made empty on first use), or null.</summary>
        private DialerAccount DialerAccountOf(Request request, out Account account)
        {
            account = Authenticate(request["username"], request["password"]);
            if (account == null) return null;
            if (!Dialer.Accounts.TryGetValue(account.Login, out var state))
                Dialer.Accounts[account.Login] = state = new DialerAccount();
            return state;
        }

        [Route("/checkbalance")]
        public object DialerBalance(Request request)
        {
            lock (Sync)
            {
                if (DialerAccountOf(request, out var account) == null) return DialerUnauthorized;
                return account.Balance.ToString("0.00", CultureInfo.InvariantCulture) + " " + Dialer.Currency;
            }
        }

        [Route("/callhistory")]
        public object DialerCallHistory(Request request)
        {
            lock (Sync)
            {
                var state = DialerAccountOf(request, out _);
                if (state == null) return DialerUnauthorized;
                IEnumerable<DialerCall> calls = state.Calls;
                if (int.TryParse(request["count"], out int count)) calls = calls.Take(count);
                return new XElement("calls", calls.Select(c => new XElement("call",
                    new XAttribute("number", c.Number), new XAttribute("time", c.Time),
                    new XAttribute("duration", c.Duration)))).ToString(SaveOptions.DisableFormatting);
            }
        }

        [Route("/callrecord")]
        public object DialerCallRecord(Request request)
        {
            lock (Sync)
            {
                var state = DialerAccountOf(request, out var account);
                if (state == null) return DialerUnauthorized;
                if (string.IsNullOrEmpty(request["number"]) || !TimeSpan.TryParse(request["duration"], CultureInfo.InvariantCulture, out var duration))
                    return new Reply(400, "400 number and duration (HH:MM:SS) needed");
                state.Calls.Insert(0, new DialerCall
                {
                    Number = request["number"],
                    Time = request["time"] ?? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    Duration = duration.ToString(@"hh\:mm\:ss")
                });
                // Started minutes are charged.
                account.Balance -= (decimal)Math.Ceiling(duration.TotalMinutes) * Dialer.RatePerMinute;
                return "200 call recorded";
            }
        }

        [Route("/countrycode")]
        public object DialerCountryCode(Request request)
        {
            lock (Sync)
            {
                if (DialerAccountOf(request, out _) == null) return DialerUnauthorized;
                var owner = FindAccount(request["number"]);
                if (owner == null) return new Reply(404, "404 Unknown number");
                return owner.CountryCode;
            }
        }

        [Route("/contactlist")]
        public object DialerContacts(Request request)
        {
            lock (Sync)
            {
                var state = DialerAccountOf(request, out _);
                if (state == null) return DialerUnauthorized;
                return new XElement("contacts", state.Contacts.Select(c => new XElement("contact",
                    new XAttribute("name", c.Name), new XAttribute("number", c.Number)))).ToString(SaveOptions.DisableFormatting);
            }
        }

        [Route("/contactssync")]
        public object DialerContactSync(Request request)
        {
            lock (Sync)
            {
                var state = DialerAccountOf(request, out _);
                if (state == null) return DialerUnauthorized;
                XElement contacts;
                try { contacts = XElement.Parse(request["contacts"] ?? ""); }
                catch (System.Xml.XmlException) { return new Reply(400, "400 contacts must be <contacts><contact name='' number=''/></contacts>"); }
                state.SyncedContacts = contacts.Elements("contact")
                    .Select(c => new DialerContact { Name = (string)c.Attribute("name"), Number = (string)c.Attribute("number") })
                    .ToList();
                return "200 " + state.SyncedContacts.Count + " contacts synced";
            }
        }
    }
}
