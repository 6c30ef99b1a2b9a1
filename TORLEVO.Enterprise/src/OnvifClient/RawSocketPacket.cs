/*
 * Wraps a slice of a byte array holding one captured packet and exposes its regions: Ethernet
 * header, IP header, UDP header and payload, laid out back to back from the slice start. The
 * constructor keeps a reference to the array and records the three header lengths. Every offset is
 * derived from those lengths, and every byte-array property returns a new array cut from the
 * stored one. CompareTo orders packets by stored array length, then byte by byte.
 */
namespace TORLEVO.Enterprise.OnvifClient;
using System;
using System.Linq;

public partial class Discovery
{
	public class RawSocketPacket : System.IComparable
	{
		/// <summary>
		/// Each check logs all arguments before throwing. The headers together must fit within
		/// length; for example, length 42 with lenETH 14, lenIPH 20 and lenUDP 8 is exactly full
		/// and leaves a 0-byte payload.
		/// </summary>
		public RawSocketPacket(byte[] packet, int offset, int length, int lenETH, int lenIPH, int lenUDP)
		{
			if (null == packet)										{ Dbg.ErrorTrace("packet=null, offset={1}, length={2}, lenETH={3}, lenIP={4}, lenUDP={5}, lenPayload={6}", null, offset, length, lenETH, lenIPH, lenUDP, length-(lenETH+lenIPH+lenUDP)); throw new ArgumentNullException("data");  }
			// offset equal to packet.Length passes the check; the next check then allows only
			// length 0.
			if (offset < 0 || packet.Length < offset)				{ Dbg.ErrorTrace("packet.Length={0}, offset={1}, length={2}, lenETH={3}, lenIP={4}, lenUDP={5}, lenPayload={6}", packet.Length, offset, length, lenETH, lenIPH, lenUDP, length-(lenETH+lenIPH+lenUDP)); throw new ArgumentOutOfRangeException("offset", "offset is outside the packet array"); }
			if (length < 0 || packet.Length < offset+length)		{ Dbg.ErrorTrace("packet.Length={0}, offset={1}, length={2}, lenETH={3}, lenIP={4}, lenUDP={5}, lenPayload={6}", packet.Length, offset, length, lenETH, lenIPH, lenUDP, length-(lenETH+lenIPH+lenUDP)); throw new ArgumentOutOfRangeException("length", "offset+length is outside the packet array"); }
			if (lenETH < 0)											{ Dbg.ErrorTrace("packet.Length={0}, offset={1}, length={2}, lenETH={3}, lenIP={4}, lenUDP={5}, lenPayload={6}", packet.Length, offset, length, lenETH, lenIPH, lenUDP, length-(lenETH+lenIPH+lenUDP)); throw new ArgumentOutOfRangeException("lenETH", "may not be negative") ; }
			if (lenIPH < 0)											{ Dbg.ErrorTrace("packet.Length={0}, offset={1}, length={2}, lenETH={3}, lenIP={4}, lenUDP={5}, lenPayload={6}", packet.Length, offset, length, lenETH, lenIPH, lenUDP, length-(lenETH+lenIPH+lenUDP)); throw new ArgumentOutOfRangeException("lenETH", "may not be negative") ; }
			if (lenUDP < 0)											{ Dbg.ErrorTrace("packet.Length={0}, offset={1}, length={2}, lenETH={3}, lenIP={4}, lenUDP={5}, lenPayload={6}", packet.Length, offset, length, lenETH, lenIPH, lenUDP, length-(lenETH+lenIPH+lenUDP)); throw new ArgumentOutOfRangeException("lenETH", "may not be negative") ; }
			if (length < lenETH+lenIPH+lenUDP)						{ Dbg.ErrorTrace("packet.Length={0}, offset={1}, length={2}, lenETH={3}, lenIP={4}, lenUDP={5}, lenPayload={6}", packet.Length, offset, length, lenETH, lenIPH, lenUDP, length-(lenETH+lenIPH+lenUDP)); throw new ArgumentOutOfRangeException("length", "lenETH+lenIP+lenUDP is greater than length.") ; }

			_data = packet;
			_offset = offset;
			_length = length;

			EthernetHeaderLength	= lenETH;
			IPHeaderLength			= lenIPH;
			UDPHeaderLength			= lenUDP;
		}

		/// <summary>
		/// Compares the whole stored array, not only the [offset, offset+length) slice. A shorter
		/// array sorts first; otherwise the first differing byte decides. For example, 0x10 against
		/// 0x0A gives 6.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (null == this && null == obj) { return 0; }
			if (null == this) { return -1; }
			if (null == obj) { return 1; }
			if (!(obj is RawSocketPacket)) { throw new ArgumentException("obj is not a RawSocketPacket.", "obj"); }
			RawSocketPacket that = obj as RawSocketPacket;
			// The same instance returns 0 before the byte loop runs.
			if (this == that) { return 0; }

