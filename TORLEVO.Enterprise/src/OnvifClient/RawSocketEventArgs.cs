/*
 * Carries one received raw packet together with its local and remote endpoints and the receiving
 * interface index. The copy constructor and the two argument-taking constructors rebuild each
 * endpoint from its address bytes and port, so the args share no IPEndPoint or IPAddress instances
 * with the caller. The argument-taking constructors set TargetIPEndPoint to a copy of the local
 * endpoint. dump writes the fields and then the packet layout.
 */
namespace TORLEVO.Enterprise.OnvifClient;

using System;

public partial class Discovery
{
	public class RawSocketEventArgs : EventArgs
	{
		/// <summary>
		/// Leaves the endpoints and packet null and the interface index 0.
		/// </summary>
		public RawSocketEventArgs() { }
		/// <summary>
		/// Deep copy. The packet is rebuilt from that.RawSocketPacket.Data, which is already the
		/// trimmed slice, so the copy starts at offset 0. For example, a source with offset 14 and
		/// length 60 gives a copy with offset 0 and length 60, keeping the same header sizes.
		/// </summary>
		public RawSocketEventArgs(RawSocketEventArgs that)
		{
			LocalIPEndPoint	= new System.Net.IPEndPoint(new System.Net.IPAddress(that.LocalIPEndPoint.Address.GetAddressBytes()), that.LocalIPEndPoint.Port);
			LocalNicInterface	= that.LocalNicInterface;
			RemoteIPEndPoint	= new System.Net.IPEndPoint(new System.Net.IPAddress(that.RemoteIPEndPoint.Address.GetAddressBytes()), that.RemoteIPEndPoint.Port);
			TargetIPEndPoint	= new System.Net.IPEndPoint(new System.Net.IPAddress(that.TargetIPEndPoint.Address.GetAddressBytes()), that.TargetIPEndPoint.Port);
			RawSocketPacket		= new RawSocketPacket(that.RawSocketPacket.Data, 0, that.RawSocketPacket.RawDataLength, that.RawSocketPacket.EthernetHeaderLength, that.RawSocketPacket.IPHeaderLength, that.RawSocketPacket.UDPHeaderLength);
		}
		/// <summary>
		/// Keeps the caller's packet object itself while copying the endpoints.
		/// </summary>
		public RawSocketEventArgs(int localIndex, System.Net.IPEndPoint local, System.Net.IPEndPoint remote, RawSocketPacket packet)
		{
			if (null == local)  { throw new ArgumentNullException("local"); }
			if (null == remote) { throw new ArgumentNullException("remote"); }
			if (null == packet) { throw new ArgumentNullException("packet"); }
			LocalNicInterface	= localIndex;
			LocalIPEndPoint		= new System.Net.IPEndPoint(new System.Net.IPAddress(local.Address.GetAddressBytes()),  local.Port);
			RemoteIPEndPoint	= new System.Net.IPEndPoint(new System.Net.IPAddress(remote.Address.GetAddressBytes()), remote.Port);
			TargetIPEndPoint	= new System.Net.IPEndPoint(new System.Net.IPAddress(local.Address.GetAddressBytes()),  local.Port);
			RawSocketPacket		= packet;
		}
		/// <summary>
		/// Checks that the headers fit inside the slice before wrapping it. For example, length 60
		/// with lenETH 14 and lenIPH 40 leaves at most 6 bytes, so lenUDP 8 throws.
		/// </summary>
		public RawSocketEventArgs(int localIndex, System.Net.IPEndPoint local, System.Net.IPEndPoint remote, byte[] data, int offset, int length, int lenETH, int lenIPH, int lenUDP)
		{
			if (null == local)									{ throw new ArgumentNullException("local"); }
			if (null == remote)									{ throw new ArgumentNullException("remote"); }
			if (null == data)									{ throw new ArgumentNullException("data"); }
			if (offset < 0)										{ throw new ArgumentOutOfRangeException("offset",  offset,	"May not be negative."); }
			if (length <= 0)									{ throw new ArgumentOutOfRangeException("length",  length,	"May not be negative or zero."); }
			// offset+length equal to data.Length is accepted; only running past the end throws.
			if (offset+length > data.Length)					{ throw new ArgumentOutOfRangeException("length",  length,	"Offset (" + offset.ToString() + ") + length pasdt end of data."); }
			if (lenETH < 0 || lenETH > length)					{ throw new ArgumentOutOfRangeException("lenETH",  lenETH,	"Ethernet Header length must be zero or fit within entire packet."); }
			if (lenIPH < 0 || lenETH+lenIPH > length)			{ throw new ArgumentOutOfRangeException("lenIPH",  lenIPH,	"IP Header length must be zero or fit within entire packet."); }
			if (lenUDP < 0 || lenETH+lenIPH+lenUDP > length)	{ throw new ArgumentOutOfRangeException("lenUDP",  lenUDP,	"UDP Header length must be zero or fit within entire packet."); }

			LocalNicInterface	= localIndex;	
			LocalIPEndPoint		= new System.Net.IPEndPoint(new System.Net.IPAddress(local.Address.GetAddressBytes()),  local.Port);
			RemoteIPEndPoint	= new System.Net.IPEndPoint(new System.Net.IPAddress(remote.Address.GetAddressBytes()), remote.Port);
			TargetIPEndPoint	= new System.Net.IPEndPoint(new System.Net.IPAddress(local.Address.GetAddressBytes()),  local.Port);
			// The data array is passed on together with offset and length, so the packet wraps
			// that slice of the caller's array.
			RawSocketPacket		= new RawSocketPacket(data, offset, length, lenETH, lenIPH, lenUDP);
		}
		public System.Net.IPEndPoint  LocalIPEndPoint  { get; private set; }
		public int                    LocalNicInterface{ get; private set; }
		public System.Net.IPEndPoint  RemoteIPEndPoint { get; private set; }
		public System.Net.IPEndPoint  TargetIPEndPoint { get; private set; }
		public RawSocketPacket    RawSocketPacket  { get; private set; }

		/// <summary>
		/// The header line goes through AlwaysWriteLine, the field lines through DebugTrace, and
		/// the packet then dumps itself under the tag plus a suffix.
		/// </summary>
		public void dump(string tag)
		{
			Dbg.AlwaysWriteLine("{0}: debug: [{1}] dump: RawSocketEventArgs.dump( \"{2}\" )", Dbg.CallersLocation, System.Threading.Thread.CurrentThread.ManagedThreadId, tag);
			Dbg.DebugTrace("{0}.LocalIPEndPoint   = {1}", tag, LocalIPEndPoint);
			Dbg.DebugTrace("{0}.LocalNicInterface = {1}", tag, LocalNicInterface);
			Dbg.DebugTrace("{0}.RemoteIPEndPoint  = {1}", tag, RemoteIPEndPoint);
			Dbg.DebugTrace("{0}.TargetIPEndPoint  = {1}", tag, TargetIPEndPoint);
			RawSocketPacket.dump(tag + ".RawSocketPacket     ");
		}
	}
}
