using System;
using System.Text;

namespace Xmpp {
	/// <summary>
	/// A simple class for dealing with XMPP-style identifiers.
	/// </summary>
	public class XmppId {
		/// <summary>
		/// Holds the login in its escaped form, as Escape produces it; ToString, Equals and
		/// GetHashCode all use this stored text, not the unescaped one.
		/// </summary>
		private string login;
		private string host;
		private string resource;

		public string Login {
			// Stores the value exactly as given, with no escaping, so the getter unescapes text
			// that was never escaped.
			set { login = value; }
			get { return Unescape(login); }
		}

		public string LoginEscape {
			set { login = value; }
			get { return login; }
		}

		public string Host {
			set { host = value; }
			get { return host; }
		}

		public string Resource {
			set { resource = value; }
			get { return resource; }
		}

		public XmppId() {
			login = null;
			host = null;
			resource = null;
		}

		public XmppId(string login, string host, string resource) {
			this.login = login;
			this.host = host;

			// An empty resource becomes null, so ToString writes no trailing slash for it.
			if (resource != null && resource.Length == 0) {
				resource = null;
			}
			this.resource = resource;
		}

		public XmppId(string login, string host) : this(login, host, null) { }

		public XmppId(string xmppstrid) {
			Parse(xmppstrid);
		}

		
		/// <summary>
		/// Splits on the first '@' and the first '/': "user@host/res" gives login "user", host
		/// "host" and resource "res", while "host/a@b" has the slash first and gives no login, host
		/// "host" and resource "a@b".
		/// </summary>
		private void Parse(string xmppstrid) {
			string _login = null;
			string _host = null;
			string _resource = null;
			int atIndex = xmppstrid.IndexOf('@');
			int slashIndex = xmppstrid.IndexOf('/');

			if (atIndex == -1) {
				_login = null;
				if (slashIndex == -1) {
					_host = xmppstrid;
					_resource = null;
				} else {
					_host = xmppstrid.Substring(0, slashIndex);
					_resource = xmppstrid.Substring(slashIndex + 1);
				}
			} else {
				if (slashIndex == -1) {
					_login = xmppstrid.Substring(0, atIndex);
					_host = xmppstrid.Substring(atIndex + 1);
				} else if (atIndex < slashIndex) {
					_login = xmppstrid.Substring(0, atIndex);
					_host = xmppstrid.Substring(atIndex + 1, slashIndex - atIndex - 1);
					_resource = xmppstrid.Substring(slashIndex + 1);
				} else {
					_login = null;
					_host = xmppstrid.Substring(0, slashIndex);
					_resource = xmppstrid.Substring(slashIndex + 1);
				}
			}

			if (_login != null) {
				if (_login.IndexOf('@') != -1) {
					throw new XmppIdFormatException(xmppstrid);
				}
				if (_login.IndexOf('/') != -1) {
					throw new XmppIdFormatException(xmppstrid);
				}
			}

			// An empty host throws, as in "user@" or "/res".
			if (_host == null || _host.Length == 0) {
				throw new XmppIdFormatException(xmppstrid);
			}
			// Catches a second '@' after the first, e.g. "a@b@c" leaves host "b@c" and throws.
			if (_host.IndexOf('@') != -1) {
				throw new XmppIdFormatException(xmppstrid);
			}
			if (_host.IndexOf('/') != -1) {
				throw new XmppIdFormatException(xmppstrid);
			}
			// "host/" leaves an empty resource, which throws rather than becoming null as it does
			// in the three-argument constructor.
			if (_resource != null && _resource.Length == 0) {
				throw new XmppIdFormatException(xmppstrid);
			}

			// The fields are set only after every check passes, so a throw leaves this instance's
			// fields as they were.
			login = _login;
			host = _host;
			resource = _resource;
		}


    public  override int GetHashCode()
    {
      // Hashes the same text that Equals compares, so ids that are equal, and equal to the same
      // string, get equal hashes.
      return ToString().GetHashCode();
    }

