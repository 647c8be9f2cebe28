namespace DraveRo.WebDialerUtils
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Fetches the newest call records of a SIP account from the call history web service, so
    /// the dial pad can log a call with the duration the server measured. The reply is
    /// &lt;calls&gt;&lt;call number="…" time="…" duration="…"/&gt;…&lt;/calls&gt;, newest first.
    /// </summary>
    public class LastCallLog
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #region Delegates

        public delegate void LastCallLogReceived();
        public delegate void ErrorOccurred();

        #endregion

        #region Events

        /// <summary>
        /// Both are raised on a worker thread.
        /// </summary>
        public event LastCallLogReceived OnLastCallLogReceived;
        public event ErrorOccurred OnErrorOccurred;

        #endregion

        private string callHistoryURL = string.Empty;
        private string sipUser = string.Empty;
        private string sipPassword = string.Empty;
        private int count;

        public LastCallLog(string callHistoryUrl)
        {
            callHistoryURL = callHistoryUrl;
        }

        #region Properties

        /// <summary>
        /// The number the log is fetched for; set by the caller before GetLastCallLog.
        /// </summary>
        public string NumberDialed { get; set; }

        /// <summary>
        /// The records of the last reply, newest first; null before the first reply.
        /// </summary>
        public IList<HistoryContact> UserCallHistory { get; private set; }

        #endregion

        public void UpdateCredentials(string sipUser, string sipPassword, int count)
        {
            this.sipUser = sipUser;
            this.sipPassword = sipPassword;
            this.count = count;
        }

        public void GetLastCallLog()
        {
            WebDialerRequest.Get(callHistoryURL, sipUser, sipPassword, "&count=" + count, ParseResponse, OnRequestFailed);
        }

        private void ParseResponse(string result)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(result);
                List<HistoryContact> calls = new List<HistoryContact>();
                foreach (XmlElement call in xmlDoc.DocumentElement.GetElementsByTagName("call"))
                {
                    HistoryContact contact = new HistoryContact();
                    contact.Number = call.GetAttribute("number");
                    contact.CallTime = call.GetAttribute("time");
                    contact.Duration = call.GetAttribute("duration");
                    calls.Add(contact);
                }
                UserCallHistory = calls;
            }
            catch (Exception ex)
            {
                OnRequestFailed(ex);
                return;
            }

            if (OnLastCallLogReceived != null) { OnLastCallLogReceived(); }
        }

        private void OnRequestFailed(Exception ex)
        {
            logger.ErrorException("Exception occurred while fetching the last call log. " + ex.Message, ex);
            if (OnErrorOccurred != null) { OnErrorOccurred(); }
        }

        /// <summary>
        /// Forgets the credentials and the last reply, at sign-out.
        /// </summary>
        public void Reset()
        {
            sipUser = string.Empty;
            sipPassword = string.Empty;
            NumberDialed = string.Empty;
            UserCallHistory = null;
        }
    }
}
