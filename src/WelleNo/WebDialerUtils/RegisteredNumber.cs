namespace WelleNo.WebDialerUtils
{
    using System;
    using System.IO;
    using System.Net;
    using NLog;

    /// <summary>
    /// Looks up the full registered number of a login at the registered-number web service:
    /// GET url?user=login, the reply body is the number.
    /// </summary>
    public class RegisteredNumber
    {
        #region Delegates

        public delegate void RegisteredNumberReceived(string number);
        public delegate void ErrorOccurred();

        #endregion

        #region Events

        /// <summary>
        /// Raised on a thread-pool thread; callers marshal to the UI themselves.
        /// </summary>
        public event RegisteredNumberReceived OnRegisteredNumberReceived;

        /// <summary>
        /// Raised on a thread-pool thread when the request fails or the reply is empty.
        /// </summary>
        public event ErrorOccurred OnErrorOccurred;

        #endregion

        private static Logger logger = LogManager.GetCurrentClassLogger();

        public void GetRegisteredNumber(string url, string userName)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url + "?user=" + Uri.EscapeDataString(userName));
                request.ReadWriteTimeout = 30000;
                request.Method = "GET";
                request.BeginGetResponse(new AsyncCallback(DoHTTPGetResponseCallback), request);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error occurred while requesting the registered number.", ex);
                if (OnErrorOccurred != null) { OnErrorOccurred(); }
            }
        }

        private void DoHTTPGetResponseCallback(IAsyncResult ar)
        {
            string number;
            try
            {
                HttpWebRequest req = ar.AsyncState as HttpWebRequest;
                using (HttpWebResponse resp = req.EndGetResponse(ar) as HttpWebResponse)
                using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                {
                    number = reader.ReadToEnd().Trim();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error occurred while reading the registered number.", ex);
                number = string.Empty;
            }

            if (number.Length == 0)
            {
                if (OnErrorOccurred != null) { OnErrorOccurred(); }
            }
            else if (OnRegisteredNumberReceived != null)
            {
                OnRegisteredNumberReceived(number);
            }
        }
    }
}
