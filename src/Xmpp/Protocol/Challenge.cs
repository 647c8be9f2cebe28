/*
 * Handles the server's SASL DIGEST-MD5 challenges. Parse decodes the base64 challenge and stores
 * its known directives in a shared dictionary, and GetChallengeResponse builds the digest reply
 * from that dictionary and the user's credentials. Response writes cnonce, nc and digest-uri into
 * the same dictionary before GenerateResponse reads them, so Parse must run first. A challenge
 * containing rspauth sets Step to Step2, and GetStep2Response builds the empty response element
 * for that step.
 */
using System;
using System.Xml.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace Xmpp.Protocol
{
    /// <summary>
    /// Once th client sends an 'authenticate' request, 
    /// the server has to response with a Challenge. The 
    /// challeng needs to be handled as follows. 
    /// The challenge text is base64 encoded and has to be 
    /// decoded first.
    /// From XMPP RFC - http://www.ietf.org/rfc/rfc3920.txt
    /// </summary>
    public class Challenge
    {
        

        /// <summary>
        /// the decoded challenge text
        /// </summary>
        private string challenge;
        /// <summary>
        /// The constructor seeds every key with an empty string, so indexer lookups never throw
        /// KeyNotFoundException. Parse only overwrites keys already present and ignores unknown
        /// directives.
        /// </summary>
        Dictionary<string, string> ChallengeParameters = new Dictionary<string, string>();

        public Challenge()
        {
            ChallengeParameters.Add("realm", "");
            ChallengeParameters.Add("nonce", "");
            ChallengeParameters.Add("cnonce", "");
            ChallengeParameters.Add("nc", "");
            ChallengeParameters.Add("ncstring", "");
            ChallengeParameters.Add("digest-uri", "");
            ChallengeParameters.Add("qop", "");
            ChallengeParameters.Add("charset", "");
            ChallengeParameters.Add("algorithm", "");
            ChallengeParameters.Add("authzid", "");
            ChallengeParameters.Add("rspauth", "");
        }

        /// <summary>
        /// Parses the challenge
        /// </summary>
        /// <param name="node"></param>
        public void Parse(XElement node)
        {
            //base64 encoded challenge
            string encodedChallenge = node.Value;
            // Throws FormatException if the element text is not valid base64. An empty element
            // gives an empty challenge string whose single split piece matches no key, so nothing
            // is stored.
            byte[] decodedChallenge = Convert.FromBase64String(encodedChallenge);
            
           
            challenge = Encoding.UTF8.GetString(decodedChallenge, 0, decodedChallenge.Length);

            string[] propValues = challenge.Split(',');

            if (propValues.Length > 0)
            {
                foreach (string s in propValues)
                {
                    // Splits on the first '=' only, so a value that itself contains '=' stays
                    // whole; for example nonce="abc123" gives the key nonce and the quoted value.
                    string[] a = s.Split(new char[] { '=' }, 2);
                    // The server's last challenge carries rspauth, and seeing it marks this as the
                    // second step.
                    if (a[0] == "rspauth")
                    {
                        Step = ChallengeStep.Step2;
                    }
                    // A piece without '=' has only one element and is skipped. Trim strips the
                    // surrounding double quotes, so realm="example.com" is stored as example.com,
                    // while qop=auth is stored unchanged.
                    if (ChallengeParameters.ContainsKey(a[0]) && a.Length == 2)
                    {
                        ChallengeParameters[a[0]] = a[1].Trim('"');
                    }

                }
            }

        }

        

        /// <summary>
        /// Constructs the challenge response from the challenge text
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string GetChallengeResponse(string username, string password)
        {
            string strText = Response(username, password);
            
            // The directive string is UTF-8 encoded, then base64 encoded, inside the SASL response
            // element.
            return "<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + Convert.ToBase64String(Encoding.UTF8.GetBytes(strText)) + "</response>";
        }

        public string Response(string userName, string password)
        {
            // set these as class variables since they are used in several routines.

            ChallengeParameters["cnonce"] = GenerateCnonce(userName, ChallengeParameters["realm"], password);
            ChallengeParameters["ncstring"] = GenerateNc();
            ChallengeParameters["digest-uri"] = GenerateDigestUri();

            // GenerateResponse hashes cnonce, ncstring and digest-uri from the dictionary, so the
            // three assignments above must come first. Each call draws a fresh cnonce, so repeated
            // calls give different results.
            string Response = GenerateResponse(userName, password);

            // return string
            StringBuilder retString = new StringBuilder();

            // Directives are joined with commas. username, realm, nonce, cnonce and digest-uri are
            // quoted; nc, qop, charset and the hex response are written bare, for example
            // nc=00000001,qop=auth.
            retString.Append("username=");
            retString.Append(AddQuotes(userName));

            retString.Append(",");
            retString.Append("realm=");
            retString.Append(AddQuotes(ChallengeParameters["realm"]));

            retString.Append(",");
            retString.Append("nonce=");
            retString.Append(AddQuotes(ChallengeParameters["nonce"]));

            retString.Append(",");
            retString.Append("cnonce=");
            retString.Append(AddQuotes(ChallengeParameters["cnonce"]));

            retString.Append(",");
            retString.Append("nc=");
            retString.Append(ChallengeParameters["ncstring"]);

            retString.Append(",");
            retString.Append("qop=");
            retString.Append(ChallengeParameters["qop"]);

            retString.Append(",");
            retString.Append("digest-uri=");
            retString.Append(AddQuotes(ChallengeParameters["digest-uri"]));

            retString.Append(",");
            retString.Append("charset=");
            retString.Append(ChallengeParameters["charset"]);

            retString.Append(",");
            retString.Append("response=");
            retString.Append(Response);

            return retString.ToString();
        }

        /// <summary>
        /// Returns the DIGEST-MD5 response as 32 lowercase hex characters. It needs realm, nonce,
        /// qop, cnonce, ncstring and digest-uri already in the dictionary, which Parse and Response
        /// provide.
        /// </summary>
        public string GenerateResponse(string username, string password)
        {
            //real algorithm
            /*
             * A1 = { H( { username-value, ":", realm-value, ":", passwd } ), ":", nonce-value, ":", cnonce-value, [":" authzid-value] }
             * A2 = { "AUTHENTICATE:", digest-uri-value }
             * ResponseValue = HEX( KD ( HEX(H(A1)), { nonce-value, ":" nc-value, ":", cnonce-value, ":", qop-value, ":", HEX(H(A2)) } ))
             */

            byte[] a1;
            byte[] a2;
            byte[] response;

            string strA1;
            string strA2;
            string strResponse;
            string md5A2;

            StringBuilder sb = new StringBuilder();

            sb.Append(username);
            sb.Append(":");
            sb.Append(ChallengeParameters["realm"]);
            sb.Append(":");
            sb.Append(password);
            // This first hash is kept as 16 raw bytes, not hex, because text is appended to these
            // bytes and the result is hashed again.
            a1 = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));

            sb.Remove(0, sb.Length);
            sb.Append(":");
            sb.Append(ChallengeParameters["nonce"]);
            sb.Append(":");
            sb.Append(ChallengeParameters["cnonce"]);

            // authzid indicates a different users whose access rights the client wishes to assume 
            if (ChallengeParameters.ContainsKey("authzid") && ChallengeParameters["authzid"].Length > 0)
            {
                sb.Append(":");
                sb.Append(ChallengeParameters["authzid"]);
            }

            // The constructor always adds the authzid key, so the branch above depends only on
            // whether the challenge supplied a non-empty authzid.
            strA1 = sb.ToString();

            byte[] a1Suffix = Encoding.UTF8.GetBytes(strA1);

            // Builds the raw hash bytes followed by the UTF-8 bytes of ":nonce:cnonce". For
            // example, 16 hash bytes plus a 12-byte suffix give a 28-byte input for the second
            // MD5.
            byte[] a1Input = new byte[a1.Length + a1Suffix.Length];
            System.Array.Copy(a1, 0, a1Input, 0, a1.Length);
            System.Array.Copy(a1Suffix, 0, a1Input, a1.Length, a1Suffix.Length);

            a1 = new MD5CryptoServiceProvider().ComputeHash(a1Input);

            sb.Remove(0, sb.Length);
            sb.Append("AUTHENTICATE:");
            sb.Append(ChallengeParameters["digest-uri"]);
            // Any qop other than exactly auth, an empty one included, appends a colon and 32 zeros
            // to A2.
            if (ChallengeParameters["qop"] != "auth")
            {
                sb.Append(":00000000000000000000000000000000");
            }
            strA2 = sb.ToString();

            a2 = Encoding.UTF8.GetBytes(strA2);
            a2 = new MD5CryptoServiceProvider().ComputeHash(a2);

            // Both hashes become lowercase hex before joining. The final input is
            // H(A1):nonce:nc:cnonce:qop:H(A2), which is hashed once more.
            string halfResponse = HexString(a1).ToLower(); //H(A1)      
            md5A2 = HexString(a2).ToLower();   //H(A2)

            sb.Remove(0, sb.Length);
            sb.Append(halfResponse);            //H(A1) from above "KD"
            sb.Append(":");
            sb.Append(ChallengeParameters["nonce"]);
            sb.Append(":");
            sb.Append(ChallengeParameters["ncstring"]);
            sb.Append(":");
            sb.Append(ChallengeParameters["cnonce"]);
            sb.Append(":");
            sb.Append(ChallengeParameters["qop"]);
            sb.Append(":");
            sb.Append(md5A2);   //H(A2)

            strResponse = sb.ToString();

            response = Encoding.ASCII.GetBytes(strResponse);

            response = new MD5CryptoServiceProvider().ComputeHash(response);

            return HexString(response).ToLower();
        }

        private string GenerateCnonce(string userName, string realm, string password)
        {
            // Returns 16 bytes from the cryptographic random generator as 32 lowercase hex
            // characters.
            byte[] cnonceBytes = new byte[16];
            using (RandomNumberGenerator cnonceRandom = RandomNumberGenerator.Create())
            {
                cnonceRandom.GetBytes(cnonceBytes);
            }

            return HexString(cnonceBytes).ToLower();
        }

        private string GenerateNc()
        {
            // only one response is sent per challenge, so nc is always 1
            int _nc = 1;

            // Pads to eight digits: 1 becomes 00000001.
            return _nc.ToString().PadLeft(8, '0');
        }

        private string GenerateDigestUri()
        {
            // For example, realm example.com gives xmpp/example.com, and an empty realm gives
            // xmpp/.
            return "xmpp/" + ChallengeParameters["realm"];
        }

        private string AddQuotes(string s)
        {
            string quotes = "\"";

            return quotes + s + quotes;
        }

        private string HexString(byte[] buf)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in buf)
            {
                // Two lowercase hex digits per byte, so 0x0A becomes 0a and a 16-byte hash gives
                // 32 characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Get the response to a step 2 challenge
        /// </summary>
        /// <returns></returns>
        internal string GetStep2Response()
        {
            // An empty response element with no payload, for the rspauth step.
            return "<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl' />";
        }

        /// <summary>
        /// Parse sets this to Step2 when rspauth appears. Otherwise it keeps its value, which on a
        /// new instance is the default of ChallengeStep.
        /// </summary>
        public ChallengeStep Step;
    }
}
