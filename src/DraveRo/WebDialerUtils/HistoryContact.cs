namespace DraveRo.WebDialerUtils
{
    /// <summary>
    /// One call record from the web service's call history.
    /// </summary>
    public class HistoryContact
    {
        public string Number { get; set; }

        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public string CallTime { get; set; }

        /// <summary>
        /// "HH:MM:SS".
        /// </summary>
        public string Duration { get; set; }
    }
}
