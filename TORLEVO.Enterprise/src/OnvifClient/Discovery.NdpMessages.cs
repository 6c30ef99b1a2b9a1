/*
 * Parses, inspects and re-serializes ICMPv6 Neighbor Discovery messages from raw byte arrays, and
 * dumps IP packet headers to the debug trace. NdpMessage.TryCreate copies the requested slice and
 * picks a subclass by its type and code bytes. The subclass constructor reads the four-byte
 * icmpv6Header through the base constructor, then its own fixed fields, then hands the remaining
 * bytes to ParseOptions. Options are kept as icmpv6Option records in the options list, which
 * SourceMAC, TargetMAC and the router-advertisement properties search by type. ToArray walks the
 * same layout back, writing the header, the fixed fields and each option's type, length and
 * payload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.ServiceModel.Discovery;

using System.Linq;

namespace TORLEVO.Enterprise.OnvifClient
{
	public partial class Discovery
	{
		public partial class IpPacket
		{
			/// <summary>
			/// Writes every decoded header field under the given tag; the first trace adds "s" to
			/// the byte count for any length but one. Only versions 4 and 6 are expanded, and any
			/// other version returns before the payload length is traced.
			/// </summary>
			public void dump(string tag)
			{
				Dbg.DebugTrace("{0}: {1} byte{2}\n  {3}", tag, Bytes.Length, (1 == Bytes.Length) ? "" : "s", Dbg.CallersLocation);
				Dbg.DebugTrace("{0}.Version               = {1}", tag, Version);
				switch (Version)
				{
					case 4:
						{
							Dbg.DebugTrace("{0}.v4.HeaderLength       = {1}", tag, v4.HeaderLength);
							Dbg.DebugTrace("{0}.v4.DSCP               = {1}", tag, v4.DSCP);
							Dbg.DebugTrace("{0}.v4.ECN                = {1}", tag, v4.ECN);
							Dbg.DebugTrace("{0}.v4.TotalLength        = {1}", tag, v4.TotalLength);
							Dbg.DebugTrace("{0}.v4.Identification     = 0x{1}", tag, v4.Identification.ToString("X4"));
							Dbg.DebugTrace("{0}.v4.Flags              = 0x{1}", tag, v4.Flags.ToString("X1"));
							Dbg.DebugTrace("{0}.v4.FragmentOffset     = {1}", tag, v4.FragmentOffset);
							Dbg.DebugTrace("{0}.v4.TimeToLive         = {1}", tag, v4.TimeToLive);
							Dbg.DebugTrace("{0}.v4.Protocol           = {1} == {2}", tag, v4.Protocol, ((System.Net.Sockets.ProtocolType)(v4.Protocol)));
							Dbg.DebugTrace("{0}.v4.HeaderChecksum     = 0x{1}", tag, v4.HeaderChecksum.ToString("X4"));
							Dbg.DebugTrace("{0}.v4.SourceAddress      = {1}", tag, v4.SourceAddress);
							Dbg.DebugTrace("{0}.v4.DestinationAddress = {1}", tag, v4.DestinationAddress);
							Dbg.DebugTrace("{0}.v4.OptionsLength      = {1}", tag, v4.OptionsLength);
							break;
						}
					case 6:
						{
							Dbg.DebugTrace("{0}.v6.HeaderLength       = {1}", tag, v6.HeaderLength);
							Dbg.DebugTrace("{0}.v6.TrafficClass       = {1}", tag, v6.TrafficClass);
							Dbg.DebugTrace("{0}.v6.FlowLabel          = {1}", tag, v6.FlowLabel);
							Dbg.DebugTrace("{0}.v6.PayloadLength      = {1}", tag, v6.PayloadLength);
							Dbg.DebugTrace("{0}.v6.NextHeader         = {1} == {2}", tag, v6.NextHeader, ((System.Net.Sockets.ProtocolType)(v6.NextHeader)));
							Dbg.DebugTrace("{0}.v6.HopLimit           = {1}", tag, v6.HopLimit);
							Dbg.DebugTrace("{0}.v6.SourceAddress      = {1}", tag, v6.SourceAddress);
							Dbg.DebugTrace("{0}.v6.DestinationAddress = {1}", tag, v6.DestinationAddress);
							Dbg.DebugTrace("{0}.v6.LastNextHeader     = {1} == {2}", tag, v6.LastNextHeader, ((System.Net.Sockets.ProtocolType)(v6.LastNextHeader)));
							Dbg.DebugTrace("{0}.v6.OptionsLength      = {1}", tag, v6.OptionsLength);
							break;
						}
					default:
						return;
				}
				Dbg.DebugTrace("{0}.PayloadLength         = {1}", tag, PayloadLength);
			}

		} // class IpPacket

		/// <summary>
		/// Holds the four-byte ICMPv6 header that starts every message parsed here: type, code and
		/// a checksum read most significant byte first.
		/// </summary>
		public class icmpv6Header
		{
			public byte icmpv6Type;        // 8 bits
			public byte icmpv6Code;        // 8 bits
			public ushort icmpv6Checksum;  // 16 bits

			/// <summary>
			/// Size of the header in bytes; NdpMessage and every subclass start reading their own
			/// fields at this offset.
			/// </summary>
			public const int length = 4;   // octets (bytes)

			public icmpv6Header(byte[] data, int offset)
			{
				// When data is null or fewer than four bytes remain from offset, nothing is read
				// and all three fields stay zero, so callers get type 0 rather than an exception.
				if (null != data  &&  offset + length <= data.Length)
				{
					icmpv6Type     = data[   offset];             // 8 bits
					icmpv6Code     = data[1 + offset];            // 8 bits
					// Byte 2 is the high byte: bytes 0x12, 0x34 give 0x1234. NdpMessage.ToArray
					// writes it back in the same order.
					icmpv6Checksum = (ushort)((data[2 + offset] << 8) | data[3 + offset]);  // 16 bits
				}
			}

			public void dump(string tag)
			{
				Dbg.DebugTrace("{0}: icmpv6.type = {1} .code = {2} .checksum = 0x{3}", tag, icmpv6Type, icmpv6Code, icmpv6Checksum.ToString("X4"));
			}

			/// <summary>
			/// Maps type and code to a readable name. Several types are named only for code 0, and
			/// any other code falls through to the generic form at the end, so type 1 code 9 yields
			/// "t=1, c=9". Types 100, 101, 127, 143, 148 to 152, 155, 200, 201 and 255 are named
			/// whatever the code.
			/// </summary>
			public override string ToString()
			{
				switch (icmpv6Type)
				{
					case 1: // 1 Destination Unreachable [RFC4443]
						switch (icmpv6Code)
						{
							case 0:  return "Destination Unreachable: no route to destination";
							case 1:  return "Destination Unreachable: communication with destination administratively prohibited";
							case 2:  return "Destination Unreachable: beyond scope of source address";
							case 3:  return "Destination Unreachable: address unreachable";
							case 4:  return "Destination Unreachable: port unreachable";
							case 5:  return "Destination Unreachable: source address failed ingress/egress policy";
							case 6:  return "Destination Unreachable: reject route to destination";
							case 7:  return "Destination Unreachable: Error in Source Routing Header";
							default: break;
						}
						break;
					case 2: // 2 Packet Too Big [RFC4443]
						if (0 == icmpv6Code)
						{
							return "Packet too big";
						}
						break;
					case 3: // 3 Time Exceeded [RFC4443]
						switch (icmpv6Code)
						{
							case 0: return "Time Exceeded: hop limit exceeded in transit";
							case 1: return "Time Exceeded: fragment reassembly time exceeded";
							default: break;
						}
						break;
					case 4: // 4 Parameter Problem [RFC4443]
						switch (icmpv6Code)
						{
							case 0: return "Parameter Problem: erroneous header field encountered";
							case 1: return "Parameter Problem: unrecognized Next Header type encountered";
							case 2: return "Parameter Problem: unrecognized IPv6 option encountered";
							default: break;
						}
						break;
					case 100: // 100 Private Experimentation [RFC4443]
					case 101: // 101 Private Experimentation [RFC4443]
					case 200: // 200 Private Experimentation [RFC4443]
					case 201: // 201 Private Experimentation [RFC4443]
						return "Private Experimentation";
					case 127: // 127 Reserved for expansion of ICMPv6 error messages [RFC4443]
						return "Reserved for expansion of ICMPv6 error messages";
					case 128: // 128 Echo Request [RFC4443]
						if (0 == icmpv6Code)
						{
							return "Echo Request";
						}
						break;
					case 129: // 129 Echo Reply [RFC4443]
						if (0 == icmpv6Code)
						{
							return "Echo Reply";
						}
						break;
					case 130: // 130 Multicast Listener Query [RFC 2710]
						if (0 == icmpv6Code)
						{
							return "Multicast Listener Query";
						}
						break;
					case 131: // 131 Multicast Listener Report [RFC 2710]
						if (0 == icmpv6Code)
						{
							return "Multicast Listener Report";
						}
						break;
					case 132: // 132 Multicast Listener Done [RFC 2710]
						if (0 == icmpv6Code)
						{
							return "Multicast Listener Done";
						}
						break;
					case 133: // 133 Router Solicitation [RFC4861]
						if (0 == icmpv6Code)
						{
							return "NDP: Router Solicitation";
						}
						break;
					case 134: // 134 Router Advertisement [RFC4861]
						if (0 == icmpv6Code)
						{
							return "NDP: Router Advertisement";
						}
						break;
					case 135: // 135 Neighbor Solicitation [RFC4861]
						if (0 == icmpv6Code)
						{
							return "NDP: Neighbor Solicitation";
						}
						break;
					case 136: // 136 Neighbor Advertisement [RFC4861]
						if (0 == icmpv6Code)
						{
							return "NDP: Neighbor Advertisement";
						}
						break;
					case 137: // 137 Redirect Message [RFC4861]
						if (0 == icmpv6Code)
						{
							return "NDP: Redirect Message";
						}
						break;
					case 138: // 138 Router Renumbering [RFC2894]
						switch (icmpv6Code)
						{
							case 0:    return "Router Renumbering: Router Renumbering Command";
							case 1:    return "Router Renumbering: Router Renumbering Result";
							// Code 255 is listed apart from 0 and 1, so codes 2 through 254 fall
							// back to the generic form.
							case 0xFF: return "Router Renumbering: Sequence Number Reset";
							default: break;
						}
						break;
					case 139: // 139 ICMP Node Information Query [RFC 4620]
						switch (icmpv6Code)
						{
							case 0: return "ICMP Node Information Query: The Data field contains an IPv6 address which is the Subject of this Query.";
							case 1: return "ICMP Node Information Query: The Data field contains a name which is the Subject of this Query, or is empty, as in the case of a NOOP.";
							case 2: return "ICMP Node Information Query: The Data field contains an IPv4 address which is the Subject of this Query.";
							default: break;
						}
						break;
					case 140: // 140 ICMP Node Information Response [RFC 4620]
						switch (icmpv6Code)
						{
							case 0: return "ICMP Node Information Response: A successful reply. The Reply Data field may or may not be empty.";
							case 1: return "ICMP Node Information Response: The Responder refuses to supply the answer. The Reply Data field will be empty.";
							case 2: return "ICMP Node Information Response: The Qtype of the Query is unknown to the Responder. The Reply Data field will be empty.";
							default: break;
						}
						break;
					case 141: // 141 Inverse Neighbor Discovery Solicitation Message [RFC3122]
						if (0 == icmpv6Code)
						{
							return "Inverse Neighbor Discovery Solicitation Message";
						}
						break;
					case 142: // 142 Inverse Neighbor Discovery Advertisement Message [RFC3122]
						if (0 == icmpv6Code)
						{
							return "Inverse Neighbor Discovery Advertisement Message";
						}
						break;
					case 143: // 143 Version 2 Multicast Listener Report [RFC 3810]
						return "Multicast Listener Discovery v2";
					case 144: // 144 Home Agent Address Discovery Request Message [RFC3775]
						if (0 == icmpv6Code)
						{
							return "Home Agent Address Discovery Request Message";
						}
						break;
					case 145: // 145 Home Agent Address Discovery Reply Message [RFC3775]
						if (0 == icmpv6Code)
						{
							return "Home Agent Address Discovery Reply Message";
						}
						break;
					case 146: // 146 Mobile Prefix Solicitation [RFC3775]
						if (0 == icmpv6Code)
						{
							return "Mobile Prefix Solicitation";
						}
						break;
					case 147: // 147 Mobile Prefix Advertisement [RFC3775]
						if (0 == icmpv6Code)
						{
							return "Mobile Prefix Advertisement";
						}
						break;
					case 148: // 148 Certification Path Solicitation [SEND]
						return "Certification Path Solicitation";
					case 149: // 149 Certification Path Advertisement [SEND]
						return "Certification Path Advertisement";
					case 150: // Multicast Router Advertisement [RFC4286]
						return "Multicast Router Advertisement";
					case 151: // Multicast Router Solicitation [RFC4286]
						return "Multicast Router Solicitation";
					case 152: // Multicast Router Termination [RFC4286]
						return "Multicast Router Termination";
					case 155: // 155 RPL Control Message [RFC-ietf-roll-rpl-19]
						return "RPL Control Message";
					case 255:
						return "Reserved for expansion of ICMPv6 informational messages";
					default:
						break;
				}
				return string.Format("t={0}, c={1}", icmpv6Type, icmpv6Code);
			}

		}

		/// <summary>
		/// One type-length-value option following the fixed part of an NDP message. octOctets is
		/// the whole option's size in units of eight bytes, including the two-byte type and length
		/// prefix, so the payload holds 8 * octOctets - 2 bytes.
		/// </summary>
		public class icmpv6Option
		{
			public byte type;       // 8 bits
			public byte octOctets;  // 8 bits
			public byte[] payload;
			/// <summary>
			/// Bytes consumed from the source array: 2 plus the payload actually copied.
			/// ParseOptions advances by this amount.
			/// </summary>
			public int length;  // of options encoding, not just payload

			public icmpv6Option(byte[] data, int start)
			{
				length = 0;
				// Each read increments length, so after these two lines length is 2 and marks
				// where the payload starts. Nothing checks bounds here, so start must leave at
				// least two bytes in data.
				this.type      = data[start + length++];  // 8 bits
				this.octOctets = data[start + length++];  // 8 bits

				// octOctets 1 gives 6 payload bytes and an 8-byte option. octOctets 0 gives -2,
				// which is clamped to 0 below, so a zero-length option still consumes its two
				// prefix bytes.
				int rcvPayloadLength = 8 * octOctets - 2;
				if (rcvPayloadLength < 0)
				{
					rcvPayloadLength = 0;
				}
				// A short buffer is only reported; the payload is then truncated to the bytes left
				// rather than rejected.
				if (data.Length < start + length + rcvPayloadLength)
				{
					Dbg.ErrorTrace("Expected type={0} octOctets={1} @ [0x{2}] to mean payload=[0x{3}:{4}] but there remain only [:{5}]", type, octOctets, start.ToString("X4"), (start + length).ToString("X4"), rcvPayloadLength, data.Length - (start + length));
				}
				// The copy length is the smaller of the declared payload and what remains, so
				// length never runs past data.Length. Example: start 0x10, octOctets 2,
				// data.Length 0x18: 14 bytes are declared but 6 remain, so 6 bytes are kept and
				// length becomes 8.
				payload = Utilities.Slice(data, start + length,  System.Math.Min(rcvPayloadLength, data.Length - (start + length)));
				length += payload.Length;
			}

			/// <summary>
			/// Renders the option by type. Link-layer options show the payload as a
			/// PhysicalAddress, and unknown types dump the raw payload bytes.
			/// </summary>
			public override string ToString()
			{
				switch (type)
				{
					case   1: //  1 Source Link-Layer Address [RFC4861]
						return string.Format("Source Link Layer = {0}", new System.Net.NetworkInformation.PhysicalAddress(payload));
					case   2: //  2 Target Link-Layer Address [RFC4861]
						return string.Format("Target Link Layer = {0}", new System.Net.NetworkInformation.PhysicalAddress(payload));
					case   3: //  3 Prefix Information [RFC4861]
						System.Net.IPAddress prefix = null;
						try
						{
							// Prefix Information payload layout as read here: byte 0 prefix
							// length, byte 1 flags, bytes 2 to 5 and 6 to 9 two 32-bit lifetimes,
							// bytes 10 to 13 skipped, and the prefix from byte 14 on. octOctets 4
							// gives a 30-byte payload, leaving 16 bytes for an IPv6 address.
							prefix = new System.Net.IPAddress((payload.Skip(14)).ToArray());
						}
						catch (System.Exception exc)
						{
							// If the address cannot be built, the failure is reported and prefix
							// stays null, so the string is still produced with an empty prefix.
							// Thread aborts are rethrown.
							Dbg.ReportException(exc, "parsing IPAddress of {0} bytes", payload.Length - 14);
							if (Dbg.ContainsThreadAbortException(exc))
							{
								throw;
							}
						}
						// Bit 7 of byte 1 is printed as L and bit 6 as A. The two lifetimes are
						// read with BitConverter and passed through NetUtilities.ntoh.
						return string.Format("Prefix info: pl={0} L={1} A={2} VL={3} PL={4} pfx={5}", payload[0], payload[1] >> 7, (payload[1] >> 6) & 1, NetUtilities.ntoh(BitConverter.ToUInt32(payload, 2)), NetUtilities.ntoh(BitConverter.ToUInt32(payload, 6)), prefix);
					case   4: //  4 Redirected Header [RFC4861]
						return "Redirect header ....";
					case   5: //  5 MTU [RFC4861]
						// The MTU payload starts with two bytes that are skipped; the 32-bit value
						// sits at payload offset 2.
						return string.Format("MTU: {0}", NetUtilities.ntoh(BitConverter.ToUInt32(payload, 2)));
					default:
						return string.Format("t={0} l={1}\n{2}", type, payload.Length, Dbg.DumpBytesBlock("icmpv6Option", payload, 0, payload.Length));
				}
			}

			public void dump(string tag)
			{
				Dbg.DebugTrace("{0}: icmpv6Option.type = {1} .octOctets = {2} .payload.length= {3}", tag, type, octOctets, payload.Length);
			}

		} // class icmpv6Option

		/// <summary>
		/// Base for all parsed NDP messages: holds the header and the options list, and provides
		/// the factory, the option lookup and the shared serialization.
		/// </summary>
		public class NdpMessage
		{
			public icmpv6Header icmpv6Header;
			public List<icmpv6Option> options;

			/// <summary>
			/// Reads only the header. options is left empty here and filled by subclass
			/// constructors through ParseOptions once their fixed fields are read.
			/// </summary>
			public NdpMessage(byte[] data)
			{
				options = new System.Collections.Generic.List<icmpv6Option>();
				int pos = 0;
				icmpv6Header = new icmpv6Header(data, pos);
				pos += icmpv6Header.length;
			}

			/// <summary>
			/// Serializes the header, checksum high byte first, followed by every kept option in
			/// list order. Subclasses override this to insert their fixed fields between the two.
			/// The checksum is copied as stored, not recomputed.
			/// </summary>
			public virtual byte[] ToArray()
			{
				List<byte> bytes = new List<byte>();
				bytes.Add(icmpv6Header.icmpv6Type);
				bytes.Add(icmpv6Header.icmpv6Code);
				bytes.Add((byte)(icmpv6Header.icmpv6Checksum >> 8));
				bytes.Add((byte)(icmpv6Header.icmpv6Checksum & 255));
				for (int i = 0; i < options.Count; i++)
				{
					bytes.Add(options[i].type);
					bytes.Add(options[i].octOctets);
					bytes.AddRange(options[i].payload);
				}
				return bytes.ToArray();
			}

			/// <summary>
			/// Traces the class name and header description, then each option tagged with its
			/// index, such as "rx.opt[0]".
			/// </summary>
			public void dump(string tag)
			{
				Dbg.DebugTrace("{0}: {1}: {2}", tag, this.GetType().Name, icmpv6Header.ToString());
				for (int i = 0; i < options.Count; i++)
				{
					options[i].dump(tag + ".opt[" + i + "]");
				}
			}

			/// <summary>
			/// Reads consecutive options from offset to the end of data, replacing any earlier
			/// list.
			/// </summary>
			protected void ParseOptions(byte[] data, int offset)
			{
				options = new System.Collections.Generic.List<icmpv6Option>();
				if (null != data)
				{
					// The loop runs only while at least three bytes remain after offset, so a
					// trailing two-byte fragment is not parsed.
					while (offset < data.Length - 2)
					{
						var opt = new icmpv6Option(data, offset);
						// Options declaring zero length are left out of the list but still
						// skipped, since their length is 2, so the loop always advances.
						if (0 < opt.octOctets)
						{
							options.Add(opt);
						}
						offset += opt.length;
					}
				}
			}

			/// <summary>
			/// Returns the first option of the given type, or null when there is none.
			/// </summary>
			protected icmpv6Option FindOption(int type)
			{
				icmpv6Option result = null;
				TryFindOption(type, out result);
				return result;
			}

			/// <summary>
			/// Linear search in list order; with duplicate types only the first match is returned.
			/// </summary>
			protected bool TryFindOption(int type, out icmpv6Option opt)
			{
				opt = null;
				foreach (icmpv6Option option in options)
				{
					if (type == option.type)
					{
						opt = option;
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Each recognizer checks the type byte, code 0 and a minimum length. Here 8 bytes
			/// covers the header plus the 4 reserved bytes that NdpRouterSolicitation reads.
			/// </summary>
			public static bool IsNdpRouterSolicitation(byte[] data)
			{
				return ((null != data)
						&& (8 <= data.Length)
						&& (0x85 == data[0])
						&& (0x00 == data[1])
						);
			}

			public static bool IsNdpRouterAdvertisement(byte[] data)
			{
				return ((null != data)
						&& (18 <= data.Length)
						&& (0x86 == data[0])
						&& (0x00 == data[1])
						);
			}

			/// <summary>
			/// 24 bytes covers the header, 4 reserved bytes and the 16-byte target address that
			/// NdpNeighborSolicitation reads.
			/// </summary>
			public static bool IsNdpNeighborSolicitation(byte[] data)
			{
				return ((null != data)
						&& (24 <= data.Length)
						&& (0x87 == data[0])
						&& (0x00 == data[1])
						);
			}

			public static bool IsNdpNeighborAdvertisement(byte[] data)
			{
				return ((null != data)
						&& (24 <= data.Length)
						&& (0x88 == data[0])
						&& (0x00 == data[1])
						);
			}

			public static bool IsNdpRedirect(byte[] data)
			{
				return ((null != data)
						&& (40 <= data.Length)
						&& (0x89 == data[0])
						&& (0x00 == data[1])
						);
			}

			/// <summary>
			/// Matches types 1 through 4 and 127 whatever the code or length. These type values
			/// never overlap the 0x85 to 0x89 checks above, so TryCreate selects at most one
			/// subclass.
			/// </summary>
			public static bool IsNdpError(byte[] data)
			{
				return ((null != data)
						&& ((1 <= data[0]  &&  data[0] <= 4)
						||
						(0x7F == data[0])
						)
						);
			}

			/// <summary>
			/// Sums the buffer as big-endian 16-bit words in a 32-bit accumulator, folds the
			/// carries back into the low 16 bits twice and returns the one's complement.
			/// </summary>
			public static ushort ComputeChecksum(byte[] payLoad)
			{
				uint csum = 0;
				ushort word16 = 0;
				ushort lx = 0;

				// Sum the header content ....
				for (int i = 0; i < payLoad.Length / 2; ++i)
				{
					ushort hx = (ushort)(payLoad[i * 2] << 8);
					lx = payLoad[(i * 2) + 1];
					word16 = (ushort)(hx | lx);

					csum += word16;
				}

				if ((payLoad.Length % 2) != 0)
				{
					csum += payLoad[payLoad.Length - 1];
				}

				// Example: words 0x0001 and 0xFFFF sum to 0x10000. The first fold gives 0x0001,
				// the second leaves it unchanged, and the complement returns 0xFFFE.
				csum = (csum >> 16) + (csum & 0xffff);
				csum = csum + (csum >> 16);

				// Take one's compliment of csum
				word16 = (ushort)~csum;

				return word16;
			}

			/// <summary>
			/// Whole-array form; returns null when the bytes are not a recognized NDP message.
			/// </summary>
			public static NdpMessage Create(byte[] data)
			{
				return Create(data, 0, data.Length);
			}

			public static NdpMessage Create(byte[] data, int offset, int length)
			{
				NdpMessage result = null;
				if (TryCreate(data, offset, length, out result))
				{
					return result;
				}
				return null;
			}

			public static bool TryCreate(byte[] data, out NdpMessage ndp)
			{
				return TryCreate(data, 0, data.Length, out ndp);
			}

			/// <summary>
			/// Any exception during parsing is reported and swallowed, leaving ndp null and
			/// returning false. Thread aborts are the exception and are rethrown.
			/// </summary>
			public static bool TryCreate(byte[] data, int offset, int length, out NdpMessage ndp)
			{
				ndp = null;
				try
				{
					// Skip and Take stop at the array's end, so an offset or length past it yields
					// a shorter array, and the recognizers' length checks see the real size. The
					// slice is copied again for the chosen constructor.
					byte[] msg = (null == data) ? null : data.Skip(offset).Take(length).ToArray();
					// The checks are separate ifs rather than else-ifs. Because their type bytes
					// differ, at most one assignment runs.
					if (IsNdpRouterSolicitation(msg))
					{
						ndp = new NdpRouterSolicitation(data.Skip(offset).Take(length).ToArray());
					}
					if (IsNdpRouterAdvertisement(msg))
					{
						ndp = new NdpRouterAdvertisement(data.Skip(offset).Take(length).ToArray());
					}
					if (IsNdpNeighborSolicitation(msg))
					{
						ndp = new NdpNeighborSolicitation(data.Skip(offset).Take(length).ToArray());
					}
					if (IsNdpNeighborAdvertisement(msg))
					{
						ndp = new NdpNeighborAdvertisement(data.Skip(offset).Take(length).ToArray());
					}
					if (IsNdpRedirect(msg))
					{
						ndp = new NdpRedirect(data.Skip(offset).Take(length).ToArray());
					}
					if (IsNdpError(msg))
					{
						ndp = new NdpError(data.Skip(offset).Take(length).ToArray());
					}
				}
				catch (System.Exception exc)
				{
					Dbg.ReportException(exc);
					if (Dbg.ContainsThreadAbortException(exc))
					{
						throw;
					}
				}
				// Every unrecognized or failed input is logged here, so callers get one error
				// trace per rejected packet.
				if (null == ndp)
				{
					Dbg.ErrorTrace("Received ICMPv6 packet that can't be parsed as NDP");
				}
				return null != ndp;
			}

			/// <summary>
			/// Built from the payload of the first option of type 1; null when the message carries
			/// none.
			/// </summary>
			public PhysicalAddress SourceMAC
			{
				get
				{
					icmpv6Option opt = null;
					if (TryFindOption(1, out opt))
					{
						return new PhysicalAddress(opt.payload);
					}
					return null;
				}
			}

			public PhysicalAddress TargetMAC
			{
				get
				{
					icmpv6Option opt = null;
					if (TryFindOption(2, out opt))
					{
						return new PhysicalAddress(opt.payload);
					}
					return null;
				}
			}

			/// <summary>
			/// A missing link-layer option leaves its side of the arrow empty.
			/// </summary>
			public override string ToString()
			{
				return string.Format("{0}: {1} => {2}", GetType().Name, SourceMAC == null ? "" : NetUtilities.MacAddressInHumanFormat(SourceMAC), TargetMAC == null ? "" : NetUtilities.MacAddressInHumanFormat(TargetMAC));
			}

			/// <summary>
			/// Builds an error description without needing an instance. Known codes get a fixed
			/// suffix and other codes append the number, so type 3 code 5 gives "Time Exceeded: 5".
			/// Type 0 returns an empty string.
			/// </summary>
			public static string ErrorStringFromIcmpTypeAndCode(byte type, byte code)
			{
				string txt = string.Empty;
				switch (type)
				{
					case 1:
						txt = "Destination Unreachable";
						switch (code)
						{
							case 0:
								txt += ": No route to destination.";
								break;
							case 1:
								txt += ": Communication with destination administratively prohibited.";
								break;
							case 2:
								txt += ": Not Assigned.";
								break;
							case 3:
								txt += ": Address Unreachable.";
								break;
							case 4:
								txt += ": Port Unreachable.";
								break;
							default:
								txt += string.Format(": {0}", code);
								break;
						}
						break;
					case 2:
						txt = "Packet too big";
						switch (code)
						{
							case 0:
								break;
							default:
								txt += string.Format(": {0}", code);
								break;
						}
						break;
					case 3:
						txt = "Time Exceeded";
						switch (code)
						{
							case 0:
								txt += ": Hop Limit Exceeded.";
								break;
							case 1:
								txt += ": Fragment Reassembly Time Exceeded.";
								break;
							default:
								txt += string.Format(": {0}", code);
								break;
						}
						break;
					case 4:
						txt = "Parameter Problem";
						switch (code)
						{
							case 0:
								txt += ": Erroneous Header Field.";
								break;
							case 1:
								txt += ": Unrecognized Next Header Type.";
								break;
							case 2:
								txt += ": Unrecognized IPv6 Option.";
								break;
							default:
								txt += string.Format(": {0}", code);
								break;
						}
						break;
					case 0x7F:
						txt = string.Format("Extended Error: {0}", code);
						break;
					case 0:
						break;
					default:
						// txt is still empty at this point, so += acts as a plain assignment.
						txt += string.Format("Error? Type: {0} Code: {1}", type, code);
						break;
				}
				return txt;
			}

		}

		/// <summary>
		/// Router solicitation: the header, 4 reserved bytes, then options.
		/// </summary>
		public class NdpRouterSolicitation : NdpMessage
		{
			public uint reserved;

			public NdpRouterSolicitation(byte[] data)
				: base(data)
			{
				Dbg.DebugTrace("{1}: {2} bytes\n{0}: debug: {1}: {2} bytes", Dbg.CallersLocation, this.GetType().Name, data.Length);
				int pos = icmpv6Header.length;
				// A mismatched type is only traced, and parsing continues with the same layout.
				if (0x85 != icmpv6Header.icmpv6Type)
				{
					Dbg.ErrorTrace("Expected icmpv6Header.icmpv6Type=={0} but {1}", 0x85, icmpv6Header.icmpv6Type);
				}
				if (data.Length < pos + 4)
				{
					Dbg.ErrorTrace("Needs at least {0} bytes but only {1} available from offset {2}.", 4, data.Length - pos, pos);
				}
				if (4 <= data.Length - pos)
				{
					// reserved is read here and written in ToArray with BitConverter in machine
					// byte order, so ToArray reproduces the original four bytes.
					reserved = BitConverter.ToUInt32(data, pos);
					pos += 4;
				}
				Dbg.DebugTrace(".reserved        = {0:X8}", reserved);

				// Options follow ....
				if (2 <= data.Length - pos)
				{
					// Options are parsed only if at least two bytes remain after the fixed fields.
					ParseOptions(data, pos);
				}
			}

			/// <summary>
			/// Same as the base layout, with the reserved word inserted after the header.
			/// </summary>
			public override byte[] ToArray()
			{
				List<byte> bytes = new List<byte>();
				bytes.Add(icmpv6Header.icmpv6Type);
				bytes.Add(icmpv6Header.icmpv6Code);
				bytes.Add((byte)(icmpv6Header.icmpv6Checksum >> 8));
				bytes.Add((byte)(icmpv6Header.icmpv6Checksum & 255));
				bytes.AddRange(BitConverter.GetBytes(reserved));
				for (int i = 0; i < options.Count; i++)
				{
					bytes.Add(options[i].type);
					bytes.Add(options[i].octOctets);
					bytes.AddRange(options[i].payload);
				}
				return bytes.ToArray();
			}
		}

		/// <summary>
		/// Router advertisement: after the header come the hop limit, a flag byte, the router
		/// lifetime, the reachable time and the retransmit timer, then options.
		/// </summary>
		public class NdpRouterAdvertisement : NdpMessage
		{
			public byte hopLimit;   // Cur Hop Limit:    8 bits
			public bool M;          // M (Managed Address Configuration) Flag: 1 bit
			public bool O;          // O (Other Configuration) Flag:  1 bit
			/// <summary>
			/// After parsing, this holds only the low six bits of the flag byte; M and O carry the
			/// top two bits.
			/// </summary>
			public ushort reserved;  // Reserved         6 bits
			public ushort lifetime;  // Router Lifetime: 16 bits
								   // Reachable Time:   32 bits
								   // Retrans Timer:    32 bits

			public uint reachableTime;
			public uint retransTime;

			public NdpRouterAdvertisement(byte[] data)
				: base(data)
			{
				int pos = icmpv6Header.length;
				if (0x86 != icmpv6Header.icmpv6Type)
				{
					Dbg.ErrorTrace("Expected icmpv6Header.icmpv6Type=={0} but {1}", 0x86, icmpv6Header.icmpv6Type);
				}
				if (data.Length < pos + 16 - 2)
				{
					Dbg.ErrorTrace("Needs at least {0} bytes but only {1} available from offset {2}.", 16 - 2, data.Length - pos, pos);
				}
				// Every fixed field is reset first, so a truncated message leaves the fields that
				// were not read at zero.
				hopLimit = 0;
				reserved = 0;
				M = false;
				O = false;
				lifetime = 0;
				reachableTime = 0;
				retransTime = 0;
				// The nested checks read each field only if enough bytes remain. Parsing stops at
				// the first field that does not fit, and pos stays just past the last field read,
				// which is where options are looked for.
				if (1 <= data.Length - pos)
				{
					hopLimit = data[pos++];
					if (1 <= data.Length - pos)
					{
						reserved = data[pos++];
						M = (0 != (reserved & 0x80));
						O = (0 != (reserved & 0x40));
						// Example: flag byte 0xC5 sets M and O and leaves reserved at 0x05.
						reserved &= unchecked((byte)(~0xC0));
						if (2 <= data.Length - pos)
						{
							lifetime = NetUtilities.ntoh(BitConverter.ToUInt16(data, pos));
							pos += 2;
							if (4 <= data.Length - pos)
							{
								reachableTime = NetUtilities.ntoh(BitConverter.ToUInt32(data, pos));
								pos += 4;
								if (4 <= data.Length - pos)
								{
									retransTime = NetUtilities.ntoh(BitConverter.ToUInt32(data, pos));
									pos += 4;
								}
							}
						}
					}
				}

				// Options follow ....
				if (2 <= data.Length - pos)
				{
					ParseOptions(data, pos);
				}
			}

			/// <summary>
			/// MTU from the first type-5 option, or 0 when there is no such option or its payload
			/// is shorter than 6 bytes.
			/// </summary>
			public uint MTU
			{
				get
				{
					foreach (icmpv6Option option in options)
					{
						if (5 == option.type)
						{
							// 2 reserved bytes, then MTU: 32 bits
							return (6 <= option.payload.Length) ? NetUtilities.ntoh(BitConverter.ToUInt32(option.payload, 2)) : 0;
						}
					}
					return 0;
				}
			}

			/// <summary>
			/// Raw payload of the first Prefix Information option, or null if there is none; its
			/// layout is the one decoded in icmpv6Option.ToString.
			/// </summary>
			public byte[] Prefix
			{
				get
				{
					foreach (icmpv6Option option in options)
					{
						if (3 == option.type)
						{
							return option.payload;
						}
					}
					return null;
				}
			}

			/// <summary>
			/// Raw payload of the first type-4 option, or null if there is none.
			/// </summary>
			public byte[] Redirect
			{
				get
				{
					foreach (icmpv6Option option in options)
					{
						if (4 == option.type)
						{
							return option.payload;
						}
					}
					return null;
				}
			}

			public override byte[] ToArray()
			{
				List<byte> bytes = new List<byte>();
				bytes.Add(icmpv6Header.icmpv6Type);
				bytes.Add(icmpv6Header.icmpv6Code);
				bytes.Add((byte)(icmpv6Header.icmpv6Checksum >> 8));
				bytes.Add((byte)(icmpv6Header.icmpv6Checksum & 255));
				bytes.Add(hopLimit);
				// Recombines the flag byte: with M and O set and reserved 0x05, it writes 0xC5
				// again.
				bytes.Add((byte)(reserved | (M ? 0x80 : 0) | (O ? 0x40 : 0)));
				// These fields go through NetUtilities.hton before BitConverter, the reverse of
				// the ntoh calls in the constructor.
				bytes.AddRange(BitConverter.GetBytes(NetUtilities.hton(lifetime)));
				bytes.AddRange(BitConverter.GetBytes(NetUtilities.hton(reachableTime)));
				bytes.AddRange(BitConverter.GetBytes(NetUtilities.hton(retransTime)));
				for (int i = 0; i < options.Count; i++)
				{
					bytes.Add(options[i].type);
					bytes.Add(options[i].octOctets);
					bytes.AddRange(options[i].payload);
				}
				return bytes.ToArray();
			}
		}

		public partial class NdpNeighborSolicitation : NdpMessage
		{
			public uint reserved;
			/// <summary>
			/// Stays null when fewer than 20 bytes follow the header.
			/// </summary>
			public IPAddress targetIP;

			public NdpNeighborSolicitation(byte[] data)
				: base(data)
			{
				int pos = icmpv6Header.length;
				if (0x87 != icmpv6Header.icmpv6Type)
				{
					Dbg.ErrorTrace("Expected icmpv6Header.icmpv6Type=={0} but {1}", 0x87, icmpv6Header.icmpv6Type);
				}
				if (data.Length < pos + 24 - 4)
				{
					Dbg.ErrorTrace("Needs at least {0} bytes but only {1} available from offset {2}.", 24 - 4, data.Length - pos, pos);
				}
				// The target address is read only after the reserved word fits and 16 more bytes
				// remain, which adds up to the 24-byte minimum that IsNdpNeighborSolicitation
				// checks.
				if (4 <= data.Length - pos)
				{
					reserved = BitConverter.ToUInt32(data, pos);
					pos += 4;
					if (16 <= data.Length - pos)
					{
						targetIP = new IPAddress(Utilities.Slice(data, pos, 16));
						pos += 16;
					}
				}

				// Options follow ....
				if (2 <= data.Length - pos)
				{
					// Any option bytes after the target address are parsed only when at least two
					// remain.
					ParseOptions(data, pos);
				}
			}
		}
	}
}
