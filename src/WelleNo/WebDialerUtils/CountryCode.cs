namespace WelleNo.WebDialerUtils
{
    using System;
    using System.IO;
    using System.Net;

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
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url
                + "?username=" + Uri.EscapeDataString(sipUser)
                + "&password=" + Uri.EscapeDataString(sipPassword)
                + "&number=" + Uri.EscapeDataString(number));
            request.ReadWriteTimeout = 30000;
            request.Method = "GET";
            request.BeginGetResponse(new AsyncCallback(DoHTTPGetResponseCallback), request);
        }

        private void DoHTTPGetResponseCallback(IAsyncResult ar)
        {
            string code;
            try
            {
                HttpWebRequest req = ar.AsyncState as HttpWebRequest;
                using (HttpWebResponse resp = req.EndGetResponse(ar) as HttpWebResponse)
                using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                {
                    code = reader.ReadToEnd().Trim();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while fetching the country code. " + ex.Message, ex);
                return;
            }

            if (OnCountryCodeReceived != null) { OnCountryCodeReceived(code); }
        }
    }
}
