/*
 * Builds, parses and dispatches ICMPv6 Neighbor Discovery messages (RFC 4861), and resolves an
 * IPv6 address to its MAC address. The message classes turn raw ICMPv6 bytes into typed fields and
 * back. The static BuildPacket methods produce complete 32-byte solicitation or advertisement
 * packets with the pseudo-header checksum filled in. NdpSniffer keeps one SimpleNdpSniffer per
 * started local address and a table of raw sender sockets; both exist only when the process runs
 * as administrator, and both are guarded by one lock. NeighborSolicit attaches a one-shot handler
 * to NdpSnifferEvent, sends a solicitation through QueryTarget and waits for the target's reply;
 * TryNeighborSolicit runs the same steps on a temporary sniffer that it disposes before returning.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.Principal;

namespace TORLEVO.Enterprise.OnvifClient	/* Assembly "onvifClient" */
{
	/*! \brief A class for handling Discovery tasks.
	*/
	public partial class Discovery
	{
		#region Neighbor Discover Protocol

		/* Read/Description: https://tools.ietf.org/html/rfc4861 */

		public partial class NdpNeighborSolicitation : NdpMessage
		{
			/// <summary>
			/// Serializes the message in field order: type, code, the checksum high byte first, the
			/// reserved field, the 16 target address bytes, then each option.
			/// </summary>
			public override byte[] ToArray()
			{
				var ret = new List<byte>();

				ret.Add(this.icmpv6Header.icmpv6Type);					// type (1b)
				ret.Add(this.icmpv6Header.icmpv6Code);					// code (1b)
				ret.Add((byte)(this.icmpv6Header.icmpv6Checksum >> 8));	// icmpv6Checksum (2b)
				ret.Add((byte)(this.icmpv6Header.icmpv6Checksum & 0xFF));// icmpv6Checksum

				// BitConverter writes in the machine's byte order with no hton step, unlike the
				// checksum bytes above.
				ret.AddRange(BitConverter.GetBytes(reserved));	// reserved
				ret.AddRange(targetIP.GetAddressBytes());		// targetIP

				// Options are appended in list order, and octOctets is written as stored, not
				// recomputed from the payload length.
				for (int pos = 0; pos < this.options.Count; ++pos) {
					ret.Add(this.options[pos].type);						// type
					ret.Add(this.options[pos].octOctets);					// octOctets
					ret.AddRange(this.options[pos].payload);				// payload
				}

				return ret.ToArray();
			}

			/// <summary>
			/// Produces a ready-to-send solicitation: 8 header bytes, the 16-byte target, then an
			/// 8-byte source link-layer option, which fills the 32-byte buffer exactly when
			/// remoteIP is IPv6. The checksum is computed last, over a pseudo-header plus the
			/// packet.
			/// </summary>
			public static byte[] BuildPacket(IPAddress remoteIP,
											 IPAddress localIP,
											 PhysicalAddress localMAC)
			{
				byte[] ret = new byte[32];
				int pos = 0;
				byte[] b;

				// Byte 0 is type 135; bytes 1 to 7 stay zero: code, the checksum placeholder and
				// the reserved word.
				for (int tm = 0; tm < 8; ++tm)
				{
					ret[pos++] = (0 != tm ? (byte)0 : (byte)135);	// .messageHeader.icmpv6Type   = 135
				}

				// The target address fills bytes 8 to 23.
				b = remoteIP.GetAddressBytes();
				Array.Copy(b, 0, ret, pos, b.Length);
				pos += b.Length;

				// Option type 1 with length 1, counted in 8-byte units: 2 header bytes plus 6 MAC
				// bytes.
				ret[pos++] = (byte)1;
				ret[pos++] = (byte)1;									// .messageHeader.options[0].optType = 0x01; .options[0].octOctets = number of octets = 1 (8 bytes total)

				// A null MAC leaves six zero bytes; a longer address is cut to its first six bytes
				// so it can't overrun the buffer.
				b = (null == localMAC ? new byte[6] : localMAC.GetAddressBytes());
				int l = b.Length;
				if (l > 6) { l = 6; Dbg.ErrorTrace("localMAC too long: {0}", localMAC); }
				Array.Copy(b, 0, ret, pos, l);							// .messageHeader.options[0].payload = mac_address(6;2b)
				// Advances by 6 even for a shorter MAC, so unused bytes stay zero and the layout
				// is fixed.
				pos += 6;

				byte[] src = localIP.GetAddressBytes();
				byte[] dst = remoteIP.GetAddressBytes();

				// The 40-byte IPv6 pseudo-header is 16 source bytes, 16 destination bytes, a
				// 4-byte length and 4 bytes ending in the next-header value; the packet follows
				// it, 72 bytes in all.
				byte[] chksumdata = new byte[40 + ret.Length];
				pos = 0;

				Array.Copy(src, 0, chksumdata, pos, src.Length);
				pos += src.Length;

				Array.Copy(dst, 0, chksumdata, pos, dst.Length);
				pos += dst.Length;

				// The upper-layer length in network order: 32 becomes 00 00 00 20.
				b = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int32)ret.Length));
				Array.Copy(b, 0, chksumdata, pos, b.Length);
				pos += b.Length;