			if ((_data.Length != that._data.Length))
			{
				return _data.Length - that._data.Length;
			}
			else
			{
				for (int i=0; i<_data.Length; i++)
				{
					if (_data[i] != that._data[i])
					{
						return _data[i] - that._data[i];
					}
				}
			}
			return 0; // all bytes are the same!
		}

		public int RawDataOffset          { get { return _offset; } }
		public int RawDataLength          { get { return _length; } }
		public byte[] RawData             { get { return _data; } }


		/// <summary>
		/// Allocates a new array of exactly _length bytes on every access.
		/// </summary>
		public byte[] Data                { get { return _data.Skip(_offset).Take(_length).ToArray(); } }

		/// <summary>
		/// Offsets from here on are relative to the slice start, so each byte getter adds _offset
		/// to them.
		/// </summary>
		public int EthernetHeaderOffset   { get { return 0; } }
		public int EthernetHeaderLength   { get; private set; }
		public byte[] EthernetHeader      { get { return _data.Skip(_offset + EthernetHeaderOffset).Take(EthernetHeaderLength).ToArray(); } }

		public int IPHeaderOffset         { get { return EthernetHeaderLength; } }
		public int IPHeaderLength         { get; private set; }
		public byte[] IPHeader            { get { return _data.Skip(_offset + IPHeaderOffset).Take(IPHeaderLength).ToArray(); } }
		
		public int IPPacketOffset         { get { return IPHeaderOffset; } }
		/// <summary>
		/// Spans from the IP header to the end of the slice, which equals length minus lenETH; for
		/// example, 60 − 14 = 46.
		/// </summary>
		public int IPPacketLength         { get { return IPHeaderLength + UDPHeaderLength + PayloadLength; } }
		public byte[] IPPacket            { get { return _data.Skip(_offset + IPPacketOffset).Take(IPPacketLength).ToArray(); } }

		public int UDPHeaderOffset        { get { return EthernetHeaderLength + IPHeaderLength; } }
		/// <summary>
		/// The setter is public. PayloadOffset and PayloadLength are computed from this value, so
		/// they move with it.
		/// </summary>
		public int UDPHeaderLength        { get; set; }
		public byte[] UDPHeader           { get { return _data.Skip(_offset + UDPHeaderOffset).Take(UDPHeaderLength).ToArray(); } }
	
		public int PayloadOffset          { get { return EthernetHeaderLength + IPHeaderLength + UDPHeaderLength; } }
		/// <summary>
		/// Reads Data and so copies the slice on every call. For example, length 60 with headers 14
		/// + 20 + 8 gives 18.
		/// </summary>
		public int PayloadLength          { get { return Data.Length-PayloadOffset; } }
		public byte[] Payload             { get { return _data.Skip(_offset + PayloadOffset).Take(PayloadLength).ToArray(); } }

		public void dump(string tag)
		{
			// The region offsets are relative to the slice, which is why the dumps index into Data
			// rather than _data.
			byte[] packet = Data;

			string outstr  = string.Format("{0}: debug: [{1}] dump: {2}", Dbg.CallersLocation, System.Threading.Thread.CurrentThread.ManagedThreadId, tag);
			       outstr += string.Format(".R=[{0}..{1}) ", RawDataOffset                             , RawDataOffset+RawDataLength);
			       outstr += string.Format(".E=[{0}..{1}) ", EthernetHeaderOffset                      , EthernetHeaderOffset+EthernetHeaderLength);
			       outstr += string.Format(".I=[{0}..{1}) ", IPHeaderOffset                            , IPHeaderOffset+IPHeaderLength);
			       outstr += string.Format(".U=[{0}..{1}) ", UDPHeaderOffset                           , UDPHeaderOffset+UDPHeaderLength);
			       outstr += string.Format(".P=[{0}..{1}) ", PayloadOffset                             , PayloadOffset+PayloadLength);
			       outstr += Environment.NewLine;

			string e       = Dbg.DumpBytesBlock(tag + ".e", packet, EthernetHeaderOffset, EthernetHeaderLength); if (!string.IsNullOrEmpty(e)) { e += Environment.NewLine; }
			string i       = Dbg.DumpBytesBlock(tag + ".i", packet, IPHeaderOffset    , IPHeaderLength);         if (!string.IsNullOrEmpty(i)) { i += Environment.NewLine; }
			string u       = Dbg.DumpBytesBlock(tag + ".u", packet, UDPHeaderOffset   , UDPHeaderLength);        if (!string.IsNullOrEmpty(u)) { u += Environment.NewLine; }
			string p       = Dbg.DumpBytesBlock(tag + ".p", packet, PayloadOffset     , PayloadLength);          if (!string.IsNullOrEmpty(p)) { p += Environment.NewLine; }
			
			outstr += e + i + u + p;
		}

		private byte[] _data;
		private int _offset;
		private int _length;
	}
}
