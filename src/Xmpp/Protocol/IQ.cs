/*
 * Builds outgoing XMPP IQ stanzas as raw strings and reads incoming IQ elements into typed
 * results. The static builders concatenate markup with StringBuilder, passing user-supplied text
 * through EscapeXml. Most builders stamp a fixed id ('edit1', 'reg2', 'unreg1', 'remove1', 'vc2'),
 * and IQResponse.GetResponseType matches a reply's id against those same literals to decide what
 * the reply answers. Changing an id in a builder therefore requires the matching case in
 * GetResponseType to change with it. Transfer groups the stanzas and parsing used when a peer
 * offers a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace Xmpp.Protocol
{
	public class IQ : Packet
	{
		#region Static Methodes
		#region Get-Packets
		public IQ()
		{
		}

		// get the register packet for a transport
		internal static string GetRegistrationPacket(XmppId XID, GatewayType gateway)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("<iq type='get' ");
			sb.Append("from='"+ XID +"' ");
			switch (gateway)
			{
				case GatewayType.WindowsLive:
					sb.Append("to='msn." + XID.Host + "'");
					break;
				case GatewayType.Yahoo:
					sb.Append("to='yahoo." + XID.Host + "'");
					break;
				case GatewayType.Google:
					sb.Append("to='gtalk." + XID.Host + "'");
					break;
				case GatewayType.Skype:
					sb.Append("to='skype." + XID.Host + "'");
					break;
				case GatewayType.AIM:
					sb.Append("to='aim." + XID.Host + "'");
					break;
				case GatewayType.Icq:
					sb.Append("to='icq." + XID.Host + "'");
					break;
				case GatewayType.VSip:
					sb.Append("to='vsip." + XID.Host + "'");
					break;
				case GatewayType.Facebook:
					sb.Append("to='facebook."+XID.Host+"'");
					break;
			}

			// The leading space separates the id from the 'to' attribute, which ends without one.
			sb.Append(" id='edit1'>");
			sb.Append("<query xmlns='jabber:iq:register'/>");
			sb.Append("</iq>");
			return sb.ToString();
		}

		// get the packet requesting the roster
		internal static string GetRosterPacket(XmppId From)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<iq type=\"get\" id=\"roster1\" ");
			sb.Append("><query xmlns=\"jabber:iq:roster\"></query></iq>");
			return sb.ToString();
		}

		// get the packet to register a transport with a username and password
		internal static string GetRegisterServicePacket(XmppId XID, string userName, string password, GatewayType gateway)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<iq type='set'");
			sb.Append(" from='" + XID.ToString() + "' ");
			switch (gateway)
			{
				case GatewayType.WindowsLive:
					sb.Append("to='msn." + XID.Host + "'");
					break;
				case GatewayType.Yahoo:
					sb.Append("to='yahoo." + XID.Host + "'");
					break;
				case GatewayType.Google:
					sb.Append("to='gtalk." + XID.Host + "'");
					break;
				case GatewayType.Skype:
					sb.Append("to='skype." + XID.Host + "'");
					break;
				case GatewayType.AIM:
					sb.Append("to='aim." + XID.Host + "'");
					break;
				case GatewayType.Icq:
					sb.Append("to='icq."+XID.Host+"'");
					break;
				case GatewayType.VSip:
					sb.Append("to='vsip." + XID.Host + "'");
					break;
				case GatewayType.Facebook:
					sb.Append("to='facebook." + XID.Host + "'");
					break;
			}

			sb.Append(" id='reg2'>");
			sb.Append("<query xmlns='jabber:iq:register'>");
			// Escaping keeps characters such as '<' or '&' in a user name or password from
			// breaking the stanza; "a&b" becomes "a&amp;b".
			sb.Append("<username>" + EscapeXml(userName) + "</username>");
			sb.Append("<password>" + EscapeXml(password) + "</password>");
			sb.Append("</query>");
			sb.Append("</iq>");
			return sb.ToString();
		}

		// get the packet to unregister a transport
		internal static string GetUnregisterServicePacket(XmppId XID, GatewayType gateway)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<iq type='set'");
			sb.Append(" from='" + XID.ToString() + "' ");
			switch (gateway)
			{
				case GatewayType.WindowsLive:
					sb.Append("to='msn." + XID.Host + "'");
					break;
				case GatewayType.Yahoo:			
					sb.Append("to='yahoo." + XID.Host + "'");
					break;
				case GatewayType.Google:
					sb.Append("to='gtalk." + XID.Host + "'");
					break;
				case GatewayType.Skype:
					sb.Append("to='skype." + XID.Host + "'");
					break;
				case GatewayType.AIM:
					sb.Append("to='aim." + XID.Host + "'");
					break;
				case GatewayType.Icq:
					sb.Append("to='icq." + XID.Host + "'");
					break;
				case GatewayType.VSip:
					sb.Append("to='vsip." + XID.Host + "'");
					break;
				case GatewayType.Facebook:
					sb.Append("to='facebook." + XID.Host + "'");
					break;
			}			
			sb.Append(" id='unreg1'>");
			sb.Append("<query xmlns='jabber:iq:register'>");
			sb.Append("<remove/>");
			sb.Append("</query>");
			sb.Append("</iq>");
			return sb.ToString();
		}

		// get the packet to Delete a contact
		internal static string GetDeleteContactPacket(XmppId XID, XmppId xidContactToDelete)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<iq type='set'");
			sb.Append(" from='" + XID.ToString() + "'");
            sb.Append(" id='remove1'>");
			sb.Append("<query xmlns='jabber:iq:roster'>");
			sb.Append("<item jid='" + EscapeXml(xidContactToDelete.ToString()) + "'");
			sb.Append(" subscription='remove'/>");
			sb.Append("</query>");
			sb.Append("</iq>");
			return sb.ToString();
		}

		// get the packet to gget a vcard for a JID
		internal static string GetContactVCardPacket(XmppId from, XmppId to)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("<iq ");
            sb.Append("to='" + to.ToString() + "' ");
            sb.Append("type='get' ");
            sb.Append("id='vc2'>");
			sb.Append("<vCard xmlns='vcard-temp' />");
			sb.Append("</iq>");
			return sb.ToString();
		}
		#endregion // Get-Packtes

		#region Helper
		// escapes a value for use in XML text or attribute content
		private static string EscapeXml(object value)
		{
			return value == null ? null : SecurityElement.Escape(value.ToString());
		}

		// parse roster list
		internal static List<RosterItem> Parse(XElement node, XDocument doc)
		{
			List<RosterItem> rl = new List<RosterItem>();

			if (node != null && node.HasElements == true)
			{
				RosterItem rosterItem;
				foreach (XElement xe in node.Elements())
				{
					rosterItem = new RosterItem(xe);
					rl.Add(rosterItem);
				}
			}
			return rl;
		}

		/// <summary>
		/// parse the registration response packet
		/// </summary>
		/// <param name="node">xelement of the package</param>
		/// <returns></returns>
		internal static XmppGatewayInfo ParseRegistrationReceive(XElement node)
		{
			// Empty strings are the defaults, so a reply that lacks either field still gives
			// non-null values.
			string userName = "";
			string password = "";

			if (node != null && node.HasElements)
			{
				foreach (XElement xe in node.Elements())
				{
					// Matching uses only the local name, so the namespace on the fields does not
					// matter. A repeated field overwrites the earlier value, and an 'instruction'
					// element or any other element is skipped.
					switch (xe.Name.LocalName)
					{
						case "instruction":
							break;
						case "username":
							userName = xe.Value;
							break;
						case "password":
							password = xe.Value;
							break;
					}
				}
			}

			return new XmppGatewayInfo() { UserName = userName, Password = password };
		}

		// adds a contact to the roster list
		internal static string GetRosterAddPacket(XmppId xmppId, XmppId XID)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("<iq type=\"set\"");
			sb.Append("><query xmlns=\"jabber:iq:roster\"><item jid=\"");
			
			sb.Append(XID.ToString());
			
			sb.Append("\"></item></query></iq>");
			return sb.ToString();
		}

		// creates a packet to set a vCard for a JID
		internal static string SetVCardPacket(VCard vCard)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("<iq from='"+vCard.XID.ToString()+"' ");
			sb.Append("type='set' ");
			sb.Append("id='vc1'>");
			sb.Append("<vCard xmlns='vcard-temp'>");
            if (vCard.Birthday != null)
            {
                sb.Append("<BDAY>" + EscapeXml(vCard.Birthday) + "</BDAY>");
            }
            if (vCard.NickName != null)
            {
                sb.Append("<NICKNAME>" + EscapeXml(vCard.NickName) + "</NICKNAME>");
            }
            if (vCard.Email != null)
            {
                sb.Append("<EMAIL>" + EscapeXml(vCard.Email) + "</EMAIL>");
            }
            // The photo block depends only on PhotoB64; a null PhotoType still writes an empty
            // TYPE element.
            if (vCard.PhotoB64 != null)
            {
                sb.Append("<PHOTO>");
					sb.Append("<TYPE>"+ EscapeXml(vCard.PhotoType) + "</TYPE>");
					sb.Append("<BINVAL>");
					sb.Append(EscapeXml(vCard.PhotoB64));
					sb.Append("</BINVAL>");
				sb.Append("</PHOTO>");
            }
			sb.Append("</vCard>");
			sb.Append("</iq>");
			return sb.ToString();
		}

		// get the session establishment packet
		internal static string GetSessionPacket()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("<iq type='set'>");
			sb.Append("<session xmlns='urn:ietf:params:xml:ns:xmpp-session'/>");
			sb.Append("</iq>");
			return sb.ToString();
		}
		#endregion
		#endregion

		#region IQResponse Class
		/// <summary>
		/// Reads an incoming IQ element once in the constructor, keeping its attributes, the query
		/// namespace, a vCard flag, an error code and any type implied by a child element.
		/// GetResponseType then classifies the reply from those values.
		/// </summary>
		internal class IQResponse
		{
			public enum ResponseType
			{
				Unknown = 0,
				ValidCredentialsResponse = 1,
				InvalidCredentialsResponse = 2,
				RemoveResponse = 3,
				Roster = 4,
				Register = 5,
				RegisterDenied = 6,
				Unregister = 7,
				UnregisterAccountRequired = 8,
				VCard = 9,
				RegistrationGet = 10,
				FileIncoming = 11,
				Bind = 12,
				Session = 13,
				TryLater = 14
			}

			private string type;
			private string id;
			private string to;
			private string from;
			private string xmlns;
			private string errorCode;
			private bool isvCard;
			private ResponseType respType;

			public string Type { get { return type; } }
			public string Id { get { return id; } }
			public string To { get { return to; } }
			public string From { get { return from; } }
			public string XmlNS { get { return xmlns; } }
			public string ErrorCode { get { return errorCode; } }
			public bool IsVCard { get { return isvCard; } }

			/// <summary>
			/// Attribute names are compared through XName.ToString(), which gives
			/// "{namespace}local" for qualified names, so only unqualified type, id, to and from
			/// attributes are picked up.
			/// </summary>
			public IQResponse(XElement node)
			{
				// Get attributes of IQ
				if (node != null && node.HasAttributes)
				{
					foreach (XAttribute xa in node.Attributes())
					{
						switch (xa.Name.ToString())
						{
							case "type":
								type = xa.Value;
								break;
							case "id":
								id = xa.Value;
								break;
							case "to":
								to = xa.Value;
								break;
							case "from":
								from = xa.Value;
								break;
						}
					}
				}

				if (node.HasElements == true)
				{
					foreach (XElement xe in node.Elements())
					{
						// Children are visited in order, so if several children set respType, the
						// last one wins.
						switch (xe.Name.LocalName)
						{
							case "query":
								if (xe.HasAttributes == true)
								{
									foreach (XAttribute xa in xe.Attributes())
									{
										switch (xa.Name.ToString())
										{
											// A default namespace declaration such as
											// xmlns='jabber:iq:roster' appears as an attribute
											// named "xmlns", which is how the query's namespace is
											// recorded here.
											case "xmlns":
												xmlns = xa.Value;
												break;
										}
									}
								}
								break;
							case "vCard":
								isvCard = true;
								break;
							case "session":
								respType = ResponseType.Session;
								break;
							case "bind":
								respType = ResponseType.Bind;
								break;
							case "si":
								respType = ResponseType.FileIncoming;
								break;
							// An 'x' child is recorded as the roster namespace, so GetResponseType
							// reports Roster when the id does not match a known case.
							case "x":
								xmlns = "jabber:iq:roster";
								break;
							case "error":
								if (xe.HasAttributes == true)
								{
									foreach (XAttribute xa in xe.Attributes())
									{
										switch (xa.Name.ToString())
										{
											case "code":
												errorCode = xa.Value;
												break;
										}
									}
								}
								break;

							default:
								break;

						}
					}
				}
			}

			/// <summary>
			/// Child-derived types (file offer, bind, session) take priority over the id. Otherwise
			/// the id selects the case, and the roster namespace is the final fallback before
			/// Unknown.
			/// </summary>
			public ResponseType GetResponseType()
			{
				switch (respType)
				{
					case ResponseType.FileIncoming:
						return ResponseType.FileIncoming;
					case ResponseType.Bind:
						return ResponseType.Bind;
					case ResponseType.Session:
						return ResponseType.Session;
					default:
						break;
				}

				switch (id)
				{
					// For id "auth", an error with code "500" returns Unknown, any other error
					// code returns InvalidCredentialsResponse, and a non-error reply returns
					// ValidCredentialsResponse.
					case "auth":
						if (type.Equals("error"))
						{
							if ("500".Equals(errorCode))
								return ResponseType.Unknown;
							else
								return ResponseType.InvalidCredentialsResponse;
						}
						return ResponseType.ValidCredentialsResponse;
					// Only an error with code "503" becomes TryLater; any other reply with this id
					// falls through to Unknown.
					case "XmppBind":
						if (type.Equals("error") && "503".Equals(errorCode))
							return ResponseType.TryLater;
						break;
					case "XmppSession":
						return ResponseType.Session;
					case "remove1":
						return ResponseType.RemoveResponse;
					case "reg2":
						if (type.Equals("error"))
							return ResponseType.RegisterDenied;
						else
							return ResponseType.Register;
					case "unreg1":
						if (type.Equals("error"))
							return ResponseType.UnregisterAccountRequired;
						else
							return ResponseType.Unregister;
					case "vc2":
						return ResponseType.VCard;
					case "edit1":
						return ResponseType.RegistrationGet;
					case "si":
						return ResponseType.FileIncoming;
					// An unknown id with the roster namespace, such as a roster item sent to the
					// client, still counts as Roster.
					default:
						if(xmlns != null && xmlns.Equals("jabber:iq:roster"))
							return ResponseType.Roster;
						break;
				}
				
				return ResponseType.Unknown; 
			}


		} // -- IQResponse Class
		#endregion

		#region Transfer Class
		internal class Transfer
		{
			/// <summary>
			/// Turns down a file offer with an error IQ that has code 403 and the text Declined.
			/// Reusing the offer's id lets the sender match the refusal to its request; with no id,
			/// a fixed one is used instead.
			/// </summary>
			internal static string Rejection(XmppId fromXID, XmppId toXID, string id)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("<iq from='");
				sb.Append(fromXID.ToString());
				sb.Append("' type='");
				sb.Append("error");
				sb.Append("' to='");				
				sb.Append(EscapeXml(toXID));
				sb.Append("' id='");
				if (id != null)
				{
					sb.Append(EscapeXml(id));
				}
				else
				{
					sb.Append("fileTransfer_1");
				}
				sb.Append("'>");
				sb.Append("<error code='403' >Declined</error>");
				sb.Append("</iq>");

				return sb.ToString();
			}

			// parse file transfer info
			internal static XmppFileInfo Parse(XElement node)
			{
				XmppFileInfo xfi = new XmppFileInfo();
					
				if (node != null && node.HasElements == true)
				{
					foreach (XElement xe in node.Elements())
					{
						switch (xe.Name.LocalName)
						{
							case "file":
								foreach (XAttribute xa in xe.Attributes())
								{
									switch (xa.Name.ToString())
									{
										case "size":
											// A size that long.Parse cannot read, such as "abc" or
											// a value beyond the range of long, is ignored, and
											// FileSize keeps its prior value.
											try
											{
												xfi.FileSize = long.Parse(xa.Value);
											}
											catch
											{
												// nothing here..
											}
											break;
										case "name":
											xfi.FileName = xa.Value;
											break;
									}
								}	
								break;
						}
					}
				}
				return xfi;
			}

			internal static string Send(XmppId fromXID, XmppId toXID, string fileName, string fileSize)
			{				
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("<iq from='");
				sb.Append(fromXID.ToString());
				sb.Append("' id='transfer_1' ");
				sb.Append("to='");
				sb.Append(toXID.ToString());
				sb.Append("' type='set'>");
				sb.Append("<open sid='dv917fb4'");
				sb.Append(" block-size='4096'");
				sb.Append(" xmlns='http://jabber.org/protocol/ibb'/>");
				sb.Append("</iq>");
				return sb.ToString();
			
			}
		}
		#endregion // Transfer
	} // -- class IQ
}
