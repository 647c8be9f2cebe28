namespace DraveRo.WebDialerUtils
{
    using System;
    using System.IO;
    using System.Net;

    /// <summary>
    /// Asks the web service for the balance of a SIP account. The reply is "amount currency",
    /// e.g. "10.00 USD".
    /// </summary>
    public class CheckBalance
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #region Delegates

        public delegate void CheckBalanceResponseReceived();

        #endregion

        #region Events

        /// <summary>
        /// Raised on a worker thread once a reply or a failure is in; on failure Ammount reads
        /// "Unavailable".
        /// </summary>
        public event CheckBalanceResponseReceived OnCheckBalanceResponseReceived;

        #endregion

        private string checkBalanceURL = string.Empty;

        public string Ammount = string.Empty;
        public string Currency = string.Empty;

        public CheckBalance(string checkBalanceUrl)
        {
            checkBalanceURL = checkBalanceUrl;
        }

        public void GetUserBalance(string sipUser, string sipPassword)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(checkBalanceURL
                + "?username=" + Uri.EscapeDataString(sipUser)
                + "&password=" + Uri.EscapeDataString(sipPassword));
            request.ReadWriteTimeout = 30000;
            request.Method = "GET";
            request.BeginGetResponse(new AsyncCallback(DoHTTPGetResponseCallback), request);
        }

        private void DoHTTPGetResponseCallback(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest req = ar.AsyncState as HttpWebRequest;
                using (HttpWebResponse resp = req.EndGetResponse(ar) as HttpWebResponse)
                using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                {
                    string[] balance = reader.ReadToEnd().Trim().Split(' ');
                    Ammount = balance[0];
                    Currency = balance.Length > 1 ? balance[1] : string.Empty;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while fetching the balance. " + ex.Message, ex);
                Ammount = "Unavailable";
                Currency = string.Empty;
            }

            if (OnCheckBalanceResponseReceived != null) { OnCheckBalanceResponseReceived(); }
        }
    }
}
