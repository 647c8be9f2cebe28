namespace WelleNo.WebDialerUtils
{
    using System;

    /// <summary>
    /// Asks the web service for the country calling code of a number, e.g. "01" for US/Canada.
    /// </summary>
    public class CountryCode
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #region Delegates

        public delegate void CountryCodeReceived(string code);

        #endregion

        #region Events

        /// <summary>
        /// Raised on a worker thread with the reply text; a failed request raises nothing.
        /// </summary>
        public event CountryCodeReceived OnCountryCodeReceived;

        #endregion

        public void GetCountryCode(string url, string sipUser, string sipPassword, string number)
        {
            DraveRo.WebDialerUtils.WebDialerRequest.Get(url, sipUser, sipPassword, "&number=" + Uri.EscapeDataString(number), reply =>
            {
                if (OnCountryCodeReceived != null) { OnCountryCodeReceived(reply.Trim()); }
            }, ex => logger.ErrorException("Exception occurred while fetching the country code. " + ex.Message, ex));
        }
    }
}
