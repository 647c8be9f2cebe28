/*
 * Builds and reads XMPP authentication stanzas as plain strings. GetPacket forms the
 * jabber:iq:auth set query with escaped credentials, and SetAuthentication gives the SASL auth
 * element for DIGEST-MD5. The two ParseResponse overloads map a server reply to an
 * AutenticationResult by its type attribute and any error code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Security;
using System.Xml.Linq;

namespace Xmpp.Protocol
{
    public class Authentication : Packet //Authentication return
    {
        public enum AutenticationResult
        {
            Authorized,
            Unauthorized,
            Unauthorized401,
            InvalidPacket,
            /// <summary>
            /// Success is an alias with the same underlying value as Authorized, so the two compare
            /// equal.
            /// </summary>
            Success = Authorized
        };
        
        public static string GetPacket(string user, string password, string resource) //Get packet for authentication
        {
            StringBuilder packet = new StringBuilder("");

            packet.Append(@"<iq type='set' id='auth' ><query xmlns='jabber:iq:auth'><username>");
            // Each value is XML-escaped, so characters such as < or & in a password become
            // entities instead of breaking the stanza.
            packet.Append(SecurityElement.Escape(user));
            packet.Append(@"</username><password>");
            packet.Append(SecurityElement.Escape(password));
            packet.Append(@"</password><resource>");
            packet.Append(SecurityElement.Escape(resource));
            packet.Append(@"</resource></query></iq>");

            return packet.ToString();
        }

        public static string SetAuthentication(AuthMechanism mech)
        {
            // Only DIGEST-MD5 produces an element; any other mechanism yields an empty string,
            // which the caller must handle.
            if (mech == AuthMechanism.DIGEST_MD5)
            {
                StringBuilder xmlText = new StringBuilder("");
                xmlText.Append(@"<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='DIGEST-MD5'/>");
                return xmlText.ToString();
            }
            else
            {
                return "";
            }
        }

        public static AutenticationResult ParseResponse(string responsePacket) //Parsing Authentication return
        {
            // Stays InvalidPacket when no examined element carries a type attribute.
            AutenticationResult result = AutenticationResult.InvalidPacket;

            // XDocument.Parse throws on text that is not well-formed XML, so a partial stanza
            // raises an exception instead of returning InvalidPacket.
            XDocument doc = XDocument.Parse(responsePacket);
            // Elements() of a document yields only the root, so only the top-level stanza is
            // judged.
            foreach (XElement node in doc.Elements())
            {
                XAttribute att = node.Attribute("type");
                if (att != null)
                {
                    // A type of error with an error child whose code is 401 gives Unauthorized401,
                    // and an error without that code gives Unauthorized. Any other type value,
                    // such as result, gives Authorized.
                    if (att.Value.ToLower() == "error")
                    {
                        // The error children of the iq node carry the code.
                        var errors = node.Elements("error");
                        foreach (XElement error in errors)
                        {
                            XAttribute attrb = error.Attribute("code");
                            if (attrb != null)
                            {
                                if (attrb.Value == "401")
                                {
                                    result = AutenticationResult.Unauthorized401;
                                    return result;
                                }
                            }
                        }
                        result = AutenticationResult.Unauthorized;                        
                    }
                    else
                    {
                        result = AutenticationResult.Authorized;
                    }
                    // The first element with a type attribute decides the result.
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same rules as the string overload, but over nodes the caller has already parsed.
        /// </summary>
        public static AutenticationResult ParseResponse(IEnumerable<XElement> nodes, XDocument doc) //Parsing Authentication return
        {
            // This overload walks every node it is given and stops at the first one with a type
            // attribute, so the caller chooses which elements are candidates.
            AutenticationResult result = AutenticationResult.InvalidPacket;            
            foreach (XElement node in nodes)
            {
                XAttribute att = node.Attribute("type");
                if (att != null)
                {
                    if (att.Value.ToLower() == "error")
                    {
                        var errors = node.Elements("error");
                        foreach (XElement error in errors)
                        {
                            XAttribute attrb = error.Attribute("code");
                            if (attrb != null)
                            {
                                if (attrb.Value == "401")
                                {
                                    result = AutenticationResult.Unauthorized401;
                                    return result;
                                }
                            }
                        }
                        result = AutenticationResult.Unauthorized;
                    }
                    else
                    {
                        result = AutenticationResult.Authorized;
                    }
                    break;
                }
            }
            return result;
        }
    }
}
