namespace Xmpp
{
    /// <summary>
    /// One row of the contact list: a contact's address, name, status and stored chat text.
    /// ContactList fills and updates it from roster items and presence.
    /// </summary>
    public class ContactDetails
    {
        #region Properties
        /// <summary>
        /// Address without a resource, "login@host"; ContactList compares it in lower case.
        /// </summary>
        public string XmppId { get; set; }

        /// <summary>
        /// Display name; ContactList never leaves it null.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// "unavailable", the presence's show value ("away", "dnd", …) or its type.
        /// </summary>
        public string Status { get; set; }

        public string PersonalMessage { get; set; }

        /// <summary>
        /// 0 for an online contact, 1 for an offline one; the list sorts on it first.
        /// </summary>
        public int SortExpr { get; set; }

        /// <summary>
        /// The contact's GatewayType as an int.
        /// </summary>
        public int Gateway { get; set; }

        /// <summary>
        /// Stored chat records, "[MESSAGESTART]sender[MESSAGE]text[MESSAGEEND]" each; empty when
        /// there are none.
        /// </summary>
        public string ChatText { get; set; } = "";
        #endregion
    }
}