		public override string ToString() {
			   StringBuilder sb = new StringBuilder();
			   // A null login or resource is left out along with its separator.
			   if (login != null) {
				   sb.Append(login);
				   sb.Append("@");
			   }
			   sb.Append(host);
			   if (resource != null) {
				   sb.Append("/");
				   sb.Append(resource);
			   }
			   return sb.ToString();
		   }

		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}
			// An id also equals a string with the same text, e.g. the string "a@b" equals new
			// XmppId("a", "b"); the comparison is ordinal and case-sensitive.
			if (obj is XmppId || obj is string) {
				return ToString().Equals(obj.ToString());
			} else {
				return false;
		    }
		}

		public static bool operator ==(XmppId one, XmppId two) {
			// The cast to object compares references, so these checks do not call this operator
			// again.
			if ((object)one == null) {
				return (object)two == null;
			} else {
				return one.Equals(two);
			}
		}

		public static bool operator ==(string one, XmppId two) {
			if ((object)two == null) {
				return one == null;
			} else {
				// A null string on the left gives false here, because Equals rejects null.
				return two.Equals(one);
			}
		}
		public static bool operator !=(string one, XmppId two)
		{
		  if ((object)two == null)
		  {
		    return one != null;
		  }
		  return !two.Equals(one);
		}

		public static bool operator !=(XmppId one, XmppId two) {
			if ((object)one == null) {
				return (object)two != null;
			} else {
				return !one.Equals(two);
		    }
		}

		public static implicit operator XmppId(string xmppstrid) {
			if (xmppstrid == null) {
				return null;
			} else {
				// Parsing runs on conversion, so assigning a malformed string throws
				// XmppIdFormatException.
				return new XmppId(xmppstrid);
		    }
		}

		public static implicit operator string(XmppId xmppid) {
			if (xmppid == null) {
				return null;
			} else {
				return xmppid.ToString();
			}
		}

     
    /// <summary>
    /// Builds the login by replacing each special character with a backslash and two hex digits: "a
    /// b@c" becomes "a\20b\40c". The server and resource are passed through unchanged.
    /// </summary>
    public static XmppId Escape(string user, string server, string resource)
    {
      StringBuilder escaped = new StringBuilder();
      int i = 0;
      foreach (char c in user) {
        switch (c) {
          case ' ':
            // A space is allowed only inside the name, so a leading or trailing space throws.
            if (i == 0 || i == user.Length - 1) {
              throw new XmppIdFormatException();
            }
            escaped.Append("\\20");
            break;
          case '"':
            escaped.Append("\\22");
            break;
          case '&':
            escaped.Append("\\26");
            break;
          case '\'':
            escaped.Append("\\27");
            break;
          case '/':
            escaped.Append("\\2f");
            break;
          case ':':
            escaped.Append("\\3a");
            break;
          case '<':
            escaped.Append("\\3c");
            break;
          case '>':
            escaped.Append("\\3e");
            break;
          case '@':
            escaped.Append("\\40");
            break;
          case '\\':
            escaped.Append("\\5c");
            break;
          default:
            escaped.Append(c);
            break;
        }
        ++i;
      }
       
      string newLogin = escaped.ToString();
      return new XmppId(newLogin, server, resource);
    }


    /// <summary>
    /// Turns "%" back into '@' and reverses what Escape writes, so "a\40b" gives "a@b" and
    /// "a\20b" gives "a b"; "\5c" goes last, so an escaped backslash is not read again.
    /// </summary>
    public string Unescape(string login)
    {
      if (login == null)
        return null;
      return login.Replace("%", "@").Replace("\\40", "@").Replace("\\20", " ").Replace("\\22", "\"").Replace("\\26", "&").Replace("\\27", "'")
        .Replace("\\2f", "/").Replace("\\3a", ":").Replace("\\3c", "<").Replace("\\3e", ">").Replace("\\5c", "\\");

    }

    }
}
