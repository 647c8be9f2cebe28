/*
 * Holds a contact's vCard fields, filled by the XElement constructor from a vcard node, and picks
 * a display name from them. Name prefers the nickname, then the fn value, then the name built from
 * N. It returns an empty string when all three are empty.
 */
using System;
using System.Xml.Linq;

namespace Xmpp
{
    public class VCard
    {
        /// <summary>
        /// name and formattedName start empty so Name can test them; the other fields stay null
        /// until the matching element is seen.
        /// </summary>
        string name = string.Empty;
        string formattedName = string.Empty;
        string bday;
        string nickName;
        string email;
        string photoType;
        string photoB64;
        XmppId xid;
        public string Birthday
        {
            get { return bday; }
            set { bday = value; }
        }

        public string NickName
        {
            get { return nickName; }
            set { nickName = value; }
        }

        public string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(nickName))
                {
                    return nickName;
                }
                if (!string.IsNullOrEmpty(formattedName))
                {
                    return formattedName;
                }
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
                return string.Empty;
            }
        }

        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        public string PhotoType
        {
            get { return photoType; }
            set { photoType = value; }
        }

        public string PhotoB64
        {
            get { return photoB64; }
            set { photoB64 = value; }
        }

        public XmppId XID
        {
            get { return xid; }
            set { xid = value; }
        }

        public VCard() { }
        /// <summary>
        /// A null or childless node gives an object with only defaults. Element names are matched
        /// on the lowercased local name, so namespace and case are ignored and unknown elements are
        /// skipped. A repeated element overwrites the earlier value, except under N.
        /// </summary>
        public VCard(XElement node)
        {
            if (node == null) return;
            if (node.HasElements)
            {
                foreach (XElement child in node.Elements())
                {
                    switch (child.Name.LocalName.ToLower())
                    {
                        case "fn":
                            // The "fn" value goes into formattedName as it is, without the CDATA
                            // stripping used for the other fields.
                            formattedName = child.Value;
                            break;
                        case "n":
                            if (child.HasElements)
                            {
                                foreach (XElement item in child.Elements())
                                {
                                    switch (item.Name.LocalName.ToLower())
                                    {
                                        // Family is appended and given is prepended with no
                                        // separator, so given Ann and family Lee give AnnLee in
                                        // either order. A second family element is appended again.
                                        case "family": name += item.Value.Replace("<![CDATA[", "").TrimEnd("]]>".ToCharArray()); break;
                                        case "given": name = item.Value.Replace("<![CDATA[", "").TrimEnd("]]>".ToCharArray()) + name; break;
                                    }
                                }
                            }
                            break;

                        case "nickname":
                            // Replace removes a literal CDATA opener, but TrimEnd removes any
                            // trailing run of ] and > characters, not just the closing marker. For
                            // example, abc]]> becomes abc, and a-> becomes a-.
                            nickName = child.Value.Replace("<![CDATA[", "").TrimEnd("]]>".ToCharArray()); break;
                        case "email":
                            email = child.Value.Replace("<![CDATA[", "").TrimEnd("]]>".ToCharArray()); break;
                        case "photo":
                            if (child.HasElements)
                            {
                                foreach (XElement item in child.Elements())
                                {
                                    switch (item.Name.LocalName.ToLower())
                                    {
                                        case "type": photoType = item.Value.Replace("<![CDATA[", "").TrimEnd("]]>".ToCharArray()); break;
                                        // The binval content is stored as the element's text; it
                                        // is not decoded here.
                                        case "binval": photoB64 = item.Value.Replace("<![CDATA[", "").TrimEnd("]]>".ToCharArray()); break;
                                    }
                                }
                            }
                            break;
                        case "bday":
                            bday = child.Value.Replace("<![CDATA[", "").TrimEnd("]]>".ToCharArray()); break;
                    }
                }
            }
        }
    }
}
