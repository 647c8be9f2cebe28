namespace IxleLio.Twitter
{
    using System;
    using System.Threading;
    using DraveRo.WebDialerUtils;
    using NLog;
    using WelleNo;

    /// <summary>
    /// Client of the vendor's Twitter web service. Every call is an asynchronous form POST to the
    /// address read from CommandLine; the reply text is handed to the matching event, which is
    /// posted back to the thread that made the call (the UI thread), while the error events are
    /// raised on the worker thread.
    /// </summary>
    public class TwitterClient
    {
        #region Delegates

        public delegate void Response(string response);
        public delegate void CustomDelegate();

        #endregion

        #region Events

        public event Response OnTokenGenerated;
        public event Response OnTokenGenerationError;
        public event Response OnTimelineReceived;
        public event Response OnTimelineReceivedError;
        public event Response OnStatusUpdated;
        public event Response OnStatusUpdateError;
        public event Response OnStatusRetweeted;
        public event Response OnStatusRetweetedError;
        public event Response OnStatusReplied;
        public event Response OnStatusRepliedError;
        public event Response OnDirectMessageSent;
        public event Response OnDirectMessageSentError;

        #endregion

        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region Properties

        public bool UserLoggedInToTwitter { get; set; }

        public string OAuthToken { get; set; }

        public string OAuthTokenSecret { get; set; }

        #endregion

        #region Requests

        /// <summary>
        /// Asks the token generator for an access token of a Twitter user name and password.
        /// </summary>
        public void GenerateTwitterAccessToken(string userName, string password)
        {
            PostRequest(CommandLine.GetInstance().OAuthGeneratorURL,
                "username=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(password),
                delegate(string response) { if (OnTokenGenerated != null) OnTokenGenerated(response); },
                delegate(string response) { if (OnTokenGenerationError != null) OnTokenGenerationError(response); });
        }

        /// <summary>
        /// Fetches the statuses of the people the user follows, newest first.
        /// </summary>
        public void FetchFriendsTimelines(string token, string tokenSecret)
        {
            PostRequest(CommandLine.GetInstance().FriendsTimelineURL,
                Credentials(token, tokenSecret),
                delegate(string response) { if (OnTimelineReceived != null) OnTimelineReceived(response); },
                delegate(string response) { if (OnTimelineReceivedError != null) OnTimelineReceivedError(response); });
        }

        public void UpdateStatus(string token, string tokenSecret, string message)
        {
            PostRequest(CommandLine.GetInstance().UpdateStatusURL,
                Credentials(token, tokenSecret) + "&status=" + Uri.EscapeDataString(message),
                delegate(string response) { if (OnStatusUpdated != null) OnStatusUpdated(response); },
                delegate(string response) { if (OnStatusUpdateError != null) OnStatusUpdateError(response); });
        }

        public void ReplyToStatus(string token, string tokenSecret, string statusId, string message)
        {
            PostRequest(CommandLine.GetInstance().StatusReplyURL,
                Credentials(token, tokenSecret) + "&statusid=" + Uri.EscapeDataString(statusId) + "&status=" + Uri.EscapeDataString(message),
                delegate(string response) { if (OnStatusReplied != null) OnStatusReplied(response); },
                delegate(string response) { if (OnStatusRepliedError != null) OnStatusRepliedError(response); });
        }

        public void SendDirectMessage(string token, string tokenSecret, string userId, string message)
        {
            PostRequest(CommandLine.GetInstance().DirectMessageURL,
                Credentials(token, tokenSecret) + "&userid=" + Uri.EscapeDataString(userId) + "&text=" + Uri.EscapeDataString(message),
                delegate(string response) { if (OnDirectMessageSent != null) OnDirectMessageSent(response); },
                delegate(string response) { if (OnDirectMessageSentError != null) OnDirectMessageSentError(response); });
        }

        public void RetweetStatus(string token, string tokenSecret, string statusId)
        {
            PostRequest(CommandLine.GetInstance().StatusRetweetURL,
                Credentials(token, tokenSecret) + "&statusid=" + Uri.EscapeDataString(statusId),
                delegate(string response) { if (OnStatusRetweeted != null) OnStatusRetweeted(response); },
                delegate(string response) { if (OnStatusRetweetedError != null) OnStatusRetweetedError(response); });
        }

        #endregion

        #region HTTP

        private static string Credentials(string token, string tokenSecret)
        {
            return "token=" + Uri.EscapeDataString(token) + "&tokensecret=" + Uri.EscapeDataString(tokenSecret);
        }

        /// <summary>
        /// Posts the form data through WebDialerRequest; the context of the calling thread is
        /// captured so that the reply is handed to onResponse on that thread.
        /// </summary>
        private void PostRequest(string url, string dataToPost, Response onResponse, Response onError)
        {
            SynchronizationContext syncContext = SynchronizationContext.Current;
            WebDialerRequest.Post(url, dataToPost, reply => syncContext.Post(state => onResponse((string)state), reply), ex =>
            {
                logger.ErrorException("Exception occurred while sending the twitter request or receiving its response. " + ex.Message + " - " + ex.StackTrace, ex);
                onError(ex.Message);
            });
        }

        #endregion
    }
}
