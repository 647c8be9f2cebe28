namespace DraveRo.WebDialerUtils
{
    using System;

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
            WebDialerRequest.Get(checkBalanceURL, sipUser, sipPassword, string.Empty, reply =>
            {
                string[] balance = reply.Trim().Split(' ');
                Ammount = balance[0];
                Currency = balance.Length > 1 ? balance[1] : string.Empty;
                if (OnCheckBalanceResponseReceived != null) { OnCheckBalanceResponseReceived(); }
            }, ex =>
            {
                logger.ErrorException("Exception occurred while fetching the balance. " + ex.Message, ex);
                Ammount = "Unavailable";
                Currency = string.Empty;
                if (OnCheckBalanceResponseReceived != null) { OnCheckBalanceResponseReceived(); }
            });
        }
    }
}
