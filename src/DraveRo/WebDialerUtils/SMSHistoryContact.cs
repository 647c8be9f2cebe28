namespace DraveRo.WebDialerUtils
{
    /// <summary>
    /// One number an SMS was sent to, and when; one row of the SMS history.
    /// </summary>
    public class SMSHistoryContact
    {
        public SMSHistoryContact(string number, string sentTime)
        {
            Number = number;
            SentTime = sentTime;
        }

        #region Properties

        /// <summary>
        /// The recipient's number.
        /// </summary>
        public string Number { get; private set; }

        /// <summary>
        /// When the SMS was sent, "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public string SentTime { get; private set; }

        #endregion
    }
}
