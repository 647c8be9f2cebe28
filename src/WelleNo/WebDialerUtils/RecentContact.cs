namespace WelleNo.WebDialerUtils
{
    /// <summary>
    /// One entry of the recent calls list: the number, how the call went, its length and the
    /// network it went through.
    /// </summary>
    public class RecentContact
    {
        #region Enums

        public enum CallGateway
        {
            Zenbenex,
            GTalk,
            Skype
        }

        public enum CallStatus
        {
            Dialed,
            Received,
            Missed
        }

        #endregion

        #region Properties

        public string ContactNumber { get; set; }

        public CallStatus CallType { get; set; }

        /// <summary>
        /// Call length as "HH:MM:SS".
        /// </summary>
        public string CallDuration { get; set; }

        public CallGateway Gateway { get; set; }

        #endregion
    }
}
