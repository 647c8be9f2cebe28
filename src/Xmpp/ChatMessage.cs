/*
 * Holds one chat message as three separate values: the sender's name, the message time and the
 * text. The constructor sets all three, and each can be replaced later through its property.
 */
using System;

namespace Xmpp
{
    /// <summary>
    /// compute chat messages 
    /// </summary>
    public class ChatMessage
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private DateTime messageTime;
        public DateTime MessageTime
        {
            get { return messageTime; }
            set { messageTime = value; }
        }

        private string message;
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public ChatMessage(string msgFrom, DateTime msgTime, string msgText)
        {
            name = msgFrom;
            messageTime = msgTime;
            message = msgText;            
        }
    }
}
