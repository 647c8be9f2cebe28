/*
 * Reads an incoming XMPP message element into its type, sender, recipient, body and message event,
 * and builds outgoing chat and nudge stanzas as strings. The constructor walks the attributes and
 * then the child elements; later matches overwrite earlier ones, and a body forces the event to
 * ComposingStopped. GetMessagePacket and GetBuzzPacket escape every inserted value for XML, and
 * Parse simply runs the constructor.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using System.Security;

namespace Xmpp.Protocol
{
    public class Message : Packet
    {
        public enum MessageTypes
        {
            Chat, Headline,Error, Buzz
        };

        public enum MessageEvents
        {
            Nothing,
            Offline,
            Delivered,
            Displayed,
            Composing,
            ComposingStopped
        };

        /// <summary>
        /// Defaults: a message with no type attribute stays Chat, and one with no event children
        /// stays Nothing.
        /// </summary>
        private MessageTypes messageType = MessageTypes.Chat;
        private MessageEvents messageEvents = MessageEvents.Nothing;
        private string body;
        private XmppId from;
        private XmppId to;

        public MessageTypes MessageType { get { return messageType; }}
        public MessageEvents Events { get { return messageEvents; } }
        public string Body { get { return body; } }
        public XmppId From { get { return from; } set { from = value; } }
        public XmppId To { get { return to; } set { to = value; } }

        public Message(XElement xn)
        {
            foreach (XAttribute attribute in xn.Attributes())
            {
                // Attribute names are matched by their full name text, so only unqualified type,
                // to and from attributes are read.
                string attributeName = attribute.Name.ToString();

                switch (attributeName)
                {
                    case "type":
                        // Only chat and error keep their own type; any other value, such as normal
                        // or groupchat, becomes Headline.
                        switch (attribute.Value)
                        { 
                            case "chat":
                                messageType = MessageTypes.Chat;
                                break;
                            case "error":
                                messageType = MessageTypes.Error;
                                break;
                            default:
                                messageType = MessageTypes.Headline;
                                break;
                        }
                        break;
                    case "to":
                        to = new XmppId(attribute.Value);
                        break;
                    case "from":
                        from = new XmppId(attribute.Value);
                        break;
                }
            }

            if (xn.HasElements)
            {
                foreach (XElement xe in xn.Elements())
                {
                    // Element names are compared without their namespace, so the nudge's
                    // <buzz xmlns='http://www.jivesoftware.com/spark'/> matches too.
                    switch (xe.Name.LocalName)
                    {
                        case "body":
                            body = xe.Value;
                            break;
                        case "buzz":
                            messageType = MessageTypes.Buzz;
                            // A nudge gets a fixed body text, which also makes the body check
                            // below set ComposingStopped.
                            body = "just sent you a nudge!";
                            break;
                       case "x":
                            if (xe.HasElements)
                            {
                                // Each recognised child overwrites the event, so the last one in
                                // document order wins; unknown children change nothing.
                                foreach (XElement xe2 in xe.Elements())
                                {
                                    switch (xe2.Name.LocalName)
                                    {
                                        case "composing":
                                            messageEvents = MessageEvents.Composing;
                                            break;
                                        case "displayed":
                                            messageEvents = MessageEvents.Displayed;
                                            break;
                                        case "delivered":
                                            messageEvents = MessageEvents.Delivered;
                                            break;
                                        case "offline":
                                            messageEvents = MessageEvents.Offline;
                                            break;
                                    }
                                }
                            }

                            // An x element with no recognised child, or with no children at all,
                            // reads as ComposingStopped unless an earlier x element already set an
                            // event.
                            if (messageEvents == MessageEvents.Nothing)
                                messageEvents = MessageEvents.ComposingStopped;

                             break;
                    }
                }

                // Any body overrides the event, so a stanza carrying both a body and a composing
                // marker ends up ComposingStopped.
                if (body != null)
                    messageEvents = MessageEvents.ComposingStopped;
            }

            if (body != null)
            {
                // A body equal to this exact text, compared case-sensitively, is treated as a
                // nudge even without a buzz element.
                if (body.Equals("You have received an MSN nudge."))
                    messageType = MessageTypes.Buzz;
            }
        }

        public static string GetMessagePacket(XmppId messageTo, XmppId messageFrom, string message)
        {
            // Clears the resource on the caller's own XmppId object, so the change is still
            // visible after the call returns.
            messageFrom.Resource = null;

            StringBuilder builder = new StringBuilder();
            // SecurityElement.Escape turns <, >, &, double and single quotes into entities, so a
            // body of a<b is written as a&lt;b and a quote in the address cannot end the
            // attribute.
            builder.Append("<message type=\"chat\" ");
            builder.Append("to=\"");
            builder.Append(SecurityElement.Escape(messageTo.ToString()));
            builder.Append("\">" );
            builder.Append("<body>");
            builder.Append(SecurityElement.Escape(message));
            builder.Append("</body>");
            builder.Append("</message>");

            return builder.ToString();
        }

        public static string  GetBuzzPacket(XmppId from,XmppId to)
        {
            StringBuilder builder = new StringBuilder();
            // Attributes here are single-quoted; Escape also encodes apostrophes, so the addresses
            // cannot break out of them.
            builder.Append("<message id='buZz420' from='");
            builder.Append(SecurityElement.Escape(from.ToString()));
            builder.Append("' to='");
            builder.Append(SecurityElement.Escape(to.ToString()));
            builder.Append("'><buzz xmlns='http://www.jivesoftware.com/spark'/></message>");
   
           return builder.ToString();
        }
        
        public static Message Parse(XElement node, XDocument doc)
        {
            // Builds the message from the element alone, through the constructor.
            return new Message(node);
        }
   }
}
