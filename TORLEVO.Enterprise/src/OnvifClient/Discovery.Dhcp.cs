/*
 * Parses captured DHCPv4 and DHCPv6 packets from raw byte buffers into header fields and option
 * lists, and groups them into transactions by transaction ID. Dhcpv4Packet reads the fixed BOOTP
 * header by offset, then the option area, and, when option 52 asks for it, the sname and file
 * fields. Dhcpv6Packet reads a 4-byte header followed by a flat option list. Typed properties on
 * each packet look up one option by code and fall back to a default when it is absent; nested
 * DHCPv6 structures are parsed anew on every read. DhcpTransaction and Dhcpv6Transaction keep one
 * transaction's packets sorted by message type, and the two collection classes route each packet
 * to the transaction with a matching ID or start a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;

//
//
//  DISCOVERY.CS
//
//  LIBRARY CODE FOR SUPPORTING NETWORK DISCOVERY OF ONVIF DEVICE
//

#pragma warning disable 1591

namespace TORLEVO.Enterprise.OnvifClient
{
    /// <summary>
    /// Class responsible for all networking discovery associated with
    /// watching local interface traffic
    /// </summary>
    public partial class Discovery
      {
        #region ENUMS
        /// <summary>
        /// No explicit values are given, so members number from 0 in declaration order, with
        /// Unknown as 0.
        /// </summary>
        public enum DiscoveryProtocol
        {
            Unknown,
            Scanport,
            WsDiscovery,
            Onvif,
            Messoa,
            Mango,
            Ndp,
            Arp,
            Ssdp,
            Dhcp,
            Dns,
            Slp,
            ICMP
        };

        /// <summary>
        /// Members number from 0 in declaration order, so Unknown is 0 and a zeroed value reads as
        /// Unknown.
        /// </summary>
        public enum DiscoveryMessage
        {
            Unknown,
            Hello,
            Bye,
            Probe,
            ProbeMatch,
            Resolve,
            ResolveMatch,
            Fault,
            Arp,
            Ndp_NS,		// Neighbor Solicitation
            Ndp_NA,		// Neighbor Advertisement
        }

        /// <summary>
        /// Explicit values keep False and True at 0 and 1, so they line up with integer booleans,
        /// and put Unknown at 2 outside that pair.
        /// </summary>
        public enum BooleanFlag
        {
            False = 0,
            True = 1,
            Unknown = 2
        }

        public enum WsDiscoveryProbeStyle
        {
            CriteriaEmpty,
            CriteriaTime,
            CriteriaDevprofDevice,
            CriteriaOnvifDevice,
            CriteriaOnvifNetworkVideoTransmitter
        }
        #endregion

        #region  CLASS == DeviceDiscovery ==
        public partial class DeviceDiscovery : IDisposable
        {
            #region  CLASS == DhcpPacketBase ==
            public partial class DhcpPacketBase
            {
                #region METHODS
                /// <summary>
                /// Looks up the DHCPv6 option with this code and builds an IPAddress from its
                /// payload. The IPAddress constructor accepts only 4- or 16-byte arrays and throws
                /// ArgumentException for any other length, so a malformed payload surfaces as an
                /// exception rather than as the default.
                /// </summary>
                public IPAddress GetOptionv6( int code, IPAddress defaultValue )
                {
                  Dhcpv6Option o = FindOptionv6( code );
                  if (o == null)
                      return defaultValue;
                  return new IPAddress( o.data );
                }

                /// <summary>
                /// Returns the option payload, or defaultValue when the option is absent; the
                /// Dhcpv6Packet properties pass null, so an absent option shows up as null.
                /// </summary>
                public byte [] GetOptionv6( int code, byte [] defaultValue )
                {
                  Dhcpv6Option o = FindOptionv6( code );
                  if (o == null)
                      return defaultValue;
                  return o.data;
                }

                #endregion
            }
            #endregion

            #region  CLASS == Dhcpv4Packet ==
            /// <summary>
            /// Decodes a BOOTP/DHCPv4 message by fixed offsets into the public fields, then the
            /// options into vend; the op, xid, vend and slop members it assigns are declared in
            /// DhcpPacketBase.
            /// </summary>
            public class Dhcpv4Packet : DhcpPacketBase
            {
                #region PUBLIC fields
                /// <summary>
                /// Hardware type, hardware address length and relay hop count are the three single
                /// bytes at offsets 1 to 3, right after op.
                /// </summary>
                public byte         htype;
                public byte         hlen;
                public byte         hops;
                /// <summary>
                /// Read from offset 8 and passed through ntoh.
                /// </summary>
                public UInt16       secs;
                public UInt16       unused;
                /// <summary>
                /// Client, your, server and relay-agent IPv4 addresses, read as four 4-byte slices
                /// starting at offset 12.
                /// </summary>
                public IPAddress    ciaddr;
                public IPAddress    yiaddr;
                public IPAddress    siaddr;
                public IPAddress    giaddr;
                /// <summary>
                /// Only the first hlen bytes, capped at 16, of the 16-byte field at offset 28 are
                /// kept.
                /// </summary>
                public PhysicalAddress chaddr;
                /// <summary>
                /// Server name (offset 44, 64 bytes) and boot file name (offset 108, 128 bytes),
                /// decoded as ASCII with NUL padding trimmed; both are emptied when option 52 says
                /// their space carries options.
                /// </summary>
                public string       sname;
                public string       file;
                /// <summary>
                /// Read from offset 236 and passed through ntoh; the constructor does not compare
                /// it with any value.
                /// </summary>
                public UInt32       magic;
                #endregion

                #region  CONSTRUCTOR   DhcpPacket
                public Dhcpv4Packet( byte[] buffer )
                  : base(buffer)
                {
                    Dbg.DebugTrace( "DhcpPacket( #{0} )", buffer.Length );

                    // 240 is the 236-byte fixed BOOTP header plus the 4-byte magic cookie, so
                    // every fixed-offset read below stays inside the buffer; a shorter buffer
                    // throws ArgumentException.
                    if (buffer.Length < 240)
                        throw new ArgumentException( "DHCP packet is shorter than its fixed header.", "buffer" );

                    Int32 i = 0;

					this.op		= buffer[i++];
                    this.htype	= buffer[i++];
                    this.hlen	= buffer[i++];
                    this.hops	= buffer[i++];

					// xid at offset 4 is not passed through ntoh; the transaction classes only
					// compare it for equality.
					this.xid	= BitConverter.ToUInt32( buffer, i ); i += 4;

                    this.secs	= ntoh( BitConverter.ToUInt16( buffer, i ) ); i += 2;
                    // Steps over the two-byte field at offset 10 without storing it, which leaves
                    // i at 12 for ciaddr.
                    i += 2;

                    this.ciaddr = new IPAddress( Utilities.Slice(buffer, i, 4) ); i += 4;
                    this.yiaddr	= new IPAddress( Utilities.Slice(buffer, i, 4) ); i += 4;
                    this.siaddr	= new IPAddress( Utilities.Slice(buffer, i, 4) ); i += 4;
                    this.giaddr	= new IPAddress( Utilities.Slice(buffer, i, 4) ); i += 4;

                    // Always advances 16, whatever hlen is, so sname starts at offset 44; for
                    // example, hlen 6 keeps a 6-byte MAC and steps over 10 padding bytes.
                    this.chaddr	= new PhysicalAddress( Utilities.Slice(buffer, i, Math.Min( (Int32)hlen, 16 ) ) ); i +=16;
                    this.sname	= Encoding.ASCII.GetString( Utilities.Slice(buffer, i, 64) ).Trim( '\0' ); i += 64;
                    this.file	= Encoding.ASCII.GetString( Utilities.Slice(buffer, i, 128) ).Trim( '\0' ); i += 128;
                    // After this read i is 240, the start of the option area.
                    this.magic	= ntoh( BitConverter.ToUInt32( buffer, i ) ); i += 4;

                    // The option area is capped at 64 bytes past offset 240: a 300-byte buffer
                    // gives 60, a 400-byte buffer gives 64, and an exactly 240-byte buffer gives
                    // 0.
                    Int32 OptionBufferLength = Math.Min( 64, Math.Max(0, buffer.Length-i) );
                    this.vend = ProcessIntoOptions( buffer, i, OptionBufferLength ); i += OptionBufferLength;

                    // slop takes the bytes from this.Length to the end of the buffer; Max(0, …)
                    // yields an empty slice when Length reaches or passes buffer.Length.
                    this.slop = Utilities.Slice( buffer, this.Length, Math.Max(0,buffer.Length-this.Length) );

                    // This runs after vend is filled from the main option area, where option 52 is
                    // expected. Value 1 appends options parsed from the file field, 2 from sname,
                    // and 3 from both; 0 or any other value leaves vend unchanged.
                    switch (this.DhcpOverloadForOptions)
                    {
                     case 1: // Option-Overloaded; use 'file'  field to carry options;
							// The file bytes now hold options rather than a name, so the decoded
							// string is discarded.
							this.file = string.Empty;
							// 108 and 128 are the fixed offset and size of the file field; the
							// options are read again from the original buffer.
							this.vend.AddRange( ProcessIntoOptions( buffer, 108, 128 ) );
							break;

					  case 2: // Option-Overloaded; use 'sname' field to carry options;
							this.sname = string.Empty;
							// 44 and 64 are the fixed offset and size of the sname field.
							this.vend.AddRange( ProcessIntoOptions( buffer, 44, 64 ) );
							break;

					  case 3: // Option-Overloaded; use 'file'  field to carry options;
                              // Option-Overloaded; use 'sname' field to carry options;
							this.file = string.Empty;
							this.sname = string.Empty;
							// File options are appended before sname options, so vend holds the
							// main area, then file, then sname.
							this.vend.AddRange( ProcessIntoOptions( buffer, 108, 128 ) );
							this.vend.AddRange( ProcessIntoOptions( buffer, 44, 64 ) );
							break;

					  case 0: break;
                    }
                }
                #endregion

                #region PUBLIC Length
                /// <summary>
                /// Recomputed on every read by walking vend: 236, plus each option's TotalLength,
                /// plus slop. For example, options totalling 60 bytes and an empty slop give 296.
                /// </summary>
                public Int32 Length
                {
                  get
                  {
                    Int32 optionsLength = 0;

                    foreach (DhcpOption option in this.vend)
                        optionsLength += option.TotalLength;

                    return 236 + optionsLength + this.slop.Length;
                  }
                }
                #endregion
                
                #region PUBLIC DhcpRequestedAddress
                public IPAddress DhcpRequestedAddress
                {
                  get
                  {
                    // DHCP option 50, the requested IP address; IPAddress.None when absent.
                    return this.GetOption(50, IPAddress.None);
                  }
                }
                #endregion
                
                #region PUBLIC DhcpLeaseTime
                public UInt32 DhcpLeaseTime
                {
                  get
                  {
                    // Option 51, the lease time; 0 when absent.
                    return this.GetOption(51, (uint)0 );
                  }
                }
                #endregion

                #region PUBLIC DhcpOverloadForOptions
                public byte DhcpOverloadForOptions
                {
                  get
                  {
                     // Option 52: 1 means file, 2 means sname and 3 means both carry options; 0
                     // when absent. The constructor's switch reads it this way.
                     return this.GetOption(52, (byte)0 );
                  }
                }
                #endregion
                
                #region PUBLIC BootpCommand
                public BootpCommand BootpCommand
                {
                  get
                  {
                    // The op byte is cast directly: 1 maps to Request and 2 to Reply by the enum's
                    // order, and any other byte yields an unnamed enum value.
                    return (BootpCommand)this.op;
                  }
                }
                #endregion

                #region PUBLIC DhcpCommand
                public DhcpCommand DhcpCommand
                {
                  get
                  {
                    // Option 53, the message type; an absent option gives 0, which is Unknown, and
                    // 1 to 8 map to Discover through Inform.
                    return (DhcpCommand)this.GetOption(53, (byte)0 );
                  }
                }
                #endregion
                
                #region PUBLIC ErrorMessage
                public string ErrorMessage
                {
                  get
                  {
                    // Option 56 text; empty string when absent.
                    return this.GetOption(56, string.Empty);
                  }
                }
                #endregion
                
                #region PUBLIC VendorClassIdentifier
                public string VendorClassIdentifier
                {
                  get
                  {
                    // Option 60 text; empty string when absent.
                    return this.GetOption(60, string.Empty);
                  }
                }
                #endregion
                
                #region PUBLIC ClientIdentifier
                public string ClientIdentifier
                {
                  get
                  {
                    // Option 61, read through the string overload of GetOption; empty string when
                    // absent.
                    return this.GetOption(61, string.Empty );
                  }
                }
                #endregion
            }
            #endregion

            #region  CLASS == Dhcpv6Packet ==
            /// <summary>
            /// Decodes a DHCPv6 message: one message-type byte, a 3-byte transaction ID, then
            /// options to the end of the buffer.
            /// </summary>
            public class Dhcpv6Packet : DhcpPacketBase
            {
                #region  CONSTRUCTOR   Dhcpv6Packet
                public Dhcpv6Packet( byte[] buffer )
                  : base( buffer )
                {
                    // Five bytes is the minimum because the transaction ID is read as a 4-byte
                    // value starting at offset 1, which touches bytes 1 to 4.
                    if (buffer.Length < 5)
                        throw new ArgumentException( "DHCPv6 packet is shorter than its header.", "buffer" );

                    this.op = buffer[0];
                    
                    // UInt32 [ .. .. .. X Y Z . . . ] >> 8 == UInt32 [ .. .. .. .. X Y Z . ];

                    this.xid = DhcpPacketBase.ntoh( BitConverter.ToUInt32( buffer, 0 ) >>  8 );
                    // Reading 4 bytes from offset 1 and masking with 0xffffff keeps three bytes,
                    // on a little-endian host bytes 1 to 3, before ntoh; xid is then used as the
                    // grouping key.
                    this.xid = DhcpPacketBase.ntoh( BitConverter.ToUInt32( buffer, 1 ) & 0xffffff );
                    
                    // Every byte after the 4-byte header goes to ProcessIntoOptionsv6 as one flat
                    // option list in vend6.
                    this.vend6	= ProcessIntoOptionsv6( buffer, 4, buffer.Length-4 );
                    // Same slop rule as the DHCPv4 packet: bytes from Length to the end, or an
                    // empty slice.
                    this.slop	= Utilities.Slice( buffer, this.Length, Math.Max(0,buffer.Length-this.Length) );
                }
                #endregion

                #region PUBLIC Length
                /// <summary>
                /// 4 header bytes, plus each option's TotalLength, plus slop. For example, two
                /// options of 14 and 18 total bytes with no slop give 36.
                /// </summary>
                public Int32 Length
                {
                  get
                  {
                    Int32 optionsLength = 0;
               
                    foreach (Dhcpv6Option option in this.vend6)
                        optionsLength += option.TotalLength;

                    return 4 + optionsLength + this.slop.Length;
                  }
                }
                #endregion
                
                #region    PUBLIC  Dhcpv6Command
                public Dhcpv6Command Dhcpv6Command
                {
                  get
                  {
                    // The op byte is cast directly; 1 to 13 map to Solicit through RelayReply by
                    // the enum's order.
                    return (Dhcpv6Command)( this.op );
                  }
                }
                #endregion

                #region    PUBLIC  ClientIdentifier
                /// <summary>
                ///     RETURN THE ipv6 ADDRESS;
                /// </summary>
                public byte[] ClientIdentifier
                {
                  get
                  {
                      // The raw option 1 payload bytes, not parsed into an address; null when
                      // absent.
                      return this.GetOptionv6( 1, (byte[])null );
                  }
                }
                #endregion
                
                #region    PUBLIC  ServerIdentifier
                /// <summary>
                ///     RETURN THE ipv6 ADDRESS;
                /// </summary>
                public byte[] ServerIdentifier
                {
                  get
                  {
                      // The raw option 2 payload bytes, not parsed into an address; null when
                      // absent.
                      return this.GetOptionv6( 2, (byte[])null );
                  }
                }
                #endregion
                
                #region    PUBLIC  IA_NA
                /// <summary>
                ///     INDENTITY ASSOCIATION FOR NON-TEMPORARY ADDRESSES;
                /// </summary>
                public IdentityAssociation IA_NA
                {
                  get
                  {
                    // Decodes only the one option 3 that FindOptionv6 returns, while IA_NAs
                    // decodes them all. A new object is parsed on every read, and a payload under
                    // 12 bytes throws.
                    Dhcpv6Option o = FindOptionv6( 3 );
                    if (o != null)
						return new IdentityAssociation( o.data, true );
                    return null;
                  }
                }
                #endregion
                
                #region    PUBLIC  IA_NAs
                /// <summary>
                ///     INDENTITY ASSOCIATION FOR NON-TEMPORARY ADDRESSES;
                /// </summary>
                public ReadOnlyCollection<IdentityAssociation> IA_NAs
                {
                  get
                  {
                    // Returns null, not an empty collection, when FindOptionsv6 returns null;
                    // otherwise returns one IdentityAssociation per option 3, each parsed with the
                    // 12-byte IA_NA header.
                    ReadOnlyCollection<Dhcpv6Option> list = FindOptionsv6( 3 );
                    if (list != null)
                    {
                        List<IdentityAssociation> r = new List<IdentityAssociation>();
                        foreach (Dhcpv6Option o in list)
                            r.Add( new IdentityAssociation(o.data,true) );
                        return r.AsReadOnly();
                   }
                   return null;
                  }
                }
                #endregion

                #region    PUBLIC  IA_TA
                /// <summary>
                ///     INDENTITY ASSOCIATION FOR TEMPORARY ADDRESSES;
                /// </summary>
                public IdentityAssociation IA_TA
                {
                  get
                  {
                    // Option 4 uses the shorter 4-byte IA_TA header, so iana is false and T1 and
                    // T2 stay 0.
                    Dhcpv6Option o = FindOptionv6( 4 );
                    if (o != null)
						return new IdentityAssociation( o.data, false );
                    return null;
                  }
                }
                #endregion
                
                #region    PUBLIC  IA_TAs
                /// <summary>
                ///     INDENTITY ASSOCIATION FOR TEMPORARY ADDRESSES;
                /// </summary>
                public ReadOnlyCollection<IdentityAssociation> IA_TAs
                {
                  get
                  {
                    // Same as IA_NAs, but for option 4 with the 4-byte header.
                    ReadOnlyCollection<Dhcpv6Option> list = FindOptionsv6( 4 );
                    if (list != null)
                    {
                        List<IdentityAssociation> r = new List<IdentityAssociation>();
                        foreach (Dhcpv6Option o in list)
                            r.Add( new IdentityAssociation(o.data,false) );
                        return r.AsReadOnly();
                   }
                   return null;
                  }
                }
                #endregion

                #region    PUBLIC  OptionRequest
                public UInt16[] OptionRequest
                {
                  get
                  {
                    Dhcpv6Option o = FindOptionv6( 6 );
                    if (o != null)
                    {
                       List<UInt16> list = new List<UInt16>();
					   // The payload is a run of 2-byte option codes, each passed through ntoh;
					   // the i+1 test drops a trailing odd byte, so a 5-byte payload yields 2
					   // codes. Returns null when option 6 is absent.
					   for (int i=0; i+1<o.data.Length; i+=2)
					      list.Add( DhcpPacketBase.ntoh( BitConverter.ToUInt16( o.data, i ) ) );
					   return list.ToArray();
                    }
                    return null;
                  }
                }
                #endregion

                #region    PUBLIC  Preference
                /// <summary>
                ///     0-255;  Server uses this value to grade its offer response;
                ///    Higher values more preferable choice of possible respondents;
                /// </summary>
                public byte  Preference
                {
                  get
                  {
                      // Option 7, read through the byte overload of GetOptionv6; 0 when absent.
                      return this.GetOptionv6( 7, (byte)0 );
                  }
                }
                #endregion
                
                #region    PUBLIC  ElapsedTime
                public UInt16 ElapsedTime
                {
                  get
                  {
                    Dhcpv6Option o = FindOptionv6( 8 );
                    // Option 8 needs at least 2 bytes; a missing or shorter option gives 0 rather
                    // than throwing.
                    if (o != null && o.data.Length >= 2)
                        return DhcpPacketBase.ntoh( BitConverter.ToUInt16( o.data, 0) );
                    return 0;
                  }
                }
                #endregion

                #region    PUBLIC  RelayMessage
                public byte[] RelayMessage
                {
                  get
                  {
                      // The raw option 9 payload, returned unparsed; null when absent.
                      return this.GetOptionv6( 9, (byte[])null );
                  }
                }
                #endregion

                #region    PUBLIC  Authentication
                public AuthenticationInformation Authentication
                {
                  get
                  {
                    // Option 11; the AuthenticationInformation constructor throws for a payload
                    // under 11 bytes.
                    Dhcpv6Option o = FindOptionv6( 11 );
                    if (o != null)
                        return new AuthenticationInformation( o.data );
                    return null;
                  }
                }
                #endregion
                
                #region    PUBLIC  ServerUnicast
                public IPAddress ServerUnicast
                {
                  get
                  {
                      // Option 12, read through the IPAddress overload; null when absent. A
                      // payload that is not 4 or 16 bytes throws from the IPAddress constructor.
                      return this.GetOptionv6( 12, (IPAddress)null );
                  }
                }
                #endregion

                #region    PUBLIC  MessageStatus
                public Status MessageStatus
                {
                  get
                  {
                    Dhcpv6Option o = FindOptionv6( 13 );
                    if (o != null)
                        return new Status( o.data );
                    // An absent option 13 yields a fresh Status with code 0, so callers should
                    // test Code rather than compare with Status.Success by reference.
                    return Status.Success;
                  }
                }
                #endregion
                
                #region    PUBLIC  OptionStatus
                /// <summary>
                /// Parses opt.data from its first byte as an option list and returns the first code
                /// 13 it finds, or Success when there is none.
                /// </summary>
                public Status OptionStatus( Dhcpv6Option opt )
                {
                  foreach (Dhcpv6Option o in ProcessIntoOptionsv6( opt.data ))
                  {
                    if ( 13 == o.code )
                        return new Status( o.data );
                  }
                  return Status.Success;
                }
                #endregion

                #region    PUBLIC  RapidCommit
                public Boolean RapidCommit
                {
                  get
                  {
                    // Option 14 carries no data; only its presence counts.
                    return null != FindOptionv6( 14 );
                  }
                }
                #endregion
                
                #region    PUBLIC  UserClass
                public byte[] UserClass
                {
                  get
                  {
                      // The raw option 15 payload; null when absent.
                      return this.GetOptionv6( 15, (byte[])null );
                  }
                }
                #endregion

                #region    PUBLIC  UserClassItems
                public ReadOnlyCollection<byte[]> UserClassItems
                {
                  get
                  {
                      // Returns an empty collection, never null, when option 15 is absent.
                      List<byte[]> list = new List<byte[]>();

                      byte[] data = this.UserClass;
                      if (data != null)
                      {
						// Each item is a 2-byte length passed through ntoh, followed by that many
						// bytes. A length that runs past the end is clamped, so a final length of
						// 5 with 1 byte left gives a 1-byte item; a lone trailing byte fails the
						// i+2 test and is ignored.
						for (int i=0; i+2<=data.Length; )
						{
							Int32 len = DhcpPacketBase.ntoh( BitConverter.ToUInt16( data, i ) ); i += 2;
							len = Math.Min( len, data.Length-i );
							list.Add( Utilities.Slice(data,i,len) ); i += len;
						}
                      }
                      return list.AsReadOnly();
                  }
                }
                #endregion
                
                #region    PUBLIC  VendorClass
                public VendorData VendorClass
                {
                  get
                  {
                    // Option 16; VendorData throws for a payload under 4 bytes.
                    Dhcpv6Option o = FindOptionv6( 16 );
                    if (o != null)
						return new VendorData( o.data );
					return null;
                  }
                }
                #endregion
                
                #region    PUBLIC  VendorOptions
                public VendorData VendorOptions
                {
                  get
                  {
                    // Option 17, parsed the same way as VendorClass.
                    Dhcpv6Option o = FindOptionv6( 17 );
                    if (o != null)
						return new VendorData( o.data );
					return null;
                  }
                }
                #endregion
                
                #region    PUBLIC  InterfaceId
                public byte[] InterfaceId
                {
                  get
                  {
                      // The raw option 18 payload; null when absent.
                      return this.GetOptionv6( 18, (byte[])null );
                  }
                }
                #endregion
                
                #region    PUBLIC  ReconfigureMessage
                public byte ReconfigureMessage
                {
                  get
                  {
                      // Option 19, the first payload byte read through the byte overload; 0 when
                      // absent.
                      return this.GetOptionv6( 19, (byte)0 );
                  }
                }
                #endregion

                #region    PUBLIC  RefoncigureAccept
                public Boolean RefoncigureAccept
                {
                  get
                  {
                    // Option 20 counts by presence only.
                    return null != FindOptionv6( 20 );
                  }
                }
                #endregion

                #region  CLASS == IdentityAssociation ==
                /// <summary>
                /// One identity association: a fixed header followed by nested options, such as
                /// addresses (code 5) and status (code 13).
                /// </summary>
                public class IdentityAssociation
                {
                    /// <summary>
                    /// IAID, taken from the first 4 bytes through ntoh.
                    /// </summary>
                    public UInt32	            ID;
					/// <summary>
					/// T1 and T2 come from bytes 4 to 11 for IA_NA and are 0 for IA_TA.
					/// </summary>
					public UInt32	            T1;
					public UInt32	            T2;
					/// <summary>
					/// Options nested in the association, parsed from the bytes after the header.
					/// </summary>
					public List<Dhcpv6Option>	OPTIONS;

                    /// <summary>
                    /// Scans OPTIONS for the first code 13 option; a null list or no match gives a
                    /// new Success status.
                    /// </summary>
                    public Status Status
                    {
					  get
					  {
						if (this.OPTIONS != null)
						{
						  foreach (Dhcpv6Option o in this.OPTIONS)
						  {
                            if ( 13 == o.code )
                                return new Status( o.data );
						  }
						}
						return Status.Success;
					  }
			        }

                    /// <summary>
                    /// Collects every nested option 5 as an IA_Address, in OPTIONS order; a new
                    /// array is built on each read, and an option 5 shorter than 24 bytes throws.
                    /// </summary>
                    public IA_Address [] Addresses
                    {
					  get
					  {
						List<IA_Address> l = new List<IA_Address>();
                        
						foreach (Dhcpv6Option o in this.OPTIONS)
                        {
							if (5 == o.code)
							  l.Add( new IA_Address( o.data ) );
                        }
                        return l.ToArray();
                      }
                    }

                    #region  CONSTRUCTOR   IdentityAssociation
                    /// <summary>
                    ///     PARSE IA-NA / IA-TA
                    /// </summary>
                    public IdentityAssociation(byte[] buffer, Boolean iana)
                    {
                       // IA_NA needs 12 header bytes (IAID, T1, T2) and IA_TA only 4 (IAID).
                       // Nested options start right after the header, so an IA_NA of exactly 12
                       // bytes has an empty option range.
                       if (buffer.Length < (iana ? 12 : 4))
                           throw new ArgumentException( "Identity association option is too short.", "buffer" );

                       this.ID = DhcpPacketBase.ntoh( BitConverter.ToUInt32( buffer, 0 ) );

                       if (iana)
					   {
						  this.T1 = DhcpPacketBase.ntoh( BitConverter.ToUInt32( buffer, 4 ) );
						  this.T2 = DhcpPacketBase.ntoh( BitConverter.ToUInt32( buffer, 8 ) );
						  this.OPTIONS	= ProcessIntoOptionsv6( buffer, 12, buffer.Length-12 );
						return;
					   }

					   this.T1      = 0;
					   this.T2      = 0;
					   this.OPTIONS		= ProcessIntoOptionsv6( buffer, 4,  buffer.Length-4  );
                    }
                    #endregion
                }
                #endregion 

                #region  CLASS == IAAddress ==
                /// <summary>
                /// Fixed 24-byte layout: a 16-byte IPv6 address, the preferred lifetime at 16, the
                /// valid lifetime at 20, and nested options from 24 on.
                /// </summary>
                public class IA_Address
                {
                    public IPAddress	Address;
                    public UInt32		PreferredLifetime;
                    public UInt32		ValidLifetime;
                    public List<Dhcpv6Option>	OPTIONS;
                    
                    #region  CONSTRUCTOR   IA_Address
                    public IA_Address(byte[] buffer)
                    {
                        if (buffer.Length < 24)
                            throw new ArgumentException( "IA address option is too short.", "buffer" );
                        this.Address = new IPAddress( Utilities.Slice(buffer,0,16) );
                        this.PreferredLifetime = DhcpPacketBase.ntoh( BitConverter.ToUInt32( buffer, 16) );
                        this.ValidLifetime = DhcpPacketBase.ntoh( BitConverter.ToUInt32( buffer, 20 ) );
                        this.OPTIONS = ProcessIntoOptionsv6( buffer, 24, buffer.Length-24 );
                    }
                    #endregion
                }
                #endregion

                #region  CLASS == AuthenticationInformation ==
                /// <summary>
                /// Layout: protocol, algorithm and RDM bytes, an 8-byte replay-detection field at
                /// bytes 3 to 10, and the remaining bytes as Information. For example, a 20-byte
                /// payload leaves 9 bytes of Information, and exactly 11 bytes leaves an empty
                /// slice.
                /// </summary>
                public class AuthenticationInformation
                {
                    public byte		Protocol;
                    public byte		Algorithm;
                    public byte		RDM;
                    public byte[]	ReplayDetection;
                    public byte[]	Information;

                    #region  CONSTRUCTOR   AuthenticationInformation
                    public AuthenticationInformation(byte[] buffer)
                    {
                        if (buffer.Length < 11)
                            throw new ArgumentException( "Authentication option is too short.", "buffer" );
                        this.Protocol			= buffer[0];
                        this.Algorithm			= buffer[1];
                        this.RDM				= buffer[2];
                        this.ReplayDetection	= Utilities.Slice( buffer, 3,  8 );
                        this.Information		= Utilities.Slice( buffer, 11, buffer.Length-11 );
                    }
                    #endregion
                }
                #endregion

                #region  CLASS == Status ==
                /// <summary>
                /// A status code and its message, either parsed from an option 13 payload or built
                /// directly.
                /// </summary>
                public class Status
                {
                    public UInt16 Code;
                    public string Message;

                    #region  CONSTRUCTOR   Status
                    public Status(UInt16 c, string m)
                    {
                        this.Code = c;
                        this.Message = m;
                    }
                    #endregion

                    #region  CONSTRUCTOR   Status
                    public Status(byte[] buffer)
                    {
                        if (buffer.Length < 2)
                            throw new ArgumentException( "Status option is too short.", "buffer" );
                        // Code is the first 2 bytes through ntoh; the rest is decoded as UTF-8
                        // with trailing NULs trimmed, so a 2-byte payload yields an empty message.
                        this.Code	 = DhcpPacketBase.ntoh( BitConverter.ToUInt16( buffer, 0 ) );
                        this.Message = Encoding.UTF8.GetString( buffer, 2, buffer.Length-2 ).TrimEnd( '\0' );
                    }
                    #endregion
                    
                    /// <summary>
                    /// Returns a new instance on every access, so changing one returned object does
                    /// not affect later ones.
                    /// </summary>
                    public static Status Success
                    {
                        get
                        {
                            return new Status( 0, "Success." );
                        }
                    }
                }
                #endregion 

                #region  CLASS == VendorData ==
                /// <summary>
                /// Enterprise number plus opaque data, as carried by options 16 and 17.
                /// </summary>
                public class VendorData
                {
                    public UInt32   EnterpriseNumber;
                    public byte[]   Data;

                    #region  CONSTRUCTOR   VendorData
                    public VendorData(byte[] buffer)
                    {
                        if (buffer.Length < 4)
                            throw new ArgumentException( "Vendor option is too short.", "buffer" );
                        // The first 4 bytes, through ntoh, give the enterprise number; all later
                        // bytes go into Data unparsed.
                        this.EnterpriseNumber = DhcpPacketBase.ntoh( BitConverter.ToUInt32( buffer, 0 ) );
                        this.Data = Utilities.Slice(buffer, 4, buffer.Length-4 );
                    }
                    #endregion
                }
                #endregion 

            }
            #endregion

            #region CLASS == DhcpTransaction ==
            /// <summary>
            /// Holds the DHCPv4 packets that share one transaction ID, kept in ascending
            /// DhcpCommand order.
            /// </summary>
            public class DhcpTransaction
            {
                /// <summary>
                /// Public and assignable; AddPacket recreates the list if it has been set to null.
                /// </summary>
                public List<Dhcpv4Packet> packets = new List<Dhcpv4Packet>();

                /// <summary>
                /// Read from whichever packet is at index 0, so inserting a packet at the front
                /// with a different xid changes it; 0 for an empty list.
                /// </summary>
                public UInt32  TransactionID 
                {
                  get
                  {
                    if (packets != null && packets.Count != 0)
					  return packets[0].xid;
					return 0;
                  }
                }
                
                public void AddPacket( Dhcpv4Packet p )
                {
                  if (this.packets == null)
                    packets = new List<Dhcpv4Packet>();
                  
                  // The first packet is appended without checks and sets the TransactionID.
                  if (this.packets.Count == 0)
                  {
                     this.packets.Add( p );
                     return;
                  }

                  Int32 cmd = (Int32)(p.DhcpCommand);
                  
                  // A mismatched xid is only logged; the packet is still added.
                  if (this.TransactionID != p.xid)
                     Dbg.ErrorTrace( "new packet.XID = {0} but collection.TransactionID = {1}", p.xid, this.TransactionID );

                  // Inserts the packet before the first one with a larger DhcpCommand value,
                  // keeping the order ascending. For example, Offer (2) added to [Discover (1),
                  // Request (3)] lands at index 1. Equal values are logged as duplicates, and the
                  // new packet goes after them.
                  for (Int32 i=0; i<packets.Count; i++)
                  {
                     Int32 lhs = (Int32)(packets[i].DhcpCommand);
                     if (lhs > cmd)
                     {
                        packets.Insert( i, p );
                        return;
                     }
                     else if (lhs == cmd)
                     {
                        Dbg.DebugTrace( "DHCP.XID={0}.{1} DUPLICATE!", this.TransactionID, p.DhcpCommand );
                     }
                  }
                  // Reached when no packet has a larger command, so the new packet goes last.
                  packets.Add( p );
                }
            }
            #endregion

            #region CLASS == Dhcpv6Transaction ==
            /// <summary>
            /// The DHCPv6 counterpart of DhcpTransaction, with the same ordering and logging rules.
            /// </summary>
            public class Dhcpv6Transaction
            {
                public List<Dhcpv6Packet> packets = new List<Dhcpv6Packet>();

                public UInt32  TransactionID 
                {
                  get
                  {
                    if (packets != null && packets.Count != 0)
					  return packets[0].xid;
					return 0;
                  }
                }
                
                public void AddPacket( Dhcpv6Packet p )
                {
                  if (this.packets == null)
                    packets = new List<Dhcpv6Packet>();
                  
                  if (this.packets.Count == 0)
                  {
                     this.packets.Add( p );
                     return;
                  }

                  // Ordering uses the Dhcpv6Command value; for example, Advertise (2) goes before
                  // Request (3), and Reply (7) after both.
                  Int32 cmd = (Int32)(p.Dhcpv6Command);
                  
                  if (this.TransactionID != p.xid)
                     Dbg.ErrorTrace( "new packet.XID = {0} but collection.TransactionID = {1}", p.xid, this.TransactionID );

                  for (Int32 i=0; i<packets.Count; i++)
                  {
                     Int32 lhs = (Int32)(packets[i].Dhcpv6Command);
                     if (lhs > cmd)
                     {
                        packets.Insert( i, p );
                        return;
                     }
                     else if (lhs == cmd)
                     {
                        Dbg.DebugTrace( "DHCP.XID={0}.{1} DUPLICATE!", this.TransactionID, p.Dhcpv6Command );
                     }
                  }
                  packets.Add( p );
                }
            }
            #endregion

            #region CLASS == DhcpTransactionCollection ==
            /// <summary>
            /// Searches the transactions in order and hands the packet to the first one whose
            /// TransactionID equals its xid; if none matches, it starts a new transaction with it.
            /// The search grows linearly with the number of transactions.
            /// </summary>
            public class DhcpTransactionCollection : List<DhcpTransaction>
            {
                public void AddPacket( Dhcpv4Packet p )
                {
                  UInt32 xid = p.xid;
                  for (Int32 i=0; i<this.Count; i++)
                  {
                    if (  xid == this[i].TransactionID )
                    {
                      this[i].AddPacket( p );
                      return;
                    }
                  }
                  DhcpTransaction t = new DhcpTransaction();
                  t.AddPacket( p );
                  this.Add( t );
                }
            }
            #endregion

            #region CLASS == Dhcpv6TransactionCollection ==
            public class Dhcpv6TransactionCollection : List<Dhcpv6Transaction>
            {
                /// <summary>
                /// Same routing as the DHCPv4 collection, keyed on the DHCPv6 xid.
                /// </summary>
                public void AddPacket( Dhcpv6Packet p )
                {
                  UInt32 xid = p.xid;
                  for (Int32 i=0; i<this.Count; i++)
                  {
                    if (  xid == this[i].TransactionID )
                    {
                      this[i].AddPacket( p );
                      return;
                    }
                  }
                  Dhcpv6Transaction t = new Dhcpv6Transaction();
                  t.AddPacket( p );
                  this.Add( t );
                }
            }
            #endregion




            /// <summary>
            /// Values follow the BOOTP op byte: 1 is Request and 2 is Reply.
            /// </summary>
            public enum BootpCommand { Unknown, Request, Reply }

            /// <summary>
            /// The ordinals 1 to 8 match the DHCP option 53 message types, and DhcpTransaction
            /// sorts by them.
            /// </summary>
            public enum DhcpCommand { Unknown, Discover, Offer, Request, Decline, Ack, Nak, Release, Inform }

            /// <summary>
            /// The ordinals 1 to 13 match the DHCPv6 message-type byte, and Dhcpv6Transaction sorts
            /// by them.
            /// </summary>
            public enum Dhcpv6Command { Unknown, Solicit, Advertise, Request, Confirm, Renew, Rebind, Reply, Release, Decline, Reconfigure, InformationRequest, RelayForward, RelayReply }


            /// <summary>
            /// Declared inside DeviceDiscovery, so outside code refers to it through that class.
            /// </summary>
            public delegate void RawDiscoveryEventHandler( object sender, RawDiscoveryEventArgs e );
        }
        #endregion

        #region public delegate void DeviceDiscoveryEventHandler
       /// <summary>
       /// These delegates are declared at the Discovery level rather than inside DeviceDiscovery.
       /// </summary>
       public delegate void DeviceDiscoveryEventHandler(object sender, DeviceDiscoveryEventArgs e);
        #endregion

        #region public delegate void NdpSnifferEventHandler
       public delegate void NdpSnifferEventHandler(object sender, NdpSnifferEventArgs anEvent);
        #endregion

        #region public delegate void OnNewOnvifResponse
       public delegate void OnNewOnvifResponse(OnvifResponse response);
        #endregion


        #region public delegate void RawSocketEventHandler
       public delegate void RawSocketEventHandler(object sender, RawSocketEventArgs args);
        #endregion

        #region public delegate void UdpSnifferEventHandler
       public delegate void UdpSnifferEventHandler(object sender, UdpSnifferEventArgs anEvent);
        #endregion

#pragma warning restore 1591

    }
}
