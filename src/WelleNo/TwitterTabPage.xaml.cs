/*
 * Hosts a Twitter panel with two sub-tabs, a compose pane and a timelines pane, and drives a
 * TwitterClient through sign-in, periodic timeline refresh and posting, replying, retweeting and
 * direct messages. The shared client holds the logged-in flag and the OAuth token and secret,
 * which every outgoing action checks or reads. LogInToTwitter starts the chain: a successful token
 * response stores the tokens and fetches the first timeline. Each parsed timeline restarts a
 * one-minute timer whose tick fetches again, and the new statuses are merged into the kept
 * timeline. Error callbacks hop onto the owning pane's dispatcher before touching the UI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Windows.Threading;
using System.Windows.Input;
using IxleLio.Twitter;
using IxleLio.Configuration;
using IxleLio.Common.Services.Messenger;
using Xmpp;
using NLog;

namespace WelleNo
{
    public partial class TwitterTabPage : UserControl
    {
        /// <summary>
        /// Created in InitializeTwitterAPI, so it is null until the constructor reaches that step;
        /// it holds the login flag and the OAuth token pair that every request passes back to it.
        /// </summary>
        private TwitterClient twitterClient;
        /// <summary>
        /// Inside this class the name Action means this delegate, not System.Action, so the event
        /// below takes a single bool.
        /// </summary>
        public delegate void Action(bool validated);
        /// <summary>
        /// Raised only with true, and only after a token response whose code is 200.
        /// </summary>
        public event Action OnTwitterCredentialsValidated;
        private static Logger applicationLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Not started in the constructor; it is started only after a timeline parses, and stopped
        /// on logout, while a timeline is parsed and on a timeline error.
        /// </summary>
        DispatcherTimer refreshTimelinesTime;
        /// <summary>
        /// Statuses shown in the timelines pane, newest first; null means the next timeline
        /// received replaces the pane contents instead of being merged.
        /// </summary>
        VTTimeline timeline;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TwitterTabPage()
        {
            // Must run before the try block, because the named panes and tabs used below are
            // created here.
            InitializeComponent();
            // A failure is logged and swallowed, so the control still builds, but every step after
            // the failing one is skipped.
            try
            {
                // Initialize images
                whatInYourMind.NormalImage = IMImages.PostTweetSubTabNormal;
                whatInYourMind.SelectedImage = IMImages.PostTweetSubTabSelected;

                friendsTimelines.NormalImage = IMImages.TimelinesSubTabNormal;
                friendsTimelines.SelectedImage = IMImages.TimelinesSubTabSelected;

                // By default, timeslines will be selected.
                friendsTimelines_MouseLeftButtonDown(null, null);

                // Wire events
                whatsInYourMindPane.OnPostMessage += new WhatsInYourMindChildTabPane.Action(whatsInYourMindPane_OnPostMessage);
                // The compose pane raises these three events when the user submits; each handler
                // forwards the text to the client.
                whatsInYourMindPane.OnReplyToStatus += new WhatsInYourMindChildTabPane.ReplyToStatus(whatsInYourMindPane_OnReplyToStatus);
                whatsInYourMindPane.OnSendDirectMessage += new WhatsInYourMindChildTabPane.SendDirectMessage(whatsInYourMindPane_OnSendDirectMessage);

                // Retweet goes straight to the client, while reply and direct message only switch
                // to the compose pane so the user can write the text first.
                twitterTimelinesPane.OnRetweetStatus += new TwitterTimelinesChildTabPane.Action(twitterTimelinesPane_OnRetweetStatus);
                twitterTimelinesPane.OnReplyToStatus += new TwitterTimelinesChildTabPane.Action(twitterTimelinesPane_OnReplyToStatus);
                twitterTimelinesPane.OnSendDirectMessage += new TwitterTimelinesChildTabPane.Action(twitterTimelinesPane_OnSendDirectMessage);
                
                // For twitter client
                InitializeTwitterAPI();

                // Initialize and wire timer
                refreshTimelinesTime = new DispatcherTimer();
                // One minute; the first Start happens in twitterClient_OnTimelineReceived.
                refreshTimelinesTime.Interval = new TimeSpan(0, 1, 0); // 60000 ms or 1 min
                refreshTimelinesTime.Tick += new EventHandler(refreshTimelinesTime_Tick);
            }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while initializing TwitterTabPage. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Refetches with the stored tokens; the result arrives through
        /// twitterClient_OnTimelineReceived, which merges only the statuses not yet seen.
        /// </summary>
        void refreshTimelinesTime_Tick(object sender, EventArgs e)
        {
            try
            {
                if (twitterClient.UserLoggedInToTwitter)
                {
                    twitterClient.FetchFriendsTimelines(twitterClient.OAuthToken, twitterClient.OAuthTokenSecret);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while refreshing the user timeline. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// The timer is stopped first so no tick can fetch while the tokens are being cleared.
        /// </summary>
        public void LogoutFromTwitter()
        {
            try
            {
                refreshTimelinesTime.Stop();
                twitterClient.UserLoggedInToTwitter = false;
                twitterClient.OAuthToken = string.Empty;
                twitterClient.OAuthTokenSecret = string.Empty;
                // Leaves the timelines tab selected for the next session.
                friendsTimelines_MouseLeftButtonDown(null, null);
                whatsInYourMindPane.Reset();
                twitterTimelinesPane.Reset();
                // The emptied pane is filled whole again by the first timeline after the next sign-in.
                timeline = null;
            }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while logging out from twitter. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// When not logged in the message is dropped without feedback; otherwise the outcome comes
        /// back through twitterClient_OnStatusUpdated or twitterClient_OnStatusUpdateError.
        /// </summary>
        void whatsInYourMindPane_OnPostMessage(string messageToPost)
        {
            try
            {
                if (twitterClient.UserLoggedInToTwitter)
                {
                    twitterClient.UpdateStatus(twitterClient.OAuthToken,
                        twitterClient.OAuthTokenSecret,
                        messageToPost);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while updating the status on twitter. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Sends the reply against the status id, passed as a string; the result comes back through
        /// twitterClient_OnStatusReplied or its error handler.
        /// </summary>
        void whatsInYourMindPane_OnReplyToStatus(VTTimeline.VTStatus status, string message)
        {
            try
            {
                if (twitterClient.UserLoggedInToTwitter)
                {
                    twitterClient.ReplyToStatus(twitterClient.OAuthToken,
                        twitterClient.OAuthTokenSecret,
                        status.Id.ToString(),
                        message);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while posting reply to status on twitter. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Addresses the author of the given status by user id, not the status itself.
        /// </summary>
        void whatsInYourMindPane_OnSendDirectMessage(VTTimeline.VTStatus status, string message)
        {
            try
            {
                if (twitterClient.UserLoggedInToTwitter)
                {
                    twitterClient.SendDirectMessage(twitterClient.OAuthToken,
                        twitterClient.OAuthTokenSecret,
                        status.User.Id.ToString(),
                        message);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while sending direct message on twitter. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Retweets by status id; the outcome arrives in twitterClient_OnStatusRetweeted or
        /// twitterClient_OnStatusRetweetedError.
        /// </summary>
        void twitterTimelinesPane_OnRetweetStatus(TwitterTimelineListItem me)
        {
            try
            {
                if (twitterClient.UserLoggedInToTwitter)
                {
                    twitterClient.RetweetStatus(twitterClient.OAuthToken,
                        twitterClient.OAuthTokenSecret,
                        me.Status.Id.ToString());
                }
            }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while re-tweeting the status on twitter. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Switches to the compose tab first, which also calls its Activated, and only then hands
        /// it the status to reply to.
        /// </summary>
        void twitterTimelinesPane_OnReplyToStatus(TwitterTimelineListItem me)
        {
            whatInYourMind_MouseLeftButtonDown(null, null);
            whatsInYourMindPane.SetStatusToBeReplied(me.Status);
        }

        /// <summary>
        /// Same order as the reply handler, but the pane is primed for a direct message to the
        /// status author.
        /// </summary>
        void twitterTimelinesPane_OnSendDirectMessage(TwitterTimelineListItem me)
        {
            whatInYourMind_MouseLeftButtonDown(null, null);
            whatsInYourMindPane.SetDirectMessageToBeSent(me.Status);
        }

        /// <summary>
        /// Creates the client and routes each of its twelve success and error response events to
        /// the matching handler in this class.
        /// </summary>
        void InitializeTwitterAPI()
        {
            twitterClient = new TwitterClient();
            twitterClient.OnTokenGenerated += new TwitterClient.Response(twitterClient_OnTokenGenerated);
            twitterClient.OnTokenGenerationError += new TwitterClient.Response(twitterClient_OnTokenGenerationError);
            twitterClient.OnTimelineReceived += new TwitterClient.Response(twitterClient_OnTimelineReceived);
            twitterClient.OnTimelineReceivedError += new TwitterClient.Response(twitterClient_OnTimelineReceivedError);
            twitterClient.OnStatusUpdated += new TwitterClient.Response(twitterClient_OnStatusUpdated);
            twitterClient.OnStatusUpdateError += new TwitterClient.Response(twitterClient_OnStatusUpdateError);
            twitterClient.OnStatusRetweeted += new TwitterClient.Response(twitterClient_OnStatusRetweeted);
            twitterClient.OnStatusRetweetedError += new TwitterClient.Response(twitterClient_OnStatusRetweetedError);
            twitterClient.OnStatusReplied += new TwitterClient.Response(twitterClient_OnStatusReplied);
            twitterClient.OnStatusRepliedError += new TwitterClient.Response(twitterClient_OnStatusRepliedError);
            twitterClient.OnDirectMessageSent += new TwitterClient.Response(twitterClient_OnDirectMessageSent);
            twitterClient.OnDirectMessageSentError += new TwitterClient.Response(twitterClient_OnDirectMessageSentError);
        }

        /// <summary>
        /// Does nothing, and shows nothing, unless both the configured user id and password are
        /// non-empty; the result arrives through twitterClient_OnTokenGenerated or
        /// twitterClient_OnTokenGenerationError.
        /// </summary>
        public void LogInToTwitter()
        {
            try
            {
                if (GlobalConfiguration.GatewaySettings.Twitter.UserId.Length > 0 &&
                    GlobalConfiguration.GatewaySettings.Twitter.Password.Length > 0)
                {
                    twitterClient.GenerateTwitterAccessToken(GlobalConfiguration.GatewaySettings.Twitter.UserId, GlobalConfiguration.GatewaySettings.Twitter.Password);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while logging in to twitter. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Expects a root oauth element with code, token and tokensecret children, for example
        /// oauth code 200 with a token pair logs the user in.
        /// </summary>
        void twitterClient_OnTokenGenerated(string response)
        {
            try
            {
                Services services = Services.GetInstance();
                // The gateway is marked logged out up front and is switched to logged in only on
                // code 200, so every other path leaves it logged out.
                services.SetServiceStatus(GatewayType.Twitter, Services.ServiceStatus.Loggout);

                XDocument doc = new XDocument();
                try
                {
                    // A response that is not XML ends here with a message and no log entry.
                    doc = XDocument.Parse(response);
                }
                catch
                {
                    MessageBox.Show("Unable to validate credentials.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                    return;
                }

                XElement statusCode, token, tokenSecret;
                // At document level Elements yields only the root, so the loop sees at most one
                // element; a root not named oauth, or oauth without children, ends with no
                // message.
                foreach (XElement node in doc.Elements())
                {
                    string elementName = node.Name.ToString();
                    switch (elementName)
                    {
                        case "oauth":
                            if (node.HasElements)
                            {
                                // A missing code element makes statusCode null, and the
                                // NullReferenceException is caught by the outer handler, which
                                // logs it and shows the generic message.
                                statusCode = node.Element("code");
                                switch (statusCode.Value)
                                {
                                    case "200":
                                        token = node.Element("token");
                                        tokenSecret = node.Element("tokensecret");

                                        // The flag and tokens must be set before the fetch,
                                        // because the fetch and every later request read them back
                                        // from the client.
                                        twitterClient.UserLoggedInToTwitter = true;
                                        twitterClient.OAuthToken = token.Value;
                                        twitterClient.OAuthTokenSecret = tokenSecret.Value;

                                        // This first fetch leads to
                                        // twitterClient_OnTimelineReceived, which starts the
                                        // refresh timer.
                                        twitterClient.FetchFriendsTimelines(twitterClient.OAuthToken, twitterClient.OAuthTokenSecret);
                                        if (OnTwitterCredentialsValidated != null)
                                        {
                                            OnTwitterCredentialsValidated(true);
                                        }
                                        services.SetServiceStatus(GatewayType.Twitter, Services.ServiceStatus.LoggedIn);
                                        return;
                                    // For example a code of 401 shows the bad-credentials message,
                                    // while any other code, such as 500, falls to the generic one.
                                    case "401":
                                        MessageBox.Show("Invalid user name or password for Twitter.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                                        break;
                                    default:
                                        MessageBox.Show("Unable to validate credentials of Twitter.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                                        break;
                                }
                                return;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while parsing the token generation response. " + ex.Message + " - " + ex.StackTrace, ex);
                MessageBox.Show("Unable to validate credentials.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
        }

        void twitterClient_OnTokenGenerationError(string response)
        {
            // CheckAccess is true when already on the pane's UI thread; otherwise Invoke runs the
            // same work synchronously on that dispatcher.
            if (this.twitterTimelinesPane.Dispatcher.CheckAccess())
            {
                Services services = Services.GetInstance();
                services.SetServiceStatus(GatewayType.Twitter, Services.ServiceStatus.Loggout);
                MessageBox.Show("Unable to validate credentials.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
            else
            {
                twitterTimelinesPane.Dispatcher.Invoke(DispatcherPriority.Normal, new TwitterClient.CustomDelegate(() =>
                {
                    Services services = Services.GetInstance();
                    services.SetServiceStatus(GatewayType.Twitter, Services.ServiceStatus.Loggout);
                    MessageBox.Show("Unable to validate credentials.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);

                    return;
                }));
            }
        }

        /// <summary>
        /// The local timeline shadows the field, so this.timeline is the kept history and timeline
        /// is the fresh response.
        /// </summary>
        void twitterClient_OnTimelineReceived(string response)
        {
            try
            {
                VTTimeline timeline = null;
                try
                {
                    // The timer is held while parsing and restarted only on success, so a parse
                    // failure leaves refresh stopped until some later fetch parses.
                    refreshTimelinesTime.Stop();
                    timeline = new VTTimeline(response);
                    refreshTimelinesTime.Start();
                }
                catch (Exception ex)
                {
                    applicationLogger.ErrorException("Exception occurred while parsing the twitter timeline. " + ex.Message + " - " + ex.StackTrace, ex);
                    return;
                }

                // After start-up or logout the whole response becomes the history and fills the
                // pane.
                if (this.timeline == null)
                {
                    this.timeline = timeline;
                    twitterTimelinesPane.UpdateTimelines(timeline);
                }
                else
                {
                    // Collects only the unseen statuses so the pane receives just the additions.
                    VTTimeline vt = new VTTimeline();

                    int count = timeline.Statuses.Count;
                    // Assumes newest first: walks from the front until the first id already kept,
                    // inserting each new status at the same index. With kept 5,4,3 and received
                    // 7,6,5,4, it inserts 7 at 0 and 6 at 1, stops at 5, and passes 7,6 to the
                    // pane.
                    for (int i = 0; i < count; i++)
                    {
                        if (this.timeline.Contains(timeline.Statuses[i].Id))
                        {
                            break;
                        }
                        else
                        {
                            // Inserting at i rather than 0 keeps the new statuses in their
                            // received order ahead of the old ones.
                            this.timeline.Statuses.Insert(i, timeline.Statuses[i]);
                            vt.AddStatus(timeline.Statuses[i]);
                        }
                    }
                    // An empty response, or one whose first status is already known, leaves the
                    // pane untouched.
                    if (vt.Statuses.Count > 0)
                    {
                        twitterTimelinesPane.AddNewTweets(vt);
                    }
                }
            }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while populating twitter timeline on UI. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        void twitterClient_OnTimelineReceivedError(string response)
        {
            // A failed fetch stops periodic refresh without showing a message; it resumes only
            // when a later timeline parses.
            if (this.twitterTimelinesPane.Dispatcher.CheckAccess())
            {
                refreshTimelinesTime.Stop();
            }
            else
            {
                twitterTimelinesPane.Dispatcher.Invoke(DispatcherPriority.Normal, new TwitterClient.CustomDelegate(() =>
                {
                    refreshTimelinesTime.Stop();
                    return;
                }));
            }
        }

        /// <summary>
        /// Success is judged by the text 200 appearing anywhere in the response.
        /// </summary>
        void twitterClient_OnStatusUpdated(string response)
        {
            if (response.IndexOf("200") != -1)
            {
                // Refetches so the new post shows up, then lets the compose pane clear itself
                // through OnMessagePosted.
                twitterClient.FetchFriendsTimelines(twitterClient.OAuthToken, twitterClient.OAuthTokenSecret);
                whatsInYourMindPane.OnMessagePosted();
                MessageBox.Show("Your status has been successfully posted.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
            else
            {
                // On failure the pane's animation is stopped but its text is kept.
                whatsInYourMindPane.StopAnimation();
                MessageBox.Show("Unable to post your status.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
        }

        void twitterClient_OnStatusUpdateError(string response)
        {
            // Same dispatcher pattern as twitterClient_OnTokenGenerationError, applied to the
            // compose pane.
            if (whatsInYourMindPane.Dispatcher.CheckAccess())
            {
                whatsInYourMindPane.StopAnimation();
                MessageBox.Show("Unable to post your status.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
            else
            {
                whatsInYourMindPane.Dispatcher.Invoke(DispatcherPriority.Normal, new TwitterClient.CustomDelegate(() =>
                {
                    whatsInYourMindPane.StopAnimation();
                    MessageBox.Show("Unable to post your status.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                    return;
                }));
            }
        }

        /// <summary>
        /// Uses the same substring test as the status handler; it refetches the timeline but does
        /// not touch the compose pane.
        /// </summary>
        void twitterClient_OnStatusRetweeted(string response)
        {
            if (response.IndexOf("200") != -1)
            {
                twitterClient.FetchFriendsTimelines(twitterClient.OAuthToken, twitterClient.OAuthTokenSecret);
                MessageBox.Show("You retweeted the message!", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show("Unable to retweet the message.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
        }

        void twitterClient_OnStatusRetweetedError(string response)
        {
            // Marshals onto the timelines pane's dispatcher, since the retweet started there.
            if (twitterTimelinesPane.Dispatcher.CheckAccess())
            {
                MessageBox.Show("Unable to retweet the message.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
            else
            {
                twitterTimelinesPane.Dispatcher.Invoke(DispatcherPriority.Normal, new TwitterClient.CustomDelegate(() =>
                {
                    MessageBox.Show("Unable to retweet the message.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                    return;
                }));
            }
        }

        /// <summary>
        /// Mirrors twitterClient_OnStatusUpdated for replies: refetch and clear on success, stop
        /// the animation on failure.
        /// </summary>
        void twitterClient_OnStatusReplied(string response)
        {
            if (response.IndexOf("200") != -1)
            {
                twitterClient.FetchFriendsTimelines(twitterClient.OAuthToken, twitterClient.OAuthTokenSecret);
                whatsInYourMindPane.OnMessagePosted();
                MessageBox.Show("Your reply has been successfully posted.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
            else
            {
                whatsInYourMindPane.StopAnimation();
                MessageBox.Show("Unable to post your reply.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
        }

        void twitterClient_OnStatusRepliedError(string response)
        {
            if (whatsInYourMindPane.Dispatcher.CheckAccess())
            {
                whatsInYourMindPane.StopAnimation();
                MessageBox.Show("Unable to post your reply.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
            else
            {
                whatsInYourMindPane.Dispatcher.Invoke(DispatcherPriority.Normal, new TwitterClient.CustomDelegate(() =>
                {
                    whatsInYourMindPane.StopAnimation();
                    MessageBox.Show("Unable to post your reply.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                    return;
                }));
            }
        }

        /// <summary>
        /// Unlike the other success handlers, no timeline fetch follows a direct message.
        /// </summary>
        void twitterClient_OnDirectMessageSent(string response)
        {
            if (response.IndexOf("200") != -1)
            {
                whatsInYourMindPane.OnMessagePosted();
                MessageBox.Show("Your message has been successfully sent.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
            else
            {
                whatsInYourMindPane.StopAnimation();
                MessageBox.Show("Unable to send your message.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
        }

        void twitterClient_OnDirectMessageSentError(string response)
        {
            if (whatsInYourMindPane.Dispatcher.CheckAccess())
            {
                whatsInYourMindPane.StopAnimation();
                MessageBox.Show("Unable to send your message.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
            else
            {
                whatsInYourMindPane.Dispatcher.Invoke(DispatcherPriority.Normal, new TwitterClient.CustomDelegate(() =>
                {
                    whatsInYourMindPane.StopAnimation();
                    MessageBox.Show("Unable to send your message.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                    return;
                }));
            }
        }

        /// <summary>
        /// Clears both tabs and collapses both panes; each caller then selects one, so exactly one
        /// pane ends up visible.
        /// </summary>
        private void Reset()
        {
            whatInYourMind.IsSelected = false;
            friendsTimelines.IsSelected = false;
            twitterTimelinesPane.Visibility = System.Windows.Visibility.Collapsed;
            whatsInYourMindPane.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Also called directly with null arguments from the constructor, logout, ShowTimelinesPane
        /// and others to force this tab.
        /// </summary>
        private void friendsTimelines_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
            friendsTimelines.IsSelected = true;
            twitterTimelinesPane.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Calls Activated on the pane after making it visible, and the reply and message handlers
        /// rely on this before priming it.
        /// </summary>
        private void whatInYourMind_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
            whatInYourMind.IsSelected = true;
            whatsInYourMindPane.Visibility = System.Windows.Visibility.Visible;
            whatsInYourMindPane.Activated();
        }

        /// <summary>
        /// Switches to the timelines tab and shows the pane's progress indicator, to be replaced
        /// when a timeline arrives.
        /// </summary>
        public void ShowTimelinesPane()
        {
            friendsTimelines_MouseLeftButtonDown(null, null);
            twitterTimelinesPane.ShowProgress();
        }

        /// <summary>
        /// Passes activation on to the compose pane only when its tab is the selected one.
        /// </summary>
        internal void Activated()
        {
            if (whatInYourMind.IsSelected)
                whatsInYourMindPane.Activated();
        }
    }
}
