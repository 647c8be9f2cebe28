// Stand-in for the vendor's SMS web service (CommandLine.SendSMSURL and SMSHistoryURL): sending an SMS
// from an account, charged to the account's balance, and the account's history of sent messages.
// Messages are kept in memory for as long as the server runs.
namespace WebServices
{
    /// <summary>One SMS as the gateway took it: sender, recipients, text and when.</summary>
    public class SmsMessage
    {
        public string Login;
        public List<string> Recipients;
        public string Text;
        public DateTime SentAt;
    }

    /// <summary>SMS sending and SMS history.</summary>
    public partial class Service
    {
        /// <summary>Price of one SMS part (up to 160 characters) to one recipient.</summary>
        public const decimal SmsPartPrice = 0.05m;
        public const int SmsPartLength = 160;

        public readonly List<SmsMessage> SmsMessages = new List<SmsMessage>();

        /// <summary>
        /// The form SendSMSChildTabPane posts: language, username, password, tophone (numbers
        /// separated by ','), CCode, message. Answers the text the user is shown.
        /// </summary>
        [Route("/sendsms")]
        public string SendSms(Request request)
        {
            var account = Authenticate(request["username"], request["password"]);
            if (account == null)
                return "Invalid user name or password.";

            var recipients = (request["tophone"] ?? "")
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            if (recipients.Count == 0)
                return "No recipient given.";
            var invalid = recipients.Where(n => !IsSmsNumber(n)).ToList();
            if (invalid.Count > 0)
                return "Invalid recipient number: " + string.Join(", ", invalid) + ".";

            string text = request["message"] ?? "";
            if (text.Length == 0)
                return "The message is empty.";

            int parts = (text.Length + SmsPartLength - 1) / SmsPartLength;
            decimal cost = SmsPartPrice * parts * recipients.Count;
            lock (Sync)
            {
                if (account.Balance < cost)
                    return $"Insufficient balance: the message costs {cost:0.00}, your balance is {account.Balance:0.00}.";
                account.Balance -= cost;
                SmsMessages.Add(new SmsMessage { Login = account.Login, Recipients = recipients, Text = text, SentAt = DateTime.Now });
                return $"Message sent to {string.Join(", ", recipients)}. Cost {cost:0.00}, remaining balance {account.Balance:0.00}.";
            }
        }

        /// <summary>
        /// The account's sent messages, one line per recipient, newest first:
        /// "number;yyyy-MM-dd HH:mm:ss" (the form DraveRo.WebDialerUtils.SMSHistory parses).
        /// </summary>
        [Route("/smshistory")]
        public object SmsHistory(Request request)
        {
            var account = Authenticate(request["username"], request["password"]);
            if (account == null)
                return new Reply(401, "Invalid user name or password.");
            lock (Sync)
            {
                var lines = SmsMessages.Where(m => m.Login == account.Login)
                    .Reverse()
                    .SelectMany(m => m.Recipients.Select(n => n + ";" + m.SentAt.ToString("yyyy-MM-dd HH:mm:ss")));
                return string.Concat(lines.Select(l => l + "\r\n"));
            }
        }

        /// <summary>A number the gateway can deliver to: digits, optionally after one leading '+'.</summary>
        private static bool IsSmsNumber(string number)
        {
            string digits = number.StartsWith("+") ? number.Substring(1) : number;
            return digits.Length > 0 && digits.All(char.IsDigit);
        }
    }
}
