namespace WelleNo.WebDialerUtils
{
    using System;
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
                DraveRo.WebDialerUtils.WebDialerRequest.Get(url + "?user=" + Uri.EscapeDataString(userName), reply => RaiseNumber(reply.Trim()), ex =>
                {
                    logger.ErrorException("Error occurred while reading the registered number.", ex);
                    RaiseNumber(string.Empty);
                });
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error occurred while requesting the registered number.", ex);
                if (OnErrorOccurred != null) { OnErrorOccurred(); }
            }
        }

        /// <summary>
        /// Raises OnErrorOccurred for an empty number, else OnRegisteredNumberReceived.
        /// </summary>
        private void RaiseNumber(string number)
        {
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
