namespace DraveRo.WebDialerUtils
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Xml;

    /// <summary>
    /// The call history of the signed-in SIP account for the call history tab. The list keeps one
    /// collection instance, which the tab binds to; parsing, filtering, adding and resetting
    /// change it in place. The reply of the call history web service is
    /// &lt;calls&gt;&lt;call number="…" time="…" duration="…"/&gt;…&lt;/calls&gt;, newest first.
    /// </summary>
    public class CallHistoryBindable
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private static CallHistoryBindable singletonInstance = null;

        #region Delegates

        public delegate void CallHistoryReceived();
        public delegate void ErrorOccurred();

        #endregion

        #region Events

        /// <summary>
        /// Both are raised on a worker thread; CallHistoryText holds the reply.
        /// </summary>
        public event CallHistoryReceived OnCallHistoryReceived;
        public event ErrorOccurred OnErrorOccurred;

        #endregion

        private string callHistoryURL = string.Empty;
        private string sipUser = string.Empty;
        private string sipPassword = string.Empty;

        /// <summary>
        /// Every parsed or added record, newest first; UserCallHistory shows those matching
        /// filterText.
        /// </summary>
        private List<HistoryContactBindable> allCallHistory = new List<HistoryContactBindable>();
        private string filterText = string.Empty;

        #region Constructor

        private CallHistoryBindable()
        {
            UserCallHistory = new ObservableCollection<HistoryContactBindable>();
        }

        public static CallHistoryBindable GetInstance()
        {
            if (singletonInstance == null)
            {
                singletonInstance = new CallHistoryBindable();
            }

            return singletonInstance;
        }

        #endregion

        #region Properties

        public ObservableCollection<HistoryContactBindable> UserCallHistory { get; set; }

        /// <summary>
        /// The raw text of the last reply.
        /// </summary>
        public string CallHistoryText { get; private set; }

        #endregion

        #region Methods

        public void SetCredentials(string callHistoryUrl, string sipUser, string sipPassword)
        {
            callHistoryURL = callHistoryUrl;
            UpdateCredentials(sipUser, sipPassword);
        }

        public void UpdateCredentials(string sipUser, string sipPassword)
        {
            this.sipUser = sipUser;
            this.sipPassword = sipPassword;
        }

        public void GetCallHistory()
        {
            WebDialerRequest.Get(callHistoryURL, sipUser, sipPassword, string.Empty, reply =>
            {
                CallHistoryText = reply;
                if (OnCallHistoryReceived != null) { OnCallHistoryReceived(); }
            }, ex =>
            {
                logger.ErrorException("Exception occurred while fetching the call history. " + ex.Message, ex);
                if (OnErrorOccurred != null) { OnErrorOccurred(); }
            });
        }

        /// <summary>
        /// Replaces the records with those of a reply; call on the thread that owns the binding.
        /// </summary>
        public void ParseResponse(string callHistoryText)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(callHistoryText);

            allCallHistory.Clear();
            foreach (XmlElement call in xmlDoc.DocumentElement.GetElementsByTagName("call"))
            {
                allCallHistory.Add(new HistoryContactBindable(call.GetAttribute("number"), call.GetAttribute("time")));
            }
            FilterCallHistory(filterText);
        }

        /// <summary>
        /// Shows the records whose number contains the text; empty text shows them all.
        /// </summary>
        public void FilterCallHistory(string searchText)
        {
            filterText = searchText ?? string.Empty;
            UserCallHistory.Clear();
            foreach (HistoryContactBindable item in allCallHistory)
            {
                if (IsMatch(item))
                {
                    UserCallHistory.Add(item);
                }
            }
        }

        /// <summary>
        /// Puts a just-made call at the top.
        /// </summary>
        public void AddHistoryItem(HistoryContactBindable historyItem)
        {
            allCallHistory.Insert(0, historyItem);
            if (IsMatch(historyItem))
            {
                UserCallHistory.Insert(0, historyItem);
            }
        }

        /// <summary>
        /// Empties the list and forgets the filter and the last reply, at sign-out.
        /// </summary>
        public void Reset()
        {
            allCallHistory.Clear();
            UserCallHistory.Clear();
            filterText = string.Empty;
            CallHistoryText = null;
        }

        private bool IsMatch(HistoryContactBindable item)
        {
            return item.Number.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) != -1;
        }

        #endregion
    }
}
