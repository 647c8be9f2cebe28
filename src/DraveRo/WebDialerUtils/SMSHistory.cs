using System;
using System.Collections.ObjectModel;
using NLog;

namespace DraveRo.WebDialerUtils
{
    /// <summary>
    /// Single instance holding the user's SMS history, fetched from CommandLine.SMSHistoryURL the
    /// way the call history is fetched from CallHistoryURL. The history list binds to
    /// UserSMSHistory once, so that collection is kept and changed in place.
    /// The reply holds one line per recipient, newest first: "number;yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public class SMSHistory
    {
        #region Delegates

        public delegate void SMSHistoryReceived();
        public delegate void ErrorOccurred();

        #endregion

        #region Events

        /// <summary>
        /// Raised on a worker thread when the reply has been read into SMSHistoryText.
        /// </summary>
        public event SMSHistoryReceived OnSMSHistoryReceived;

        /// <summary>
        /// Raised on a worker thread when the request fails.
        /// </summary>
        public event ErrorOccurred OnErrorOccurred;

        #endregion

        #region Fields

        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static SMSHistory singleInstance;
        private ObservableCollection<SMSHistoryContact> userSMSHistory = new ObservableCollection<SMSHistoryContact>();

        #endregion

        #region Properties

        /// <summary>
        /// The history rows, newest first.
        /// </summary>
        public ObservableCollection<SMSHistoryContact> UserSMSHistory
        {
            get { return userSMSHistory; }
        }

        /// <summary>
        /// The last reply, as received.
        /// </summary>
        public string SMSHistoryText { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the single instance.
        /// </summary>
        public static SMSHistory GetInstance()
        {
            if (singleInstance == null)
            {
                singleInstance = new SMSHistory();
            }
            return singleInstance;
        }

        private SMSHistory()
        {
        }

        /// <summary>
        /// Asks the server for the user's SMS history; returns at once, and OnSMSHistoryReceived or
        /// OnErrorOccurred follows.
        /// </summary>
        public void GetSMSHistory(string smsHistoryUrl, string userName, string password)
        {
            try
            {
                WebDialerRequest.Post(smsHistoryUrl,
                    "username=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(password),
                    reply =>
                    {
                        SMSHistoryText = reply;
                        if (OnSMSHistoryReceived != null) { OnSMSHistoryReceived(); }
                    },
                    ex =>
                    {
                        logger.ErrorException("Exception occurred while reading the SMS history. " + ex.Message + " - " + ex.StackTrace, ex);
                        if (OnErrorOccurred != null) { OnErrorOccurred(); }
                    });
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while requesting the SMS history. " + ex.Message + " - " + ex.StackTrace, ex);
                if (OnErrorOccurred != null) { OnErrorOccurred(); }
            }
        }

        /// <summary>
        /// Replaces the rows with those of a reply (call on the thread the list belongs to).
        /// </summary>
        public void ParseResponse(string response)
        {
            userSMSHistory.Clear();
            foreach (string line in response.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split(';');
                userSMSHistory.Add(new SMSHistoryContact(fields[0], fields[1]));
            }
        }

        /// <summary>
        /// Puts a just-sent SMS at the top of the rows.
        /// </summary>
        public void AddHistoryItem(string number, string sentTime)
        {
            userSMSHistory.Insert(0, new SMSHistoryContact(number, sentTime));
        }

        /// <summary>
        /// Empties the rows (at logout).
        /// </summary>
        public void Reset()
        {
            userSMSHistory.Clear();
            SMSHistoryText = string.Empty;
        }

        #endregion
    }
}