				chksumdata[pos++] = 0;
				chksumdata[pos++] = 0;
				chksumdata[pos++] = 0;
				chksumdata[pos++] = 58;		// ICMPv6 next header

				Array.Copy(ret, 0, chksumdata, pos, ret.Length);
				pos += ret.Length;
				// The sum runs while bytes 2 and 3 are still zero, as the checksum rule requires;
				// the result is then written over them.
				b = BitConverter.GetBytes(NetUtilities.hton(NdpMessage.ComputeChecksum(chksumdata)));
				Array.Copy(b, 0, ret, 2, b.Length);							// .messageHeader.icmpv6Checksum   = to calculate;16b

				return ret;
			}

			public override string ToString() { return string.Format("{0}: {1}", base.ToString(), this.targetIP); }
		}	// end class: NdpNeighborSolicitation

		/// <summary>
		/// Neighbor Advertisement (type 136). R, S and O hold the router, solicited and override
		/// flags; reserved keeps the other 29 bits of that word.
		/// </summary>
		public class NdpNeighborAdvertisement : NdpMessage
		{
			public bool R;
			public bool S;
			public bool O;
			public uint reserved;
			public IPAddress targetIP;

			/// <summary>
			/// Parses the fields after the 4-byte ICMPv6 header that the base constructor reads.
			/// Each field is taken only if enough bytes remain, so a short packet leaves the later
			/// fields at their defaults instead of throwing.
			/// </summary>
			public NdpNeighborAdvertisement(byte[] data) : base(data)
			{
				int offset = 4;

				// A wrong type is only logged; parsing continues.
				if (136 != this.icmpv6Header.icmpv6Type) { Dbg.ErrorTrace("Expected icmpv6Header.icmpv6Type=={0} but {1}", 136, this.icmpv6Header.icmpv6Type); }

				// 24 bytes are needed (4 header, 4 flags, 16 target), but a shortfall is only
				// logged.
				if (data.Length < (offset + 20))
				{
					Dbg.ErrorTrace("Needs at least {0} bytes but only {1} available from offset {2}.", 20, (data.Length - offset), offset);
				}

				if ((data.Length - offset) >= 4)
				{
					this.reserved = BitConverter.ToUInt32(data, offset);	// this.reserved = .messageHeader.icmpv6Flags;
					offset += 4;

					// The word is read in machine order and then converted from network order, so
					// the flag bits always land in the top three bits. Example: a byte 0x40 at
					// data[4] gives 0x40000000, so S is true and R and O are false.
					this.reserved = NetUtilities.ntoh(this.reserved);

					this.R = 0 != (this.reserved & 0x80000000);
					this.S = 0 != (this.reserved & 0x40000000);
					this.O = 0 != (this.reserved & 0x20000000);
					// Clears the three flag bits so that reserved holds only the remaining 29 bits
					// and ToArray can OR the flags back in.
					this.reserved &= 0x1FFFFFFF;

					if ((data.Length - offset) >= 16)
					{
						this.targetIP = new IPAddress(Utilities.Slice(data, offset, 16));
						offset += 16;
					}
				}

				// Options need at least their 2-byte type and length header.
				if ((data.Length - offset) >= 2)
				{
					ParseOptions(data, offset);
				}
			}

			/// <summary>
			/// Reverses the constructor: the flags are merged back into the reserved word and
			/// written in network order. targetIP must be set, since its bytes are written without
			/// a null check.
			/// </summary>
			public override byte[] ToArray()
			{
				var ret = new List<byte>();

				ret.Add(this.icmpv6Header.icmpv6Type);						// type (1b)
				ret.Add(this.icmpv6Header.icmpv6Code);						// code (1b); must be zero
				ret.Add((byte)(this.icmpv6Header.icmpv6Checksum >> 8));		// icmpv6Checksum (2b)
				ret.Add((byte)(this.icmpv6Header.icmpv6Checksum & 0xFF));	// icmpv6Checksum

				ret.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int32)(this.reserved
															| (this.R ? 0x80000000 : 0)
															| (this.S ? 0x40000000 : 0)
															| (this.O ? 0x20000000 : 0)))));						// reserved
				ret.AddRange(this.targetIP.GetAddressBytes());		// .messageHeader.target.ipv6_address

				for (int pos = 0; pos < this.options.Count; ++pos) {
					ret.Add(this.options[pos].type);						// type
					ret.Add(this.options[pos].octOctets);					// octOctets
					ret.AddRange(this.options[pos].payload);				// payload
				}

				return ret.ToArray();
			}

			/// <summary>
			/// Builds a solicited advertisement from senderIP/senderMAC to askerIP, in the same
			/// 32-byte layout and with the same checksum steps as the solicitation. askerMAC does
			/// not enter the packet.
			/// </summary>
			public static byte[] BuildPacket(IPAddress senderIP,
											 PhysicalAddress senderMAC,
											 IPAddress askerIP,
											 PhysicalAddress askerMAC)
			{
				byte[] ret = new byte[32];
				int pos = 0;
				byte[] b;

				// Bytes 0 to 3 are type 136, code 0 and a zero checksum placeholder.
				for (int tm = 0; tm < 4; ++tm)
				{
					ret[pos++] = (0 != tm ? (byte)0 : (byte)136);		// .messageHeader.icmpv6Type   = 136
				}

				// Byte 4 carries the flags: 0x40 sets S only, leaving R and O clear.
				ret[pos++] = 0x40;	// S flag is set

				for (int tm = 0; tm < 3; ++tm)
				{
					ret[pos++] = 0;
				}

				b = senderIP.GetAddressBytes();
				Array.Copy(b, 0, ret, pos, b.Length);
				pos += b.Length;

				// Option type 2 is the target link-layer address, again 1 unit of 8 bytes.
				ret[pos++] = (byte)2;
				ret[pos++] = (byte)1;								// .messageHeader.options[0].optType = 0x02; .options[0].octOctets = number of octets = 1 (8 bytes total)

				b = (null == senderMAC ? new byte[6] : senderMAC.GetAddressBytes());
				int l = b.Length;
				if (l > 6) { l = 6; Dbg.ErrorTrace("senderMAC too long: {0}", senderMAC); }
				Array.Copy(b, 0, ret, pos, l);						// .messageHeader.options[0].payload = mac_address(6;2b)
				pos += 6;

				// The pseudo-header runs from sender to asker, matching the direction of a reply.
				byte[] src = senderIP.GetAddressBytes();
				byte[] dst = askerIP.GetAddressBytes();

				byte[] chksumdata = new byte[40 + ret.Length];
				pos = 0;

				Array.Copy(src, 0, chksumdata, pos, src.Length);
				pos += src.Length;

				Array.Copy(dst, 0, chksumdata, pos, dst.Length);
				pos += dst.Length;

				b = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int32)ret.Length));
				Array.Copy(b, 0, chksumdata, pos, b.Length);
				pos += b.Length;

				chksumdata[pos++] = 0;
				chksumdata[pos++] = 0;
				chksumdata[pos++] = 0;
				chksumdata[pos++] = 58;		// ICMPv6 next header

				Array.Copy(ret, 0, chksumdata, pos, ret.Length);
				pos += ret.Length;
				b = BitConverter.GetBytes(NetUtilities.hton(NdpMessage.ComputeChecksum(chksumdata)));
				Array.Copy(b, 0, ret, 2, b.Length);							// .messageHeader.icmpv6Checksum   = to calculate;16b

				return ret;
			}

			public override string ToString() { return string.Format("{0}: {1} == [{2}]", this.GetType().Name, NetUtilities.MacAddressInHumanFormat(this.TargetMAC), this.targetIP); }
		}	// end class: NdpNeighborAdvertisement

		/// <summary>
		/// Redirect (type 137): the target and destination addresses follow the reserved word.
		/// </summary>
		public class NdpRedirect : NdpMessage
		{
			public uint reserved;
			public IPAddress targetIP;
			public IPAddress destinationIP;

			public NdpRedirect(byte[] data) : base(data)
			{
				Dbg.DebugTrace("{1}: {2} bytes\n{0}: debug: {1}: {2} bytes", Dbg.CallersLocation, this.GetType().Name, data.Length);

				int offset = 4;

				if (137 != this.icmpv6Header.icmpv6Type) { Dbg.ErrorTrace("Expected icmpv6Header.icmpv6Type=={0} but {1}", 137, this.icmpv6Header.icmpv6Type); }

				// 40 bytes are needed (4 header, 4 reserved, two 16-byte addresses); a shortfall
				// is only logged.
				if (data.Length < (offset + 36))
				{
					Dbg.ErrorTrace("Needs at least {0} bytes but only {1} available from offset {2}.", 36, (data.Length - offset), offset);
				}

				if ((data.Length - offset) >= 4)
				{
					// Read in machine order and written back the same way by ToArray, so a parsed
					// redirect reproduces the original reserved bytes unchanged.
					this.reserved = BitConverter.ToUInt32(data, offset);	// this.reserved = .messageHeader.icmpv6Flags;
					offset += 4;

					if ((data.Length - offset) >= 16)
					{
						this.targetIP = new IPAddress(Utilities.Slice(data, offset, 16));
						offset += 16;

						if ((data.Length - offset) >= 16)
						{
							this.destinationIP = new IPAddress(Utilities.Slice(data, offset, 16));
							offset += 16;
						}
					}
				}

				Dbg.DebugTrace(".reserved      = {0:X8}", this.reserved);
				Dbg.DebugTrace(".targetIP      = {0}", this.targetIP);
				Dbg.DebugTrace(".destinationIP = {0}", this.destinationIP);

				// Options need at least their 2-byte type and length header.
				if ((data.Length - offset) >= 2)
				{
					ParseOptions(data, offset);
				}
			}
			/// <summary>
			/// Both targetIP and destinationIP must be set, since their bytes are written without
			/// null checks.
			/// </summary>
			public override byte[] ToArray()
			{
				var ret = new List<byte>();

				ret.Add(this.icmpv6Header.icmpv6Type);						// type (1b)
				ret.Add(this.icmpv6Header.icmpv6Code);						// code (1b)
				ret.Add((byte)(this.icmpv6Header.icmpv6Checksum >> 8));		// icmpv6Checksum (2b)
				ret.Add((byte)(this.icmpv6Header.icmpv6Checksum & 0xFF));	// icmpv6Checksum

				ret.AddRange(BitConverter.GetBytes(this.reserved));				// .messageHeader.icmpv6Flags = reserved
				ret.AddRange(this.targetIP.GetAddressBytes());		// .messageHeader.target.ipv6_address
				ret.AddRange(this.destinationIP.GetAddressBytes());	// .messageHeader.destination.ipv6_address

				for (int pos = 0; pos < this.options.Count; ++pos) {
					ret.Add(this.options[pos].type);						// type
					ret.Add(this.options[pos].octOctets);					// octOctets
					ret.AddRange(this.options[pos].payload);				// payload
				}

				return ret.ToArray();
			}

			public override string ToString() { return string.Format("{0}: {1} => {2}", base.ToString(), this.targetIP, this.destinationIP); }
		}	// end class: NdpRedirect

		/// <summary>
		/// Wraps an ICMPv6 error message: only the base header is used, turned into readable text.
		/// </summary>
		public class NdpError : NdpMessage
		{
			public string Message;

			public NdpError(byte[] data) : base(data)
			{
				Dbg.DebugTrace("{1}: {2} bytes\n{0}: debug: {1}: {2} bytes", Dbg.CallersLocation, this.GetType().Name, data.Length);

				// Message depends only on the type and code that the base constructor parsed.
				this.Message = ErrorStringFromIcmpTypeAndCode(this.icmpv6Header.icmpv6Type, this.icmpv6Header.icmpv6Code);
				Dbg.DebugTrace(".Message = {0}", this.Message);
			}

			public override string ToString() { return string.Format("{0}: {1}", base.ToString(), this.Message); }
		}	// end class: NdpError

		/// <summary>
		/// Data handed to NdpSnifferEvent subscribers for each message: the receiving NIC, the
		/// parsed message and the remote address and MAC.
		/// </summary>
		public class NdpSnifferEventArgs : EventArgs
		{
			public NdpSnifferEventArgs() { }

			public int LocalNicInterfaceIndex { get; set; }
			public IPAddress LocalNicIPAddress { get; set; }
			public NdpMessage NdpMessage { get; set; }
			public IPAddress RemoteIPAddress { get; set; }
			public PhysicalAddress RemoteMAC { get; set; }
		}	// end class: NdpSnifferEventArgs

		public partial class NdpSniffer : IDisposable
		{
			#region Constructors & Finalizer

			/// <summary>
			/// Without administrator rights both collections stay null. Start then silently adds
			/// nothing, and QueryTarget throws for any target other than the local address.
			/// </summary>
			public NdpSniffer()
			{
				if (Utilities.IsRunningAsAdministrator)
				{
					this._sniffers = new List<SimpleNdpSniffer>();
					this._senders = new Dictionary<IPAddress, RawSocket>();
				}
				else
				{
					Dbg.WarningTrace("IsRunningAsAdministrator == false; no RAW socket are in use as NDP sniffers or senders");
				}
			}

			#endregion

			#region Dynamic + instance data

			/// <summary>
			/// Guards both collections; Dispose sets it to null, so every public method checks
			/// IsDisposed before it reaches a lock.
			/// </summary>
			private object _sync = new object();
			private List<SimpleNdpSniffer> _sniffers;
			/// <summary>
			/// Raw sender sockets keyed by local address.
			/// </summary>
			private Dictionary<IPAddress, RawSocket> _senders;

			#endregion

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Runs once, as IsDisposed short-circuits repeated calls. With alsoDisposeManaged
			/// false it only marks the object disposed.
			/// </summary>
			public virtual void Dispose(bool alsoDisposeManaged)
			{
				if (this.IsDisposed) { return; }
				this.IsDisposed = true;
				if (alsoDisposeManaged)
				{
					lock (this._sync)
					{
						if (null != this._sniffers)
						{
							foreach (SimpleNdpSniffer sniffer in this._sniffers)
							{
								sniffer.Dispose();
							}
							this._sniffers.Clear();
						}
						if (null != this._senders)
						{
							foreach (var kvp in this._senders)
							{
								kvp.Value.Dispose();
							}
							this._senders.Clear();
						}
						this._sniffers = null;
						this._senders = null;
						// Dropping the subscribers means no handler is kept alive by this object
						// after disposal.
						this.NdpSnifferEvent = null;
					}
					this._sync = null;
				}
			}

			public bool IsDisposed { get; private set; }

			/// <summary>
			/// Raised for received or simulated NDP messages; NeighborSolicit adds and removes its
			/// own one-shot handler here.
			/// </summary>
			public NdpSnifferEventHandler NdpSnifferEvent;

			/// <summary>
			/// Starts a sniffer on every IPv6 link-local address the host's DNS entry lists. Every
			/// address is tried even after a failure, and the failures are then thrown together as
			/// one AggregateException.
			/// </summary>
			public void Start()
			{
				if (this.IsDisposed) { throw new ObjectDisposedException("This NdpSniffer instance is already Disposed."); }

				IEnumerable<IPAddress> addressList = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList.Where(al => al.AddressFamily == AddressFamily.InterNetworkV6).AsEnumerable();
				Dbg.DebugTrace("(): NdpSniffer on: {0}", string.Join(", ", addressList));

				List<Exception> le = new List<Exception>();

				foreach (IPAddress ip in addressList)
				{
					if (ip.IsIPv6LinkLocal)
					{
						try {
							this.Start(ip);
						}
						catch (Exception ex)
						{
							Dbg.ReportException(ex, "NdpSniffer.Start: call to Start( {0} )", ip);
							// A thread abort is rethrown at once rather than collected with the
							// others.
							if (Dbg.ContainsThreadAbortException(ex)) { throw; }
							le.Add(new InvalidOperationException(string.Format("NdpSniffer.Start: call to Start( {0} )", ip), ex));
						}
					}
				}

				if (0 != le.Count) { throw new AggregateException("NdpSniffer.Start() had some issues:", le.ToArray()); }
			}

			/// <summary>
			/// The address must be non-null, IPv6 and unicast. Starting the same address twice adds
			/// a second sniffer.
			/// </summary>
			public void Start(IPAddress localNIC)
			{
				if (this.IsDisposed) { throw new ObjectDisposedException("This NdpSniffer instance is already Disposed."); }

				if (null == localNIC) { throw new ArgumentNullException("localNIC"); }
				if (AddressFamily.InterNetworkV6 != localNIC.AddressFamily) { throw new ArgumentException("localNIC must be IPv6", "localNIC"); }
				if (!NetUtilities.IsUnicast(localNIC)) { throw new ArgumentException("localNIC must be unicast IPv6", "localNIC"); }

				Dbg.DebugTrace("( {0} )", localNIC);

				lock (this._sync)
				{
					if (null != this._sniffers)
					{
						try
						{
							SimpleNdpSniffer newSniffer = new SimpleNdpSniffer(localNIC);
							// The handler is attached before Start so no early event is lost. The
							// sniffer joins the list only after Start succeeds, so a failed one is
							// never tracked or stopped later.
							newSniffer.SimpleNdpSnifferEvent += this.OnSimpleNdpSnifferEvent;
							newSniffer.Start();
							this._sniffers.Add(newSniffer);
						}
						catch (Exception ex)
						{
							Dbg.ReportException(ex, "NdpSniffer.Start( {0} )", localNIC);
							throw;
						}
					}
				}
			}

			public void Start(string localNIC)
			{
				if (this.IsDisposed) { throw new ObjectDisposedException("This NdpSniffer instance is already Disposed."); }

				if (string.IsNullOrEmpty(localNIC)) { throw new ArgumentNullException("localNIC"); }

				IPAddress ipLocal = null;
				if (!IPAddress.TryParse(localNIC, out ipLocal)) { throw new ArgumentException("Can't parse as an IPAddress.", "localNIC"); }

				this.Start(ipLocal);
			}

			/// <summary>
			/// Unsubscribes each sniffer before disposing it, then empties the list. The list
			/// itself is kept, so Start can be called again.
			/// </summary>
			public void Stop()
			{
				if (this.IsDisposed) { throw new ObjectDisposedException("This NdpSniffer instance is already Disposed."); }

				lock (this._sync)
				{
					if (null != this._sniffers)
					{
						for (int pos = 0; pos < this._sniffers.Count; ++pos)
						{
							this._sniffers[pos].SimpleNdpSnifferEvent -= this.OnSimpleNdpSnifferEvent;
							this._sniffers[pos].Dispose();
						}
						this._sniffers.Clear();
					}
				}
			}

			/// <summary>
			/// Stops every sniffer bound to localNIC, including duplicates from repeated Start
			/// calls.
			/// </summary>
			public void Stop(IPAddress localNIC)
			{
				if (this.IsDisposed) { throw new ObjectDisposedException("This NdpSniffer instance is already Disposed."); }

				lock (this._sync)
				{
					if (null != this._sniffers)
					{
						// Walks backwards so RemoveAt does not shift the entries still to be
						// visited.
						for (int pos = this._sniffers.Count; --pos >= 0;)
						{
							if (0 == NetUtilities.CompareIPAddress(localNIC, this._sniffers[pos].LocalAddress))
							{
								this._sniffers[pos].SimpleNdpSnifferEvent -= this.OnSimpleNdpSnifferEvent;
								this._sniffers[pos].Dispose();
								this._sniffers.RemoveAt(pos);
							}
						}
					}
				}
			}

			public void Stop(string localNIC)
			{
				if (this.IsDisposed) { throw new ObjectDisposedException("This NdpSniffer instance is already Disposed."); }

				if (string.IsNullOrEmpty(localNIC)) { throw new ArgumentNullException("localNIC"); }

				IPAddress ipLocal = null;
				if (!IPAddress.TryParse(localNIC, out ipLocal)) { throw new ArgumentException("Can't parse as an IPAddress.", "localNIC"); }

				this.Stop(ipLocal);
			}

			/// <summary>
			/// Sends one neighbor solicitation from localIP to targetIP and returns the count from
			/// Send. localIP must belong to a local NIC, whose MAC is used when localMAC is null.
			/// When the target is the local address itself, no packet is sent; a simulated reply is
			/// dispatched instead.
			/// </summary>
			public int QueryTarget(IPAddress targetIP, IPAddress localIP, PhysicalAddress localMAC)
			{
				if (this.IsDisposed) { throw new ObjectDisposedException("This NdpSniffer instance is already Disposed."); }
				if (null == targetIP) { throw new ArgumentNullException("targetIP"); }
				if (!NetUtilities.IsIPv6(targetIP)) { throw new ArgumentException("targetIP must be IPv6 address.", "targetIP"); }
				if (null == localIP) { throw new ArgumentNullException("localIP"); }
				if (!NetUtilities.IsIPv6(localIP)) { throw new ArgumentException("localIP must be IPv6 address.", "localIP"); }
				int len = 0;

				NicInfoSummary nicInfoSummary = null;

				foreach (NicInfoSummary nms in ArpUtilities.AllNicInfo)
				{
					if (0 == NetUtilities.CompareIPAddress(nms.IPAddress, localIP))
					{
						nicInfoSummary = nms;
						break;
					}
				}

				if (null == nicInfoSummary) { throw new ArgumentException("localIP isn't for a local NIC", "localIP"); }

				if (null == localMAC) { localMAC = nicInfoSummary.PhysicalAddress; }

				if (0 == NetUtilities.CompareIPAddress(targetIP, localIP))
				{
					// The target is the local NIC, so just simulate a reply packet
					NdpSnifferEventArgs sniffEventArgs = new NdpSnifferEventArgs();
					sniffEventArgs.LocalNicInterfaceIndex = nicInfoSummary.Index;
					// Fresh copies, so handlers get address objects separate from the caller's.
					sniffEventArgs.LocalNicIPAddress = new IPAddress(localIP.GetAddressBytes());
					sniffEventArgs.RemoteIPAddress = new IPAddress(targetIP.GetAddressBytes());
					sniffEventArgs.RemoteMAC = new PhysicalAddress(nicInfoSummary.PhysicalAddress.GetAddressBytes());

					// The advertisement names the local NIC as sender, so handlers see the local
					// MAC for the local address.
					byte[] packet = NdpNeighborAdvertisement.BuildPacket(targetIP, nicInfoSummary.PhysicalAddress, localIP, nicInfoSummary.PhysicalAddress);
					len = packet.Length;
					// Parsed back through the normal constructor, so the simulated reply looks
					// exactly like a received one.
					sniffEventArgs.NdpMessage = new NdpNeighborAdvertisement(packet);

					try
					{
						Dbg.DebugTrace("Fake( #[{0}], {1}, {2} )", len, localIP, targetIP);
						this.OnSimpleNdpSnifferEvent(this, sniffEventArgs);
					}
					catch (Exception ex)
					{
						Dbg.ReportException(ex, "calling OnSimpleNdpSnifferEvent");
						// Handler failures are logged and swallowed, except a thread abort.
						if (Dbg.ContainsThreadAbortException(ex)) { throw; }
					}

					// The built packet's length, 32 bytes.
					return len;
				}

				// Reached only for non-local targets, so the simulated path above works without
				// administrator rights.
				if (null == this._senders)
				{
					Dbg.WarningTrace("No NDP sender socket available for: {0}", localIP);
					throw new InvalidOperationException(string.Format("Not running as Administrator; no NDP sender sockets available for: {0}", localIP));
				}

				byte[] b = NdpNeighborSolicitation.BuildPacket(targetIP, localIP, localMAC);

				// The solicitation is addressed to the target's own address, with port 0 as raw
				// sockets don't use ports.
				return this.Send(b, localIP, new IPEndPoint(targetIP, 0));
			}

			/// <summary>
			/// Same as QueryTarget, but any failure other than disposal or a thread abort comes
			/// back through ex with a result of 0.
			/// </summary>
			public int QueryTarget(IPAddress targetIP, IPAddress localIP, PhysicalAddress localMAC, out Exception ex)
			{
				if (this.IsDisposed) { throw new ObjectDisposedException("This NdpSniffer instance is already Disposed."); }
				ex = null;
				try {
					return this.QueryTarget(targetIP, localIP, localMAC);
				}
				catch (Exception ex1)
				{
					if (Dbg.ContainsThreadAbortException(ex1)) { throw; }
					ex = ex1;
				}
				return 0;
			}

			/// <summary>
			/// Resolves targetIP to a MAC and returns true only if one was received within
			/// timeoutMS. Bad arguments give false with a log entry instead of an exception.
			/// </summary>
			public bool NeighborSolicit(IPAddress localIP, PhysicalAddress localMAC, IPAddress targetIP, out PhysicalAddress targetMAC, int timeoutMS = 1000)
			{
				targetMAC = null;

				if (null == targetIP) { Dbg.ErrorTrace("( {0}, {1}, {2}, ..., {3} ) : targetIP null", localIP, localMAC, targetIP, timeoutMS); return false; }
				if (!NetUtilities.IsIPv6(targetIP)) { Dbg.ErrorTrace("( {0}, {1}, {2}, ..., {3} ) : targetIP not IPv6", localIP, localMAC, targetIP, timeoutMS); return false; }

				// With neither local value given, each useful IPv6 NIC is tried in turn, and the
				// first success wins. Each try can wait a full timeout: three NICs at 1000 ms can
				// take about 3 seconds.
				if ((null == localIP) && (null == localMAC))
				{
					Dbg.WarningTrace("( {0}, {1}, {2}, ..., {3} ) : trying all IPv6 NIC", localIP, localMAC, targetIP, timeoutMS);

					foreach (NicInfoSummary nic in ArpUtilities.AllUsefulNicInfo)
					{
						if (nic.IsIPv6)
						{
							try
							{
								Dbg.DebugTrace("recur: NeighborSolicit( {0}, {1}, {2}, ..., {3} )", nic.IPAddress, nic.PhysicalAddress, targetIP, timeoutMS);
								if (this.NeighborSolicit(nic.IPAddress, nic.PhysicalAddress, targetIP, out targetMAC, timeoutMS)) { return true; }
							}
							catch (Exception ex)
							{
								Dbg.ReportException(ex, "( {0}, {1}, {2}, ..., {3} )", localIP, localMAC, targetIP, timeoutMS);
								if (Dbg.ContainsThreadAbortException(ex)) { throw; }
							}
						}
					}

					Dbg.WarningTrace("( {0}, {1}, {2}, ..., {3} ) : failed all IPv6 NIC", localIP, localMAC, targetIP, timeoutMS);
					return false;
				}

				// A MAC without an IP can't pick a NIC, so it ends here as false.
				if (null == localIP) { Dbg.ErrorTrace("( {0}, {1}, {2}, ..., {3} ) : localIP null", localIP, localMAC, targetIP, timeoutMS); return false; }
				if (!NetUtilities.IsIPv6(localIP)) { Dbg.ErrorTrace("( {0}, {1}, {2}, ..., {3} ) : localIP not IPv6", localIP, localMAC, targetIP, timeoutMS); return false; }

				if (null == localMAC)
				{
					Dbg.WarningTrace("( {0}, {1}, {2}, ..., {3} ) : localMAC null", localIP, localMAC, targetIP, timeoutMS);

					NicInfoSummary nis = ArpUtilities.GetNicInfo(localIP);
					if (null != nis)
					{
						localMAC = nis.PhysicalAddress;
					}
				}

				// Still null means localIP matched no NIC.
				if (null == localMAC) { Dbg.ErrorTrace("( {0}, {1}, {2}, ..., {3} ) : localIP not NIC", localIP, localMAC, targetIP, timeoutMS); return false; }

				// Zero or negative timeouts fall back to 1000 ms.
				if (0 >= timeoutMS) { timeoutMS = 1000; }

				PhysicalAddress theMAC = null;
				ManualResetEventSlim caught = new ManualResetEventSlim(false);

				NdpSnifferEventHandler handler = null;
				handler = new NdpSnifferEventHandler((s, e) => {
														// The handler ignores events from other remotes and
														// removes itself on the first event from targetIP, so
														// only that one event decides the result.
														if ((null == e) || (null == e.RemoteIPAddress) || (0 != NetUtilities.CompareIPAddress(e.RemoteIPAddress, targetIP))) { return; }
														this.NdpSnifferEvent -= handler;
														if ((null != e) && (null != e.RemoteMAC)) {
															theMAC = NetUtilities.PhysicalAddressFromMACAddress(e.RemoteMAC.GetAddressBytes());
														}
														caught.Set();
													 });

				// Attached before QueryTarget so that any event raised while QueryTarget runs,
				// including the one simulated for a local target, can reach the handler.
				this.NdpSnifferEvent += handler;

				this.QueryTarget(targetIP, localIP, localMAC);

				// theMAC is read only after Wait sees the handler's Set.
				if (caught.Wait(timeoutMS))
				{
					targetMAC = theMAC;
					// A reply from the target that carried no MAC ends in false.
					return null != targetMAC;
				}

				return false;
			}	// end method: NeighborSolicit

			/// <summary>
			/// Static form that builds a temporary NdpSniffer, starts it on all link-local
			/// addresses and disposes it, with all its sockets, before returning.
			/// </summary>
			public static bool TryNeighborSolicit(IPAddress localIP, PhysicalAddress localMAC, IPAddress targetIP, out PhysicalAddress targetMAC, int timeoutMS = 1000)
			{
				targetMAC = null;

				if (null == targetIP) { Dbg.ErrorTrace("( {0}, {1}, {2}, ..., {3} ) : targetIP null", localIP, localMAC, targetIP, timeoutMS); return false; }
				if (!NetUtilities.IsIPv6(targetIP)) { Dbg.ErrorTrace("( {0}, {1}, {2}, ..., {3} ) : targetIP not IPv6", localIP, localMAC, targetIP, timeoutMS); return false; }

				if ((null == localIP) && (null == localMAC))
				{
					Dbg.WarningTrace("( {0}, {1}, {2}, ..., {3} ) : trying all IPv6 NIC", localIP, localMAC, targetIP, timeoutMS);

					using (NdpSniffer sniffer = new NdpSniffer())
					{
						try
						{
							// Here a Start failure is logged and the NIC loop still runs, since
							// the AggregateException can come after some sniffers did start.
							sniffer.Start();
						}
						catch (Exception ex)
						{
							Dbg.ReportException(ex, "( {0}, {1}, {2}, ..., {3} )", localIP, localMAC, targetIP, timeoutMS);
							if (Dbg.ContainsThreadAbortException(ex)) { throw; }
						}

						foreach (NicInfoSummary nic in ArpUtilities.AllUsefulNicInfo)
						{
							if (nic.IsIPv6)
							{
								try
								{
									Dbg.DebugTrace("recur: NeighborSolicit( {0}, {1}, {2}, ..., {3} )", nic.IPAddress, nic.PhysicalAddress, targetIP, timeoutMS);
									if (sniffer.NeighborSolicit(nic.IPAddress, nic.PhysicalAddress, targetIP, out targetMAC, timeoutMS)) { return true; }
								}
								catch (Exception ex)
								{
									Dbg.ReportException(ex, "( {0}, {1}, {2}, ..., {3} )", localIP, localMAC, targetIP, timeoutMS);
									if (Dbg.ContainsThreadAbortException(ex)) { throw; }
								}
							}
						}
					}

					Dbg.WarningTrace("( {0}, {1}, {2}, ..., {3} ) : failed all IPv6 NIC", localIP, localMAC, targetIP, timeoutMS);
					return false;
				}

				if (null == localIP) { Dbg.ErrorTrace("( {0}, {1}, {2}, ..., {3} ) : localIP null", localIP, localMAC, targetIP, timeoutMS); return false; }
				if (!NetUtilities.IsIPv6(localIP)) { Dbg.ErrorTrace("( {0}, {1}, {2}, ..., {3} ) : localIP not IPv6", localIP, localMAC, targetIP, timeoutMS); return false; }

				if (null == localMAC)
				{
					Dbg.WarningTrace("( {0}, {1}, {2}, ..., {3} ) : localMAC null", localIP, localMAC, targetIP, timeoutMS);

					NicInfoSummary nis = ArpUtilities.GetNicInfo(localIP);
					if (null != nis)
					{
						localMAC = nis.PhysicalAddress;
					}
				}

				if (null == localMAC) { Dbg.ErrorTrace("( {0}, {1}, {2}, ..., {3} ) : localIP not NIC", localIP, localMAC, targetIP, timeoutMS); return false; }

				if (0 >= timeoutMS) { timeoutMS = 1000; }

				try
				{
					// Here any Start failure, even on a single link-local address, goes to the
					// catch below and yields false.
					using (NdpSniffer sniffer = new NdpSniffer())
					{
						sniffer.Start();
						return sniffer.NeighborSolicit(localIP, localMAC, targetIP, out targetMAC, timeoutMS);
					}
				}
				catch (Exception ex)
				{
					Dbg.ReportException(ex, "( {0}, {1}, {2}, ..., {3} )", localIP, localMAC, targetIP, timeoutMS);
					if (Dbg.ContainsThreadAbortException(ex)) { throw; }
				}

				return false;
			}	// end method: TryNeighborSolicit
		}	// end class: NdpSniffer

		#endregion
	}	// end class: Discovery
}	// end namespace: TORLEVO.Enterprise.OnvifClient
