/*
 * Parses SSDP traffic and DHCP option bytes for Onvif device discovery. SsdpPacket turns either
 * header text (a start line plus Key: value lines) or an XML device description into start-line
 * fields and a header collection. SsdpNode wraps a packet and keeps a flat list of child nodes,
 * and MergeToParent decides which of two related nodes becomes the parent. SsdpTree keys nodes by
 * the uuid taken from USN, NT or UDN and merges each new node into the first related entry.
 * DhcpOption and Dhcpv6Option decode one code/length/data record from a byte buffer, and
 * DhcpPacketBase walks a buffer into such records and reads typed values from them in
 * network-to-host byte order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters;
using System.Text;
using System.Timers;
using System.Xml.Linq;
using System.Xml.Serialization;



namespace TORLEVO.Enterprise.OnvifClient
{
	/// <summary>
	/// Provides the discovery functionality defined by Onvif Discovery services.
	/// </summary>
	public partial class Discovery
	{
		/// <summary>
		/// Locates other Onvif services on the network as defined by the
		/// Onvif Discovery service specification.
		/// </summary>
		public partial class DeviceDiscovery : IDisposable
		{

			/// <summary>
			/// Parse SSDP packets from a device or sent out on the network.
			/// Packets come in two basic forms:
			/// 1. Request packets (beginning with M-SEARCH, NOTIFY);
			/// 2. Reply packets (beginning with HTTP/);
			/// Both forms have a series of simple header keyword:information pairs
			/// that are separated by '\r\n' and whose values may be
			/// split across multiple lines;
			/// </summary>
			public partial class SsdpPacket
			{
				/// <summary>
				/// The command of a request packet, like NOTIFY or M-SEARCH.
				/// </summary>
				public string HttpCommand { get; set; }
				/// <summary>
				/// The target of a request packet, like *.
				/// </summary>
				public string HttpTarget { get; set; }
				/// <summary>
				/// The protocol level of the packet, like HTTP/1.1.
				/// </summary>
				public string HttpLevel { get; set; }
				/// <summary>
				/// The status code of a reply packet, like 200.
				/// </summary>
				public int HttpStatusCode { get; set; }
				/// <summary>
				/// The status message of a reply packet, like OK.
				/// </summary>
				public string HttpStatusMessage { get; set; }

				/// <summary>
				/// Holds every parsed header; Count, Keys, both indexers, Equals and ToString all
				/// read through this collection.
				/// </summary>
				public SsdpHeaderCollection Headers { get; set; }

				public bool IsCommandPacket { get { return IsNotifyPacket || IsSearchPacket; } }
				/// <summary>
				/// Command names compare case-insensitively, so "notify" or "m-search" in the start
				/// line also match.
				/// </summary>
				public bool IsNotifyPacket { get { return !string.IsNullOrEmpty( HttpCommand ) && HttpCommand.Equals( "NOTIFY", StringComparison.OrdinalIgnoreCase ); } }
				public bool IsSearchPacket { get { return !string.IsNullOrEmpty( HttpCommand ) && HttpCommand.Equals( "M-SEARCH", StringComparison.OrdinalIgnoreCase ); } }

				/// <summary>
				/// A reply needs all three start-line parts set by Extend: a level starting with
				/// HTTP (ordinal, case-sensitive), a status code other than 0 and a non-empty
				/// message; "HTTP/1.1 200 OK" passes, while "HTTP/1.1 abc OK" leaves the code at 0
				/// and fails.
				/// </summary>
				public bool IsReplyPacket { get { return !string.IsNullOrEmpty( HttpLevel ) && HttpLevel.StartsWith( "HTTP" ) && HttpStatusCode != default( int ) && !string.IsNullOrEmpty( HttpStatusMessage ); } }
				/// <summary>
				/// True only when the status message is "xml" in any case; a null message compares
				/// unequal, so this is false for command packets.
				/// </summary>
				public bool IsXmlPacket { get { return string.Compare( HttpStatusMessage, "xml", StringComparison.OrdinalIgnoreCase ) == 0; } }
				/// <summary>
				/// Any one of the four kinds makes the packet valid; a packet whose start line
				/// matched none of them stays invalid even when it has headers.
				/// </summary>
				public bool IsValid { get { return IsNotifyPacket || IsReplyPacket || IsSearchPacket || IsXmlPacket; } }

				/// <summary>
				/// Text starting with '&lt;' is read as an XML device description and walked
				/// element by element. Container elements (root, device) are entered by replacing
				/// the string with their inner text, and other elements are removed once handled,
				/// until ExtractSubstring reports no more elements. Any other text is split into
				/// lines and handed to the header overload.
				/// </summary>
				public void Extend(string networkString)
				{
					if( networkString.StartsWith( "<", StringComparison.Ordinal ) )
					{
						// A pretty-printed copy used only in the error trace when the USN parts
						// are absent; parsing continues on the unformatted string.
						string raw = XmlUtilities.PrettyXml( 4, networkString );

						string header, element, opening, inside, closing;
						// urn and uuid are collected from deviceType and UDN inside the loop and
						// combined into USN after it.
						string uuid = string.Empty;
						string urn = string.Empty;
						while( !string.IsNullOrWhiteSpace( networkString ) )
						{
							if( XmlUtilities.ExtractSubstring(
							networkString, out header, out element, out opening,
							out inside, out closing ) == false )
							{
								// No XML left, exit...
								break;
							}

							// The xml declaration carries no data, so only its text is removed.
							if( element == "xml" )
							{
								networkString = networkString.Replace( closing, "" );
							}
							else if( element == "root" )
							{
								// Entering root or device: the loop continues on their inner text
								// alone, so any text after their closing tag is no longer parsed.
								networkString = inside;
							}
							else if( element == "specVersion" )
							{
								networkString = networkString.Replace( closing, "" ); // Not needed right now.
							}
							else if( element == "device" )
							{
								networkString = inside;
							}
							else if( element == "iconList" )
							{
								networkString = networkString.Replace( closing, "" ); // Not needed right now.
							}
							else if( element == "serviceList" )
							{
								networkString = networkString.Replace( closing, "" ); // Not needed right now.
							}
							else if( element == "deviceList" )
							{
								networkString = networkString.Replace( closing, "" ); // Not needed right now.
							}
							else if( element == "deviceType" )
							{
								// deviceType is also stored as ST and NT, so GetUrn, IsRootDevice
								// and the one-line trace can treat the description like a search
								// reply or notify.
								Headers.Add( "deviceType", inside );
								Headers.Add( "ST", inside );
								Headers.Add( "NT", inside );
								urn = inside;

								networkString = networkString.Replace( closing, "" );
							}
							else if( element == "UDN" )
							{
								// UDN is what GetUuid returns for XML packets, and it supplies the
								// second half of USN.
								Headers.Add( "UDN", inside );
								uuid = inside;

								networkString = networkString.Replace( closing, "" );
							}
							else
							{
								// Any other element becomes a header named after the element, with
								// its inner text as the value.
								Headers.Add( element, inside );

								networkString = networkString.Replace( closing, "" );
							}
						}

						// USN is urn::uuid when both are known, otherwise whichever one is
						// present; urn "urn:a:device:B:1" and uuid "uuid:42" give
						// "urn:a:device:B:1::uuid:42".
						if( !string.IsNullOrEmpty( urn ) || !string.IsNullOrEmpty( uuid ) )
						{
							string usn = urn;
							if( !string.IsNullOrEmpty( urn ) && !string.IsNullOrEmpty( uuid ) )
							{
								usn += "::";
							}
							usn += uuid;
							Headers.Add( "USN", usn );
							Headers.Add( "UrnUuid", usn );
						}
						else
						{
							Dbg.ErrorTrace( "USN parts missing from XML! urn=\"{0}\" uuid=\"{1}\"", urn, uuid );
							Dbg.ErrorTrace( "The XML=\n{0}", raw );

							// With neither part found, a fixed marker value is stored so USN and
							// UrnUuid are still present as headers.
							Headers.Add( "USN", "¿missing?" );
							Headers.Add( "UrnUuid", "¿missing?" );
						}
					}
					else
					{
						Dbg.ErrorTrace( "non-XML given to XML version of Extend." );
						// Empty entries are removed, so blank lines vanish and CRLF pairs do not
						// produce empty lines.
						Extend( networkString.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries ) );
					}
				}

				/// <summary>
				/// Collapses every run of CR, LF, tab and space into one space and trims the ends;
				/// "  a\r\n\tb  " becomes "a b". The same step joins folded continuation lines into
				/// one value.
				/// </summary>
				static string CleanupValue(string value)
				{
					return string.Join( " ",
						value.Split( new char[] { '\r', '\n', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries ) )
						.Trim();
				}
				/// <summary>
				/// Parses header-style packets: the first line decides the kind (HTTP reply,
				/// M-SEARCH or NOTIFY request, or XML redirected to the string overload), and the
				/// lines after it are Key: value headers. A null or empty array leaves the packet
				/// unchanged.
				/// </summary>
				public void Extend(string[] networkLines)
				{
					if( networkLines != null && networkLines.Length > 0 )
					{
						// The start line is split on single spaces; "HTTP/1.1 200 OK" gives level,
						// code and message, and "M-SEARCH * HTTP/1.1" gives command, target and
						// level.
						string[] toks = networkLines[ 0 ].Split( new char[] { ' ' } );
						// offset stays 0 when the first line is none of the known start lines, so
						// that line is then parsed as a header.
						int offset = 0;

						if( networkLines[ 0 ].StartsWith( "HTTP", StringComparison.OrdinalIgnoreCase ) )
						{
							offset = 1;
							HttpLevel = toks[ 0 ];
							int statusCode;
							if( toks.Length > 1 && int.TryParse( toks[ 1 ], out statusCode ) )
							{
								HttpStatusCode = statusCode;
							}
							// Words after the status code are joined with single spaces and
							// appended to any message already set; "HTTP/1.1 404 Not Found" yields
							// "Not Found".
							for( int I = 2; I < toks.Length; ++I )
							{
								if( !string.IsNullOrEmpty( HttpStatusMessage ) )
								{
									HttpStatusMessage += " ";
								}
								HttpStatusMessage += toks[ I ];
							}
						}
						else if( networkLines[ 0 ].StartsWith( "M-SEARCH", StringComparison.OrdinalIgnoreCase ) ||
						networkLines[ 0 ].StartsWith( "NOTIFY", StringComparison.OrdinalIgnoreCase ) )
						{
							offset = 1;
							HttpCommand = toks[ 0 ];
							if( toks.Length > 1 )
							{
								HttpTarget = toks[ 1 ];
							}
							if( toks.Length > 2 )
							{
								HttpLevel = toks[ 2 ];
							}
						}
						else if( networkLines[ 0 ].StartsWith( "<", StringComparison.Ordinal ) )
						{
							Dbg.ErrorTrace( "XML given to HEADER version of Extend." );
							// The lines are rejoined without separators, so the XML overload sees
							// one string.
							string raw = string.Join( "", networkLines );
							Extend( raw );
							return;
						}

						// Name of the last header seen; a continuation line that comes before any
						// header is appended under the empty-string key.
						string header = string.Empty;
						for( int lineIndex = offset; lineIndex < networkLines.Length; ++lineIndex )
						{
							if( !string.IsNullOrWhiteSpace( networkLines[ lineIndex ] ) )
							{
								// A line starting with whitespace continues the previous header's
								// value, and CleanupValue rejoins the two parts with one space.
								if( networkLines[ lineIndex ].TrimStart() != networkLines[ lineIndex ] )
								{
									Headers[ header ] = CleanupValue( Headers[ header ] + networkLines[ lineIndex ] );
								}
								else
								{
									string[] keyValue = networkLines[ lineIndex ].Split( new char[] { ':' }, 2 );
									// Lines with no colon or an empty key are traced and skipped;
									// header is left unchanged, so a following continuation line
									// still attaches to the last good header.
									if( keyValue.Length < 2 || string.IsNullOrWhiteSpace( keyValue[ 0 ] ) )
									{
										Dbg.ErrorTrace( "poorly formatted line: [{0}] '{1}'", lineIndex, networkLines[ lineIndex ] );
									}
									else
									{
										header = keyValue[ 0 ].Trim();
										// Assignment by key means a repeated header name keeps the
										// last value seen.
										Headers[ header ] = CleanupValue( keyValue[ 1 ] );
									}
								}
							}
						}
					}
				}

				public override int GetHashCode()
				{
					return base.GetHashCode();
				}
				/// <summary>
				/// Two packets are equal when they hold the same header keys with the same values,
				/// checked in both directions, and the same start-line fields; header order is not
				/// compared.
				/// </summary>
				public override bool Equals(object obj)
				{
					if( this == null && obj == null )
					{
						return true;
					}
					else if( this == null || obj == null )
					{
						return false;
					}
					else if( object.ReferenceEquals( this, obj ) )
					{
						return true;
					}
					else if( obj as SsdpPacket == null )
					{
						return false;
					}
					else
					{
						SsdpPacket that = obj as SsdpPacket;

						if( Keys.Count != that.Keys.Count )
						{
							return false;
						}

						foreach( var key in this.Keys )
						{
							if( this[ key ] != that[ key ] )
							{
								return false;
							}
						}
						foreach( var key in that.Keys )
						{
							if( this[ key ] != that[ key ] )
							{
								return false;
							}
						}

						return
							this.HttpCommand == that.HttpCommand &&
							this.HttpTarget == that.HttpTarget &&
							this.HttpLevel == that.HttpLevel &&
							this.HttpStatusCode == that.HttpStatusCode &&
							this.HttpStatusMessage == that.HttpStatusMessage;
					}
				}

				/// <summary>
				/// Count, Keys and both indexers delegate straight to Headers.
				/// </summary>
				public int Count { get { return Headers.Count; } }
				public System.Collections.ObjectModel.ReadOnlyCollection<string> Keys { get { return Headers.Keys; } }
				public string this[int index]
				{
					get { return Headers[ index ]; }
				}

				public string this[string key]
				{
					get { return Headers[ key ]; }
				}

				/// <summary>
				/// Rebuilds packet text: a start line chosen by kind, then one key:value line per
				/// header in Keys order with no space after the colon, then an empty line, each
				/// ended by Environment.NewLine. A 200 reply with ST set prints "HTTP/1.1 200 OK",
				/// "ST:upnp:rootdevice" and a blank line.
				/// </summary>
				public override string ToString()
				{
					string raw = string.Empty;

					// IsXmlPacket is checked first, so such packets print command, target and
					// level as a request does.
					if( this.IsXmlPacket )
					{
						raw = string.Format( "{1} {2} {3}{0}",
							Environment.NewLine,
							this.HttpCommand,
							this.HttpTarget,
							this.HttpLevel );
					}
					else if( this.IsCommandPacket )
					{
						raw = string.Format( "{1} {2} {3}{0}",
							Environment.NewLine,
							this.HttpCommand,
							this.HttpTarget,
							this.HttpLevel );
					}
					else if( this.IsReplyPacket )
					{
						raw = string.Format( "{1} {2} {3}{0}",
							Environment.NewLine,
							this.HttpLevel,
							this.HttpStatusCode,
							this.HttpStatusMessage );
					}
					else if( this.IsSearchPacket )
					{
						raw = string.Format( "{1} {2} {3}{0}",
							Environment.NewLine,
							this.HttpCommand,
							this.HttpTarget,
							this.HttpLevel );
					}
					else if( this.IsNotifyPacket )
					{
						raw = string.Format( "{1} {2} {3}{0}",
							Environment.NewLine,
							this.HttpCommand,
							this.HttpTarget,
							this.HttpLevel );
					}
					else
					{
						// A packet of no known kind prints a BOGUS line with all five start-line
						// fields for tracing.
						raw = string.Format( "BOGUS {1} {2} {3} {4} {5}{0}",
							Environment.NewLine,
							this.HttpCommand,
							this.HttpTarget,
							this.HttpLevel,
							this.HttpStatusCode,
							this.HttpStatusMessage );
					}

					foreach( string key in this.Headers.Keys )
					{
						raw += string.Format( "{1}:{2}{0}", Environment.NewLine, key, this.Headers[ key ] );
					}
					raw += Environment.NewLine;

					return raw;
				}
			}

			/// <summary>
			/// SsdpNode adds and merges the SsdpPackets into a full 
			/// tree of discovered devices; by determining what level
			/// of device a packet is for and using the service "tail"
			/// to id the node;
			/// </summary>
			public class SsdpNode : SsdpPacket
			{

				/// <summary>
				/// Kept flat by MakeMyChild: any children of an added node are moved up into this
				/// list, so nodes have empty Children lists at the time they are stored here.
				/// </summary>
				List<SsdpNode> _children = new List<SsdpNode>();

				protected SsdpNode(string[] networkLines)
					: base( networkLines )
				{
				}

				/// <summary>
				/// Builds a node from a packet. When the source is itself a node, each of its
				/// children is copied as a new node, skipping any equal to a child already present,
				/// and MakeMyChild then de-duplicates by URN and flattens, before the list is
				/// sorted by NT.
				/// </summary>
				public SsdpNode(SsdpPacket that)
					: base( that )
				{
					if( that as SsdpNode != null )
					{
						SsdpNode node = that as SsdpNode;
						Dbg.DebugTrace( "cloning all {0} children", node.Children.Count );
						foreach( var child in node.Children )
						{
							if( !Children.Any( ( X => X.Equals( child ) ) ) )
							{
								var item = new SsdpNode( child );
								MakeMyChild( item );
							}
						}
						SortChildren();
					}
				}

				/// <summary>
				/// Returns the uuid part used as the tree key: empty for searches, UDN for XML
				/// packets, and for notify or reply the part of USN (or of NT when USN is empty)
				/// before "::". "uuid:42::upnp:rootdevice" gives "uuid:42". A value with no "::" is
				/// kept whole, and spaces and double quotes are stripped.
				/// </summary>
				public static string GetUuid(SsdpPacket that)
				{
					string uuid_urn = string.Empty;
					if( that.IsSearchPacket )
					{
						// Cannot always get a valid UUID from XML... as 'type' is not 'uuid::xyz' but device-type:xyz ats:inverter sort of things.
					}
					else if( that.IsXmlPacket )
					{
						uuid_urn = that[ "UDN" ];
					}
					else if( that.IsNotifyPacket || that.IsReplyPacket )
					{
						// Get 'key1' for 'key1:key2'
						uuid_urn = that[ "USN" ];
						if( string.IsNullOrEmpty( uuid_urn ) )
						{
							uuid_urn = that[ "NT" ];
						}
						// colonColon must be above 0, so a value that begins with "::" is not cut.
						int colonColon = ( uuid_urn ?? "" ).IndexOf( "::" );
						if( colonColon > 0 )
						{
							uuid_urn = uuid_urn.Substring( 0, colonColon );
						}
					}
					// Normalised so the Replace calls below run on a non-null string.
					if( string.IsNullOrEmpty( uuid_urn ) )
					{
						uuid_urn = string.Empty;
					}
					return uuid_urn.Replace( " ", "" ).Replace( "\"", "" );
				}
				/// <summary>
				/// Counterpart of GetUuid for the type part: ST for searches, deviceType for XML,
				/// and the text after "::" in USN or NT for notify and reply;
				/// "uuid:42::upnp:rootdevice" gives "upnp:rootdevice". MakeMyChild compares
				/// children by this value.
				/// </summary>
				public static string GetUrn(SsdpPacket that)
				{
					string uuid_urn = string.Empty;
					if( that.IsSearchPacket )
					{
						// Cannot always get a valid UUID from XML... as 'type' is not 'uuid::xyz' but device-type:xyz ats:inverter sort of things.
						uuid_urn = that[ "ST" ];
					}
					else if( that.IsXmlPacket )
					{
						uuid_urn = that[ "deviceType" ];
					}
					else if( that.IsNotifyPacket || that.IsReplyPacket )
					{
						// Get 'key2' for 'key1:key2'
						uuid_urn = that[ "USN" ];
						if( string.IsNullOrEmpty( uuid_urn ) )
						{
							uuid_urn = that[ "NT" ];
						}
						int colonColon = ( uuid_urn ?? "" ).IndexOf( "::" );
						if( colonColon > 0 )
						{
							uuid_urn = uuid_urn.Substring( colonColon + 2 );
						}
					}
					return uuid_urn.Replace( " ", "" ).Replace( "\"", "" );
				}

				/// <summary>
				/// With oneLiner false this is the full packet text. Otherwise it is a short trace
				/// line such as "Notify: uuid:42", and searches show MAN without its quotes
				/// followed by ST.
				/// </summary>
				public virtual string ToString(bool oneLiner)
				{
					string raw = string.Empty;
					if( !oneLiner )
					{
						raw = base.ToString();
					}
					else if( this.IsSearchPacket )
					{
						string man = this[ "MAN" ];
						string st = this[ "ST" ];
						raw = string.Format( "{0}: {1}: {2}", "Search", man.Trim( new char[] { '"' } ), st );
					}
					else if( this.IsNotifyPacket )
					{
						raw = string.Format( "{0}: {1}", "Notify", GetUuid( this ) );
					}
					else if( this.IsReplyPacket )
					{
						raw = string.Format( "{0}: {1}", "Reply", GetUuid( this ) );
					}
					else
					{
						raw = string.Format( "{0}: {1}", "Bogus", GetUuid( this ) );
					}
					return raw;
				}

				/// <summary>
				/// True for a non-search packet whose NT starts with "uuid:", the announcement that
				/// names the device itself; MergeToParent ranks such nodes above root-device and
				/// other nodes.
				/// </summary>
				public bool IsAboveRootDevice
				{
					get
					{
						if( !IsSearchPacket )
						{
							return (this[ "NT" ] ?? "").StartsWith( "uuid:", StringComparison.Ordinal );
						}
						return false;
					}
				}
				/// <summary>
				/// NT equal to upnp:rootdevice (ordinal, case-sensitive) marks the second rank in
				/// MergeToParent.
				/// </summary>
				public bool IsRootDevice
				{
					get
					{
						if( !IsSearchPacket )
						{
							return "upnp:rootdevice".Equals( this[ "NT" ] ?? "" );
						}
						return false;
					}
				}
				/// <summary>
				/// True when NTS is ssdp:alive; search packets are never alive.
				/// </summary>
				public bool IsAlive
				{
					get
					{
						if( !IsSearchPacket )
						{
							return "ssdp:alive".Equals( this[ "NTS" ] ?? "" );
						}
						return false;
					}
				}

				/// <summary>
				/// Decides whether two packets describe the same thing and may be merged. Searches
				/// match only when Host (ignoring case), ST and MAN (exact) are all present and
				/// equal; notify or reply pairs match on GetUuid ignoring case; mixed kinds never
				/// match. Two notifies whose uuids are both empty therefore match each other.
				/// </summary>
				public bool IsThatRelated(SsdpPacket that)
				{
					if( that == null )
					{
						return false;
					}
					else if( ReferenceEquals( this, that ) )
					{
						return true;
					}
					else if( this.IsSearchPacket && that.IsSearchPacket )
					{
						if( this.Keys.Contains( "Host" ) &&
							that.Keys.Contains( "Host" ) &&
							this[ "Host" ].Equals( that[ "Host" ], StringComparison.OrdinalIgnoreCase )
							)
						{
							if( this.Keys.Contains( "ST" ) && that.Keys.Contains( "ST" ) &&
								this[ "ST" ].Equals( that[ "ST" ] ) )
							{
								if( this.Keys.Contains( "MAN" ) &&
									that.Keys.Contains( "MAN" ) &&
									this[ "MAN" ].Equals( that[ "MAN" ] ) )
								{
									return true;
								}
							}
						}
						return false;
					}
					else if( this.IsNotifyPacket && that.IsNotifyPacket )
					{
						return (SsdpNode.GetUuid( this ) ?? "").Equals( (SsdpNode.GetUuid( that ) ?? ""), StringComparison.OrdinalIgnoreCase );
					}
					else if( this.IsReplyPacket && that.IsReplyPacket )
					{
						return (SsdpNode.GetUuid( this ) ?? "").Equals( (SsdpNode.GetUuid( that ) ?? ""), StringComparison.OrdinalIgnoreCase );
					}
					else
					{
						return false;
					}
				}
				/// <summary>
				/// Used by SsdpTree with its dictionary keys: an empty key or a search packet never
				/// matches, so searches are not merged through this path.
				/// </summary>
				public bool IsThatRelated(string uuid)
				{
					if( string.IsNullOrEmpty( uuid ) )
					{
						return false;
					}
					else if( this.IsSearchPacket )
					{
						return false;
					}
					else
					{
						return (string.Compare( SsdpNode.GetUuid( this ), uuid, StringComparison.OrdinalIgnoreCase ) == 0);
					}
				}

				public List<SsdpNode> Children { get { return _children; } }

				/// <summary>
				/// Adds that unless a child with the same GetUrn already exists. Then, whether or
				/// not that was added, its own children are moved up into this node through
				/// recursion and cleared from that. For a node with children C1 and C2, C1 and C2
				/// become its siblings.
				/// </summary>
				private void MakeMyChild(SsdpNode that)
				{
					if( !Children.Any( ( X => GetUrn( X ).Equals( GetUrn( that ) ) ) ) )
					{
						Dbg.DebugTrace( "Adding child: {0}", that.ToString( true ) );
						Children.Add( that );
					}
					else
					{
						Dbg.WarningTrace( "Duplicate child: {0}", that.ToString( true ) );
						Dbg.WarningTrace( "Duplicate child!\n{0}", that.ToString() );
					}

					// The list is copied before Clear because the recursion reads from the copy
					// while that.Children is emptied.
					var cousins = new List<SsdpNode>( that.Children );
					that.Children.Clear();
					MakeMyChild( cousins ); // recursive
				}
				private void MakeMyChild(List<SsdpNode> childList)
				{
					foreach( var child in childList )
					{
						MakeMyChild( child ); // recursive
					}
				}
				/// <summary>
				/// Exchange sort by the NT header in ascending culture-sensitive order. Each
				/// position i is compared with every later j and swapped when larger, and x is
				/// updated to the value now at i. NT values "b","a" become "a","b".
				/// </summary>
				private void SortChildren()
				{
					if( Children != null && Children.Count > 0 )
					{
						for( int i = 0; i < Children.Count - 1; i++ )
						{
							string x = Children[ i ].Headers[ "NT" ];
							for( int j = i + 1; j < Children.Count; j++ )
							{
								string y = Children[ j ].Headers[ "NT" ];
								if( 0 < string.Compare( x, y ) )
								{
									SsdpNode tmp = Children[ i ];
									Children[ i ] = Children[ j ];
									Children[ j ] = tmp;
									x = y;
								}
							}
						}
					}
				}

				/// <summary>
				/// Combines two related packets and returns the node that should hold both;
				/// unrelated input throws AggregateException naming both uuids. For searches the
				/// lower ST becomes the parent. Otherwise a uuid-NT node outranks a root-device
				/// node, which outranks the rest; when both have the same rank, the second's
				/// children move to the first and the second node itself is dropped.
				/// </summary>
				public static SsdpNode MergeToParent(SsdpPacket first, SsdpPacket second)
				{
					// Nodes passed in are reused as they are, so their Children lists change
					// during the merge; plain packets are wrapped in new nodes.
					SsdpNode parent = (first as SsdpNode != null) ? (first as SsdpNode) : new SsdpNode( first );
					SsdpNode child = (second as SsdpNode != null) ? (second as SsdpNode) : new SsdpNode( second );

					if( parent.IsThatRelated( child ) == false )
					{
						throw new AggregateException(
							string.Format( "first and second not related" ),
								new ArgumentException( "first and second not related by 1st uuid: " + GetUuid( first ), "first" ),
								new ArgumentException( "first and second not related by 2nd uuid: " + GetUuid( second ), "second" )
							);
					}

					if( parent.IsSearchPacket && child.IsSearchPacket )
					{
						// Equal or greater ST makes the second packet the parent; ST "a" first and
						// "b" second keeps first as the parent.
						if( string.Compare( parent[ "ST" ], child[ "ST" ] ) < 0 )
						{
							parent.MakeMyChild( child );
							parent.SortChildren();
							return parent;
						}
						else
						{
							child.MakeMyChild( parent );
							child.SortChildren();
							return child;
						}
					}
					else if( parent.IsAboveRootDevice && child.IsAboveRootDevice )
					{
						// second child's children are moved to the first child's list
						Dbg.DebugTrace( "both are above root: {0}", SsdpNode.GetUuid( parent ) );
						var cousins = new List<SsdpNode>( child.Children );
						child.Children.Clear();
						parent.MakeMyChild( cousins );
						parent.SortChildren();
						return parent;
					}
					else if( parent.IsAboveRootDevice )
					{
						// parent is uuid-able, child is not, so add child to parent
						Dbg.DebugTrace( "1st is above root: {0}", SsdpNode.GetUuid( parent ) );
						parent.MakeMyChild( child );
						parent.SortChildren();
						return parent;
					}
					else if( child.IsAboveRootDevice )
					{
						// child is uuid-able, parent is not, so move parent to child
						Dbg.DebugTrace( "2nd is above root: {0}", SsdpNode.GetUuid( child ) );
						child.MakeMyChild( parent );
						child.SortChildren();
						return child;
					}
					else if( parent.IsRootDevice && child.IsRootDevice )
					{
						// second child's children are moved to the first child
						Dbg.DebugTrace( "both are root: {0}", SsdpNode.GetUuid( parent ) );
						var cousins = new List<SsdpNode>( child.Children );
						child.Children.Clear();
						parent.MakeMyChild( cousins );
						parent.SortChildren();
						return parent;
					}
					else if( parent.IsRootDevice )
					{
						// parent is root device, child is not, so add child to parent
						Dbg.DebugTrace( "1st is root: {0}", SsdpNode.GetUuid( parent ) );
						parent.MakeMyChild( child );
						parent.SortChildren();
						return parent;
					}
					else if( child.IsRootDevice )
					{
						// child is root device, parent is not, so move parent to child
						Dbg.DebugTrace( "2nd is root: {0}", SsdpNode.GetUuid( child ) );
						child.MakeMyChild( parent );
						child.SortChildren();
						return child;
					}
					else
					{
						Dbg.DebugTrace( "neither is root: {0}", SsdpNode.GetUuid( parent ) );
						// neither is special, so the merge is okay, but it is either a dupe child or ST to LOC match
						if( parent.Equals( child ) )
						{
							// need a copy
							var cousins = new List<SsdpNode>( child.Children );
							child.Children.Clear();
							parent.MakeMyChild( cousins );
						}
						else
						{
							// Different nodes of the same uuid: the second becomes a child, unless
							// a child with its URN is already present.
							parent.MakeMyChild( child );
						}

						parent.SortChildren();
						return parent;
					}
				}

			}
			/// <summary>
			/// A collection of SsdpNodes dictated by finding unique root devices 
			/// (uuid:) or invalid collection identifiers;
			/// </summary>
			public class SsdpTree : Dictionary<string,SsdpNode>
			{
				/// <summary>
				/// Merges the node into the first existing entry whose key it relates to by uuid,
				/// storing the merge result, which may be either node, back under that key. The
				/// early return means at most one entry is touched.
				/// </summary>
				public void AddNode(SsdpNode node)
				{
					foreach( string uuid in this.Keys )
					{
						if( node.IsThatRelated( uuid ) )
						{
							this[ uuid ] = SsdpNode.MergeToParent( this[ uuid ], node );
							return;
						}
					}
					// A node whose uuid is already a key is merged when related, else skipped.
					// Search packets always give the empty string as their uuid.
					string key = SsdpNode.GetUuid( node );
					// Search packets reach this point with key "", because IsThatRelated(string)
					// rejects them in the loop; a later search joins the stored one only if Host,
					// ST and MAN all match.
					if( ContainsKey( key ) )
					{
						if( this[ key ].IsThatRelated( node ) )
						{
							this[ key ] = SsdpNode.MergeToParent( this[ key ], node );
						}
						else
						{
							Dbg.WarningTrace( "Unrelated node with uuid '{0}' not added.", key );
						}
						return;
					}
					Add( key, node );
				}
				public void AddNode(SsdpPacket packet)
				{
					// Wraps the packet in a new node and files it by the rules above.
					AddNode( new SsdpNode( packet ) );
				}
			}

			/// <summary>
			/// A basic DHCP option from the client;
			/// </summary>
			public class DhcpOption
			{
				public byte code;	// option number
				public byte length;	// option length, the number of data bytes (excluding the code,length pair)
				public byte[] data; // an array of option length unsigned 8-bit integers;

				/// <summary>
				/// Bytes the option occupies in the buffer. Codes 0 (pad) and 255 (end) are single
				/// bytes in DHCP option encoding; any other code takes a code byte, a length byte
				/// and the data. Code 7 with length 4 spans 6 bytes.
				/// </summary>
				public int TotalLength
				{
					get
					{
						if( code == 0 || 255 == code )
						{
							return 1;
						}
						else
						{
							return 2 + length;
						}
					}
				}
				/// <summary>
				/// Reads the code at start and, except for pad and end, the length byte after it;
				/// positions outside the buffer leave code or length at 0. data is sliced from
				/// start + 2 for length bytes, which is 0 for pad and end.
				/// </summary>
				public DhcpOption(byte[] buffer, int start)
				{
					code = 0;
					length = 0;
					if( 0 <= start && start < buffer.Length )
					{
						code = buffer[ start ];
					}

					// alternately all DHCP packets can be terminated by setting 
					// the Options[0] field to 0xFF instead of the standard / specified DHCP Option Code 0x35.
					if( code != 0 && 255 != code )
					{
						if( 0 <= start && start + 1 < buffer.Length )
						{
							length = buffer[ start + 1 ];
						}
					}

					data = Utilities.Slice( buffer, start + 2, length );
				}

				/// <summary>
				/// Debug form "[code,length,hexbytes...]"; code 7 with data 0A 01 prints
				/// "[7,2,A,1]" because {0:X} drops leading zeros.
				/// </summary>
				public override string ToString()
				{
					string debug = "[";
					debug += string.Format( "{0}", code );
					if( 0 < length )
					{
						debug += string.Format( ",{0}", length );
						foreach( byte @byte in data )
						{
							debug += string.Format( ",{0:X}", @byte );
						}
					}
					debug += "]";
					return debug;
				}
			}

			/// <summary>
			/// Interprets DHCPv6 options, which use 2 byte codes and 2 byte lengths;
			/// </summary>
			public class Dhcpv6Option
			{
				public ushort code;	// option number (2 Bytes)
				public ushort length;	// option length, the number of data bytes (excluding the code,length pair) (2 Bytes)
				public byte[] data; // an array of option length unsigned 8-bit integers;

				/// <summary>
				/// Four header bytes (2-byte code, 2-byte length) plus data; codes 0 and 255 report
				/// 1, and ProcessIntoOptionsv6 raises every step to at least 2.
				/// </summary>
				public int TotalLength
				{
					get
					{
						if( code == 0 || 255 == code )
						{
							return 1;
						}
						else
						{
							return 4 + length;
						}
					}
				}
				/// <summary>
				/// Both fields are read as big-endian 16-bit values through ntoh: bytes 00 17 00 10
				/// give code 23 and length 16, with data sliced from start + 4. Code 0 skips
				/// reading the length.
				/// </summary>
				public Dhcpv6Option(byte[] buffer, int start)
				{
					code = 0;
					length = 0;
					if( 0 <= start && start + 1 < buffer.Length )
					{
						code = DhcpPacketBase.ntoh( BitConverter.ToUInt16( buffer, start ) );
					}

					if( code != 0 )
					{
						if( 0 <= start && start + 3 < buffer.Length )
						{
							length = DhcpPacketBase.ntoh( BitConverter.ToUInt16( buffer, start + 2 ) );
						}
					}

					data = Utilities.Slice( buffer, start + 4, length );
				}

				/// <summary>
				/// Same debug format as the v4 option.
				/// </summary>
				public override string ToString()
				{
					string debug = "[";
					debug += string.Format( "{0}", code );
					if( 0 < length )
					{
						debug += string.Format( ",{0}", length );
						foreach( byte @byte in data )
						{
							debug += string.Format( ",{0:X}", @byte );
						}
					}
					debug += "]";
					return debug;
				}
			}

			/// <summary>
			/// Base class for handling DHCPv6 and v4;
			/// </summary>
			public partial class DhcpPacketBase
			{
				/// <summary>
				/// Raw packet bytes as passed to the constructor; the array reference is stored,
				/// not copied.
				/// </summary>
				public byte[] data;
				public byte op;

				public uint xid;
				/// <summary>
				/// Parsed DHCPv4 options searched by FindOption and the GetOption overloads; vend6
				/// plays the same role for the v6 lookups.
				/// </summary>
				public List<DhcpOption> vend;
				public List<Dhcpv6Option> vend6;
				public byte[] slop;

				/// <summary>
				/// Only stores the buffer and creates empty option lists, and xid stays 0; no
				/// parsing happens here, so lookups return their defaults until the lists are
				/// filled.
				/// </summary>
				public DhcpPacketBase(byte[] buffer)
				{
					data = buffer;
					xid = default( uint );
					vend = new List<DhcpOption>();
					vend6 = new List<Dhcpv6Option>();
					slop = new byte[] { };
				}

				// https://docs.microsoft.com/en-us/dotnet/api/system.net.iipendpointstatistics.networktohostorder?view=netcore-3.1#System_Net_IPEndPointStatistics_NetworkToHostOrder_System_Int64_
				public static ushort ntoh(ushort v)
				{
					// The bits are reinterpreted as signed so IPAddress.NetworkToHostOrder can
					// swap them; on a little-endian host, big-endian bytes 01 02 read by
					// BitConverter as 0x0201 come back as 0x0102 (258).
					return (ushort)IPAddress.NetworkToHostOrder( (Int16)v );
				}
				public static uint ntoh(uint v)
				{
					// Same conversion for 32 bits; bytes 00 00 01 00 give 256 on any host.
					return (uint)IPAddress.NetworkToHostOrder( (Int32)v );
				}

				protected static List<DhcpOption> ProcessIntoOptions(byte[] buffer)
				{
					// Parses the whole buffer as an option sequence.
					return ProcessIntoOptions( buffer, 0, buffer.Length );
				}

				/// <summary>
				/// Walks options from start until length bytes are consumed, the buffer ends, or an
				/// end option (255) is met; the end option itself is included in the result. Each
				/// step advances by TotalLength (at least 1), so bytes 00 07 02 0A 01 FF give pad,
				/// option 7 with two data bytes, and end.
				/// </summary>
				protected static List<DhcpOption> ProcessIntoOptions(byte[] buffer, int start, int length)
				{
					List<DhcpOption> retval = new List<DhcpOption>();

					int offset = 0;
					while( offset < length && start + offset < buffer.Length )
					{
						DhcpOption item = new DhcpOption( buffer, start + offset );
						retval.Add( item );
						offset += Math.Max( 1, item.TotalLength );
						if( 255 == item.code )
						{
							break; // end marker.
						}
						else if( item.code != 0 )
						{
							Dbg.DebugTrace( "OPT: {0}", item );
						}
					}

					return retval;
				}

				/// <summary>
				/// Returns the first option with the code, or null; FindOptions returns all matches
				/// in buffer order as a read-only list.
				/// </summary>
				public DhcpOption FindOption(int code)
				{
					DhcpOption value = null;
					foreach( var item in vend )
					{
						if( item.code == code )
						{
							value = item;
							break;
						}
					}
					return value;
				}
				public ReadOnlyCollection<DhcpOption> FindOptions(int code)
				{
					var list = new List<DhcpOption>();
					foreach( var item in vend )
					{
						if( item.code == code )
						{
							list.Add( item );
						}
					}
					return list.AsReadOnly();
				}
				/// <summary>
				/// Boolean options need exactly one data byte, and any non-zero byte is true; a
				/// missing or wrongly sized option returns defaultValue.
				/// </summary>
				public bool GetOption(int code, bool defaultValue)
				{
					DhcpOption value = FindOption( code );
					if( value == null || value.data == null || value.data.Length < 1 || 1 < value.data.Length )
					{
						return defaultValue;
					}
					return (value.data[ 0 ] != 0);
				}
				public byte GetOption(int code, byte defaultValue)
				{
					DhcpOption value = FindOption( code );
					if( value == null || value.data == null || value.data.Length < 1 || 1 < value.data.Length )
					{
						return defaultValue;
					}
					return value.data[ 0 ];
				}
				/// <summary>
				/// Accepts 2 to 4 data bytes but reads only the first two as a big-endian value;
				/// data 01 F4 gives 500.
				/// </summary>
				public ushort GetOption(int code, ushort defaultValue)
				{
					DhcpOption value = FindOption( code );
					if( value == null || value.data == null || value.data.Length < 2 || 4 < value.data.Length )
					{
						return defaultValue;
					}
					return ntoh( BitConverter.ToUInt16( value.data, 0 ) );
				}
				/// <summary>
				/// Needs exactly 4 data bytes, read as a big-endian value.
				/// </summary>
				public uint GetOption(int code, uint defaultValue)
				{
					DhcpOption value = FindOption( code );
					if( value == null || value.data == null || value.data.Length < 4 || 4 < value.data.Length )
					{
						return defaultValue;
					}
					return ntoh( BitConverter.ToUInt32( value.data, 0 ) );
				}
				/// <summary>
				/// Only a missing option returns defaultValue; the data is decoded as ASCII
				/// whatever its length.
				/// </summary>
				public string GetOption(int code, string defaultValue)
				{
					DhcpOption value = FindOption( code );
					if( value == null )
					{
						return defaultValue;
					}
					return Encoding.ASCII.GetString( value.data );
				}
				/// <summary>
				/// 4 or 16 data bytes build an IPv4 or IPv6 address; any other size returns
				/// defaultValue.
				/// </summary>
				public IPAddress GetOption(int code, IPAddress defaultValue)
				{
					DhcpOption value = FindOption( code );
					if( value == null || value.data == null || ( value.data.Length != 4 && value.data.Length != 16 ) )
					{
						return defaultValue;
					}
					return new IPAddress( value.data );
				}
				/// <summary>
				/// Returns the option's own data array, not a copy.
				/// </summary>
				public byte[] GetOption(int code, byte[] defaultValue)
				{
					DhcpOption value = FindOption( code );
					if( value == null )
					{
						return defaultValue;
					}
					return value.data;
				}

				protected static List<Dhcpv6Option> ProcessIntoOptionsv6(byte[] buffer)
				{
					return ProcessIntoOptionsv6( buffer, 0, buffer.Length );
				}

				/// <summary>
				/// Same walk as the v4 version but with the DHCPv6 layout and no end marker: only
				/// length and the end of the buffer stop it, and each step is at least 2 bytes. For
				/// code 255 the length is still read, yet TotalLength reports 1, so the walk moves
				/// on by 2.
				/// </summary>
				protected static List<Dhcpv6Option> ProcessIntoOptionsv6(byte[] buffer, int start, int length)
				{
					List<Dhcpv6Option> retval = new List<Dhcpv6Option>();

					int offset = 0;
					while( offset < length && start + offset < buffer.Length )
					{
						Dhcpv6Option item = new Dhcpv6Option( buffer, start + offset );
						retval.Add( item );
						offset += Math.Max( 2, item.TotalLength );
						if( item.code != 0 )
						{
							Dbg.DebugTrace( "OPT: {0}", item );
						}
					}

					return retval;
				}

				/// <summary>
				/// v6 counterparts of FindOption, FindOptions and the typed getters; they read
				/// vend6 and apply the same size rules as the v4 getters.
				/// </summary>
				public Dhcpv6Option FindOptionv6(int code)
				{
					Dhcpv6Option value = null;
					foreach( var item in vend6 )
					{
						if( item.code == code )
						{
							value = item;
							break;
						}
					}
					return value;
				}
				public ReadOnlyCollection<Dhcpv6Option> FindOptionsv6(int code)
				{
					var list = new List<Dhcpv6Option>();
					foreach( var item in vend6 )
					{
						if( item.code == code )
						{
							list.Add( item );
						}
					}
					return list.AsReadOnly();
				}
				public bool GetOptionv6(int code, bool defaultValue)
				{
					Dhcpv6Option value = FindOptionv6( code );
					if( value == null || value.data == null || value.data.Length < 1 || 1 < value.data.Length )
					{
						return defaultValue;
					}
					return (value.data[ 0 ] != 0);
				}
				public byte GetOptionv6(int code, byte defaultValue)
				{
					Dhcpv6Option value = FindOptionv6( code );
					if( value == null || value.data == null || value.data.Length < 1 || 1 < value.data.Length )
					{
						return defaultValue;
					}
					return value.data[ 0 ];
				}
				public ushort GetOptionv6(int code, ushort defaultValue)
				{
					Dhcpv6Option value = FindOptionv6( code );
					if( value == null || value.data == null || value.data.Length < 2 || 4 < value.data.Length )
					{
						return defaultValue;
					}
					return ntoh( BitConverter.ToUInt16( value.data, 0 ) );
				}
				public uint GetOptionv6(int code, uint defaultValue)
				{
					Dhcpv6Option value = FindOptionv6( code );
					if( value == null || value.data == null || value.data.Length < 4 || 4 < value.data.Length )
					{
						return defaultValue;
					}
					return ntoh( BitConverter.ToUInt32( value.data, 0 ) );
				}
				/// <summary>
				/// Unlike the v4 string getter, the data is decoded as UTF-8.
				/// </summary>
				public string GetOptionv6(int code, string defaultValue)
				{
					Dhcpv6Option value = FindOptionv6( code );
					if( value == null )
					{
						return defaultValue;
					}
					return Encoding.UTF8.GetString( value.data );
				}
			}
		}

	}
}
