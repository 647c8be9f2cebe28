/*
 * Tests TwitterClient's token, timeline, status update, reply, retweet and direct-message calls
 * against a local server, and VTTimeline's parsing of the XML that comes back.
 * TwitterTestSettings.Call is the single path for every request: it subscribes a success handler
 * and an error handler, installs a RecordingContext as the current synchronization context, starts
 * the call, waits up to 15 seconds, and restores the previous context. SignedIn gets a token and
 * copies the token and secret onto a new client, and Timeline reads the friends timeline through
 * that client. Each write is checked by reading other accounts' timelines afterwards.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using IxleLio.Twitter;
using WelleNo;
using Xunit;

namespace MelneRix.Tests
{
    /// <summary>
    /// Registry values the Twitter tests need (set before the first CommandLine.GetInstance()), and
    /// one TwitterClient call carried out the way TwitterTabPage makes it: from a thread with a
    /// synchronization context, waiting for the success or the error event.
    /// </summary>
    public static class TwitterTestSettings
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        static TwitterTestSettings()
        {
            // CommandLine reads the registry once per process: src/MelneRix.reg is imported first.
            ShellRegistry.CommandLine.ToString();
        }

        /// <summary>The context the replies were posted to (as the UI thread's would be).</summary>
        public class RecordingContext : SynchronizationContext
        {
            /// <summary>
            /// Set by any Post, so a test can see whether events were delivered through the
            /// caller's context.
            /// </summary>
            public bool Posted;
            public override void Post(SendOrPostCallback d, object state)
            {
                Posted = true;
                // The base Post queues the callback on the thread pool, so the handler still runs
                // after being recorded.
                base.Post(d, state);
            }
        }

        /// <summary>
        /// Makes one call; returns the text of the success event, or throws with the text of the
        /// error event.
        /// </summary>
        public static string Call(TwitterClient client, Action<TwitterClient.Response, TwitterClient.Response> subscribe, Action<TwitterClient> call, RecordingContext context = null)
        {
            string answer = null, error = null;
            var done = new ManualResetEventSlim();
            // A null error text is stored as "", so that error != null still marks a failure.
            subscribe(response => { answer = response; done.Set(); }, response => { error = response ?? ""; done.Set(); });
            SynchronizationContext previous = SynchronizationContext.Current;
            // A fresh RecordingContext is used when none is passed, so every call has a context to
            // post to.
            SynchronizationContext.SetSynchronizationContext(context ?? new RecordingContext());
            try
            {
                call(client);
                // A timed-out wait fails here before the error is looked at, so a missing answer
                // is reported as a timeout.
                Assert.True(done.Wait(Wait), "no answer from the Twitter stand-in");
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            // An error event takes precedence over any answer, and its text goes into the
            // exception message, where tests match it.
            if (error != null)
                throw new InvalidOperationException("error event: " + error);
            return answer;
        }

        public static string Token(TwitterClient client, string userName, string password, RecordingContext context = null)
        {
            // Subscribes to the token events and then requests a token; the success text is XML.
            return Call(client, (ok, fail) => { client.OnTokenGenerated += ok; client.OnTokenGenerationError += fail; },
                c => c.GenerateTwitterAccessToken(userName, password), context);
        }

        /// <summary>Signs in as TwitterTabPage does on a "200" token answer.</summary>
        public static TwitterClient SignedIn(string userName)
        {
            var client = new TwitterClient();
            // Every account signs in with the same password, "tweet".
            XElement oauth = XDocument.Parse(Token(client, userName, "tweet")).Root;
            Assert.Equal("200", oauth.Element("code").Value);
            // The login flag, token and secret are set from the answer's code, token and
            // tokensecret elements; later calls pass OAuthToken and OAuthTokenSecret back
            // explicitly.
            client.UserLoggedInToTwitter = true;
            client.OAuthToken = oauth.Element("token").Value;
            client.OAuthTokenSecret = oauth.Element("tokensecret").Value;
            return client;
        }

        public static VTTimeline Timeline(TwitterClient client)
        {
            // An error event throws from Call before VTTimeline ever sees the text.
            return new VTTimeline(Call(client, (ok, fail) => { client.OnTimelineReceived += ok; client.OnTimelineReceivedError += fail; },
                c => c.FetchFriendsTimelines(c.OAuthToken, c.OAuthTokenSecret)));
        }
    }

    public class TwitterTests
    {
        [Fact]
        public void Token_ForKnownUserAndPassword_GivesTokenAndSecret_OnTheCallersContext()
        {
            var context = new TwitterTestSettings.RecordingContext();
            XElement oauth = XDocument.Parse(TwitterTestSettings.Token(new TwitterClient(), "alice", "tweet", context)).Root;

            Assert.Equal("oauth", oauth.Name.ToString());
            Assert.Equal("200", oauth.Element("code").Value);
            Assert.NotEmpty(oauth.Element("token").Value);
            Assert.NotEmpty(oauth.Element("tokensecret").Value);
            // Posted shows that the token event reached the context that was current when the call
            // started.
            Assert.True(context.Posted);
        }

        [Fact]
        public void Timeline_IsParsed_WithTheStatusesOfThePeopleFollowed_NewestFirst()
        {
            VTTimeline timeline = TwitterTestSettings.Timeline(TwitterTestSettings.SignedIn("alice"));

            // Single also fails if the status with id 1 is missing or appears twice.
            VTTimeline.VTStatus bobs = timeline.Statuses.Single(s => s.Id == 1);
            Assert.Equal("Hello from Bob.", bobs.Text);
            Assert.Equal(2, bobs.User.Id);
            Assert.Equal("Bob Example", bobs.User.Name);
            Assert.Equal("bob", bobs.User.ScreenName);
            // Compared in UTC, so the check does not depend on the machine's time zone.
            Assert.Equal(new DateTime(2024, 5, 1, 9, 0, 0, DateTimeKind.Utc), bobs.CreatedAt.ToUniversalTime());
            Assert.True(timeline.Contains(2));
            Assert.False(timeline.Contains(4)); // dave's, whom alice doesn't follow
            // The parsed ids must already be in descending order, which means newest first.
            Assert.Equal(timeline.Statuses.Select(s => s.Id).OrderByDescending(id => id), timeline.Statuses.Select(s => s.Id));
        }

        [Fact]
        public void Timeline_ThatIsNotATimeline_Throws()
        {
            // Both an XML document of another shape and text that is not XML must make the
            // constructor throw; any exception type passes.
            Assert.ThrowsAny<Exception>(() => new VTTimeline("<response><code>401</code></response>"));
            Assert.ThrowsAny<Exception>(() => new VTTimeline("Service unavailable"));
        }

        [Fact]
        public void UpdateStatus_AppearsAtTheTopOfAFollowersTimeline_OnlyThere()
        {
            TwitterClient alice = TwitterTestSettings.SignedIn("alice");
            // A GUID makes the text unique, so it cannot match a status posted by an earlier call.
            string text = "Status " + Guid.NewGuid();

            string answer = TwitterTestSettings.Call(alice, (ok, fail) => { alice.OnStatusUpdated += ok; alice.OnStatusUpdateError += fail; },
                c => c.UpdateStatus(c.OAuthToken, c.OAuthTokenSecret, text));

            // Only checks that "200" appears somewhere in the answer text.
            Assert.NotEqual(-1, answer.IndexOf("200"));
            // Statuses[0] is the newest entry, so the new update must head a follower's timeline.
            VTTimeline.VTStatus top = TwitterTestSettings.Timeline(TwitterTestSettings.SignedIn("bob")).Statuses[0];
            Assert.Equal(text, top.Text);
            Assert.Equal("alice", top.User.ScreenName);
            // A third account's timeline must not contain the update.
            Assert.DoesNotContain(TwitterTestSettings.Timeline(TwitterTestSettings.SignedIn("dave")).Statuses, s => s.Text == text);
        }

        [Fact]
        public void UpdateStatus_WithAWrongTokenSecret_RaisesTheErrorEvent()
        {
            TwitterClient alice = TwitterTestSettings.SignedIn("alice");

            // Call turns the error event into InvalidOperationException, whose message carries the
            // error text.
            var error = Assert.Throws<InvalidOperationException>(() => TwitterTestSettings.Call(alice,
                (ok, fail) => { alice.OnStatusUpdated += ok; alice.OnStatusUpdateError += fail; },
                c => c.UpdateStatus(c.OAuthToken, "not-the-secret", "Status " + Guid.NewGuid())));

            // The error text must contain the 401 status.
            Assert.Contains("401", error.Message);
        }

        [Fact]
        public void ReplyToStatus_AppearsInTheRepliersFollowersTimeline()
        {
            TwitterClient bob = TwitterTestSettings.SignedIn("bob");
            // First takes any status by the account being replied to from the replier's timeline.
            VTTimeline.VTStatus alices = TwitterTestSettings.Timeline(bob).Statuses.First(s => s.User.ScreenName == "alice");
            string text = "@" + alices.User.ScreenName + " reply " + Guid.NewGuid();

            // The status id is passed as a string.
            string answer = TwitterTestSettings.Call(bob, (ok, fail) => { bob.OnStatusReplied += ok; bob.OnStatusRepliedError += fail; },
                c => c.ReplyToStatus(c.OAuthToken, c.OAuthTokenSecret, alices.Id.ToString(), text));

            Assert.NotEqual(-1, answer.IndexOf("200"));
            VTTimeline.VTStatus top = TwitterTestSettings.Timeline(TwitterTestSettings.SignedIn("alice")).Statuses[0];
            Assert.Equal(text, top.Text);
            Assert.Equal("bob", top.User.ScreenName);
        }

        [Fact]
        public void RetweetStatus_AppearsAsTheRetweetersStatusInAFollowersTimeline()
        {
            TwitterClient carol = TwitterTestSettings.SignedIn("carol");
            // The retweet of status 1 is given a new id, which is read from the answer.
            VTTimeline.VTStatus bobs = TwitterTestSettings.Timeline(carol).Statuses.Single(s => s.Id == 1);

            string answer = TwitterTestSettings.Call(carol, (ok, fail) => { carol.OnStatusRetweeted += ok; carol.OnStatusRetweetedError += fail; },
                c => c.RetweetStatus(c.OAuthToken, c.OAuthTokenSecret, bobs.Id.ToString()));

            Assert.NotEqual(-1, answer.IndexOf("200"));
            // The explicit long cast parses the root's id element and throws if that element is
            // missing.
            long id = (long)XDocument.Parse(answer).Root.Element("id");
            VTTimeline.VTStatus retweet = TwitterTestSettings.Timeline(TwitterTestSettings.SignedIn("alice")).Statuses.Single(s => s.Id == id);
            // The retweet's text is built as "RT @" plus the author's screen name, a colon and a
            // space, then the original text, and its author is the retweeter.
            Assert.Equal("RT @bob: Hello from Bob.", retweet.Text);
            Assert.Equal("carol", retweet.User.ScreenName);
        }

        [Fact]
        public void SendDirectMessage_ReachesTheAuthorOfTheStatus_AndNoOneElse()
        {
            TwitterClient alice = TwitterTestSettings.SignedIn("alice");
            VTTimeline.VTStatus bobs = TwitterTestSettings.Timeline(alice).Statuses.Single(s => s.Id == 1);
            string text = "Direct " + Guid.NewGuid();

            // The recipient is identified by the status author's user id.
            string answer = TwitterTestSettings.Call(alice, (ok, fail) => { alice.OnDirectMessageSent += ok; alice.OnDirectMessageSentError += fail; },
                c => c.SendDirectMessage(c.OAuthToken, c.OAuthTokenSecret, bobs.User.Id.ToString(), text));

            Assert.NotEqual(-1, answer.IndexOf("200"));
            // The direct message must show up as the newest entry of the recipient's timeline, and
            // a third account must not see it.
            VTTimeline.VTStatus top = TwitterTestSettings.Timeline(TwitterTestSettings.SignedIn("bob")).Statuses[0];
            Assert.Equal(text, top.Text);
            Assert.Equal("alice", top.User.ScreenName);
            Assert.DoesNotContain(TwitterTestSettings.Timeline(TwitterTestSettings.SignedIn("carol")).Statuses, s => s.Text == text);
        }
    }
}
