using System;
using System.Collections.Generic;
using IxleLio.Common;

namespace Xmpp
{
    /// <summary>
    /// One conversation with a contact: its messages and the state the chat session list shows
    /// (selected, new messages, count).
    /// </summary>
    public class ChatSession
    {
        #region Members
        List<ChatMessage> messages = new List<ChatMessage>();
        #endregion

        #region Properties
        /// <summary>
        /// The contact's address without a resource.
        /// </summary>
        public XmppId id { get; set; }

        public string Name { get; set; }

        public bool IsSelected { get; set; }

        public bool AllowChat { get; set; }

        public bool HasNewMessage { get; set; }

        public int MessageCount { get; set; }

        public DateTime LastMessageTime { get; set; }

        public ChatSessionType Type { get; set; } = ChatSessionType.IM;

        /// <summary>
        /// The messages in the order they were added.
        /// </summary>
        public List<ChatMessage> Messages
        {
            get { return messages; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Appends a message stamped with the current time, which also becomes LastMessageTime.
        /// </summary>
        public void AddMessage(string from, string message)
        {
            ChatMessage chatMessage = new ChatMessage(from, DateTime.Now, message);
            messages.Add(chatMessage);
            LastMessageTime = chatMessage.MessageTime;
        }
        #endregion
    }
}
