// Stand-in for the vendor's Twitter web service (token generator, friends' timeline, status update,
// reply, retweet, direct message; registry values OAuthGeneratorURL, FriendsTimelineURL,
// UpdateStatusURL, StatusReplyURL, StatusRetweetURL, DirectMessageURL). Users, passwords, who follows
// whom and the first statuses come from twitter.json; tokens and new statuses are kept in memory.
// Requests are form posts (token/tokensecret identify the user); the token answer is the
// <oauth><code>…</code>…</oauth> the client parses, a timeline is <statuses><status>…</status></statuses>
// newest first, everything else answers <response><code>200</code><id>…</id></response> or an error
// code (never containing 200).
using System.Xml.Linq;

namespace WebServices
{
    public class TwitterUser
    {
        public long Id { get; set; }
        public string ScreenName { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public List<string> Follows { get; set; } = new List<string>();
    }

    public class TwitterStatus
    {
        public long Id { get; set; }
        public string User { get; set; }
        public string Text { get; set; }
        public DateTime CreatedAt { get; set; }
        public long? InReplyTo { get; set; }
        /// <summary>Recipient of a direct message; null for a public status.</summary>
        public string To { get; set; }
    }

    public class TwitterData
    {
        public List<TwitterUser> Users { get; set; }
        public List<TwitterStatus> Statuses { get; set; }
    }

    public partial class Service
    {
        public readonly TwitterData Twitter = Load<TwitterData>("twitter.json");
        /// <summary>Issued tokens: token -> (secret, screen name).</summary>
        private readonly Dictionary<string, (string Secret, string User)> twitterTokens = new Dictionary<string, (string, string)>();

        private TwitterUser TwitterUser(string screenName) =>
            Twitter.Users.FirstOrDefault(u => string.Equals(u.ScreenName, screenName, StringComparison.OrdinalIgnoreCase));

        /// <summary>The user a token and its secret were issued to, or null.</summary>
        private TwitterUser TwitterCaller(Request request) =>
            request["token"] != null && twitterTokens.TryGetValue(request["token"], out var issued) && issued.Secret == request["tokensecret"]
                ? TwitterUser(issued.User) : null;

        private static Reply TwitterError(int code) => new Reply(code, $"<response><code>{code}</code></response>");

        private string TwitterPost(TwitterUser author, string text, long? inReplyTo, string to)
        {
            var status = new TwitterStatus
            {
                Id = Twitter.Statuses.Count == 0 ? 1 : Twitter.Statuses.Max(s => s.Id) + 1,
                User = author.ScreenName, Text = text, CreatedAt = DateTime.UtcNow, InReplyTo = inReplyTo, To = to
            };
            Twitter.Statuses.Add(status);
            return new XElement("response", new XElement("code", 200), new XElement("id", status.Id)).ToString(SaveOptions.DisableFormatting);
        }

        [Route("/twitter/oauth")]
        public string TwitterToken(Request request)
        {
            lock (Sync)
            {
                var user = TwitterUser(request["username"]);
                if (user == null || user.Password != request["password"])
                    return "<oauth><code>401</code></oauth>";
                string token = Guid.NewGuid().ToString("N"), secret = Guid.NewGuid().ToString("N");
                twitterTokens[token] = (secret, user.ScreenName);
                return new XElement("oauth", new XElement("code", 200), new XElement("token", token), new XElement("tokensecret", secret)).ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <summary>The caller's own statuses, those of the people the caller follows, and direct messages to the caller.</summary>
        [Route("/twitter/friendstimeline")]
        public object TwitterTimeline(Request request)
        {
            lock (Sync)
            {
                var user = TwitterCaller(request);
                if (user == null) return TwitterError(401);
                var statuses = Twitter.Statuses
                    .Where(s => s.To == null
                        ? string.Equals(s.User, user.ScreenName, StringComparison.OrdinalIgnoreCase) || user.Follows.Contains(s.User, StringComparer.OrdinalIgnoreCase)
                        : string.Equals(s.To, user.ScreenName, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(s => s.Id)
                    .Select(s =>
                    {
                        var author = TwitterUser(s.User);
                        return new XElement("status",
                            new XElement("id", s.Id),
                            new XElement("created_at", s.CreatedAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")),
                            new XElement("text", s.Text),
                            new XElement("in_reply_to_status_id", s.InReplyTo?.ToString() ?? ""),
                            new XElement("user",
                                new XElement("id", author.Id),
                                new XElement("name", author.Name),
                                new XElement("screen_name", author.ScreenName),
                                new XElement("profile_image_url", "")));
                    });
                return new XElement("statuses", statuses).ToString(SaveOptions.DisableFormatting);
            }
        }

        [Route("/twitter/updatestatus")]
        public object TwitterUpdateStatus(Request request)
        {
            lock (Sync)
            {
                var user = TwitterCaller(request);
                if (user == null) return TwitterError(401);
                if (string.IsNullOrEmpty(request["status"])) return TwitterError(400);
                return TwitterPost(user, request["status"], null, null);
            }
        }

        /// <summary>A reply to a public status; the reply is a status of its own.</summary>
        [Route("/twitter/reply")]
        public object TwitterReply(Request request)
        {
            lock (Sync)
            {
                var user = TwitterCaller(request);
                if (user == null) return TwitterError(401);
                if (string.IsNullOrEmpty(request["status"])) return TwitterError(400);
                var original = Twitter.Statuses.FirstOrDefault(s => s.To == null && s.Id.ToString() == request["statusid"]);
                if (original == null) return TwitterError(404);
                return TwitterPost(user, request["status"], original.Id, null);
            }
        }

        /// <summary>A retweet is a new status of the caller quoting the public status: "RT @author: text".</summary>
        [Route("/twitter/retweet")]
        public object TwitterRetweet(Request request)
        {
            lock (Sync)
            {
                var user = TwitterCaller(request);
                if (user == null) return TwitterError(401);
                var original = Twitter.Statuses.FirstOrDefault(s => s.To == null && s.Id.ToString() == request["statusid"]);
                if (original == null) return TwitterError(404);
                return TwitterPost(user, "RT @" + original.User + ": " + original.Text, null, null);
            }
        }

        /// <summary>A direct message to the user with the given numeric id; only that user's timeline shows it.</summary>
        [Route("/twitter/directmessage")]
        public object TwitterDirectMessage(Request request)
        {
            lock (Sync)
            {
                var user = TwitterCaller(request);
                if (user == null) return TwitterError(401);
                if (string.IsNullOrEmpty(request["text"])) return TwitterError(400);
                var recipient = Twitter.Users.FirstOrDefault(u => u.Id.ToString() == request["userid"]);
                if (recipient == null) return TwitterError(404);
                return TwitterPost(user, request["text"], null, recipient.ScreenName);
            }
        }
    }
}
