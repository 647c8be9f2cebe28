/*
 * Kinds of chat session: instant message, Twitter, or anonymous.
 */
namespace IxleLio.Common
{
    public enum ChatSessionType
    {
        IM,
        Twitter,
        Anonymous
    }
}
