namespace DraveRo.WebDialerUtils
{
    /// <summary>
    /// A synced contact that an SMS can be sent to; one row of the contact picker.
    /// </summary>
    public class SMSContact
    {
        #region Properties

        /// <summary>
        /// Name shown in the picker row.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Number added as a recipient when the row is picked.
        /// </summary>
        public string Number { get; set; }

        #endregion
    }
}
