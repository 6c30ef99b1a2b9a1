/*
 * Reads and builds IPv4 and IPv6 packets held as plain byte arrays. IpPacket owns the buffer and
 * an IpHeader. The nested ipv4 and ipv6 classes are views that pass the parent's Bytes to static
 * accessors, so every getter reads the array again and every setter writes straight into it.
 * Dispatching members switch on the version nibble; any value other than 4 or 6 is logged, dumped
 * and raised as InvalidOperationException. IPv4Option and IPv6Option wrap single option or
 * extension-header blocks, IpPacket splits a buffer into fixed header, options and payload, and
 * CalculateChecksum computes a ones' complement sum.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace TORLEVO.Enterprise.OnvifClient
{
 public partial class Discovery
 {
  public partial class IpHeader
  {
   /// <summary>
   /// Picks the view that matches the version nibble: bytes 12 to 15 for IPv4 and bytes 8 to 23 for
   /// IPv6.
   /// </summary>
   public IPAddress SourceAddress
   {
    get
    {
     switch (Version)
     {
      case 4: return v4.SourceAddress;
      case 6: return v6.SourceAddress;
      // Any other version is logged and the packet is dumped before the exception, so the trace
      // shows the bad bytes that led to the throw.
      default:
       Dbg.ErrorTrace("Bytes does not start with an IPv4 or IPv6 header, but: {0}", Version.ToString());
       dump("packet");
       throw (new System.InvalidOperationException("Bytes does not start with an IPv4 or IPv6 header, but: " + Version.ToString()));
     }
    }
   }
   public IPAddress DestinationAddress
   {
    get
    {
     switch (Version)
     {
      case 4: return v4.DestinationAddress;
      case 6: return v6.DestinationAddress;
      default:
       Dbg.ErrorTrace("Bytes does not start with an IPv4 or IPv6 header, but: {0}", Version.ToString());
       dump("packet");
       throw (new System.InvalidOperationException("Bytes does not start with an IPv4 or IPv6 header, but: " + Version.ToString()));
     }
    }
   }

   /// <summary>
   /// Both views work on the same Bytes array of this header. Reading through the view that does
   /// not match Version returns misread fields rather than raising an error.
   /// </summary>
   public ipv4 v4 { get; private set; }
   public ipv6 v6 { get; private set; }

   #region Utilities

   /// <summary>
   /// The unsigned value is cast through the signed overload of IPAddress.NetworkToHostOrder and
   /// then back, which keeps every bit. On a little-endian host, 0x1234 comes back as 0x3412.
   /// </summary>
   public static ushort ntoh(ushort v)
   {
    return (ushort)System.Net.IPAddress.NetworkToHostOrder((short)v);
   }
   public static uint ntoh(uint v)
   {
    return (uint)System.Net.IPAddress.NetworkToHostOrder((int)v);
   }

   /// <summary>
   /// This is the reverse of ntoh and uses the same signed casts. On a big-endian host both calls
   /// return the value unchanged.
   /// </summary>
   public static ushort hton(ushort v)
   {
    return (ushort)System.Net.IPAddress.HostToNetworkOrder((short)v);
   }
   public static uint hton(uint v)
   {
    return (uint)System.Net.IPAddress.HostToNetworkOrder((int)v);
   }
   #endregion

   /// <summary>
   /// Logs every decoded field of whichever view matches Version. For any other version only the
   /// length and version lines are written, so it never touches a view that cannot apply.
   /// </summary>
   public void dump(string tag)
   {
    Dbg.DebugTrace("{0}: {1} byte{2}\n  {3}", tag, Bytes.Length, ((1 == Bytes.Length) ? "" : "s"), Dbg.CallersLocation);

    Dbg.DebugTrace("{0}.Version                 = {1}", tag, Version);
    switch (Version)
    {
     case 4:
      Dbg.DebugTrace("{0}.v4.HeaderLength       = {1}", tag, v4.HeaderLength);
      Dbg.DebugTrace("{0}.v4.DSCP               = {1}", tag, v4.DSCP);
      Dbg.DebugTrace("{0}.v4.ECN                = {1}", tag, v4.ECN);
      Dbg.DebugTrace("{0}.v4.TotalLength        = {1}", tag, v4.TotalLength);
      Dbg.DebugTrace("{0}.v4.Identification     = 0x{1}", tag, v4.Identification.ToString("X4"));
      Dbg.DebugTrace("{0}.v4.Flags              = 0x{1}", tag, v4.Flags.ToString("X2"));
      Dbg.DebugTrace("{0}.v4.FragmentOffset     = {1}", tag, v4.FragmentOffset);
      Dbg.DebugTrace("{0}.v4.TimeToLive         = {1}", tag, v4.TimeToLive);
      Dbg.DebugTrace("{0}.v4.Protocol           = {1} == {2}", tag, v4.Protocol, (ProtocolType)v4.Protocol);
      Dbg.DebugTrace("{0}.v4.HeaderChecksum     = 0x{1}", tag, v4.HeaderChecksum.ToString("X4"));
      Dbg.DebugTrace("{0}.v4.SourceAddress      = {1}", tag, v4.SourceAddress);
      Dbg.DebugTrace("{0}.v4.DestinationAddress = {1}", tag, v4.DestinationAddress);
      Dbg.DebugTrace("{0}.v4.OptionsLength      = {1}", tag, v4.OptionsLength);
      break;
     case 6:
      Dbg.DebugTrace("{0}.v6.HeaderLength       = {1}", tag, v6.HeaderLength);
      Dbg.DebugTrace("{0}.v6.TrafficClass       = {1}", tag, v6.TrafficClass);
      Dbg.DebugTrace("{0}.v6.FlowLabel          = {1}", tag, v6.FlowLabel);
      Dbg.DebugTrace("{0}.v6.PayloadLength      = {1}", tag, v6.PayloadLength);
      Dbg.DebugTrace("{0}.v6.NextHeader         = {1} == {2}", tag, v6.NextHeader, (ProtocolType)v6.NextHeader);
      Dbg.DebugTrace("{0}.v6.HopLimit           = {1}", tag, v6.HopLimit);
      Dbg.DebugTrace("{0}.v6.SourceAddress      = {1}", tag, v6.SourceAddress);
      Dbg.DebugTrace("{0}.v6.DestinationAddress = {1}", tag, v6.DestinationAddress);
      Dbg.DebugTrace("{0}.v6.LastNextHeader     = {1} == {2}", tag, v6.LastNextHeader, (ProtocolType)v6.LastNextHeader);
      Dbg.DebugTrace("{0}.v6.OptionsLength      = {1}", tag, v6.OptionsLength);
      break;
    }
   }

   #region IPv4 header

   /// <summary>
   /// A live view over the parent's Bytes: each property calls a static accessor on that array, so
   /// changes made elsewhere are seen at once. The static accessors can also be used on any buffer
   /// that starts with an IPv4 header.
   /// </summary>
   public class ipv4
   {
    public byte Version
    {
     get { return GetVersion(_parent.Bytes); }
     set { SetVersion(_parent.Bytes, value); }
    }
    public bool IsIPv4
    {
     get { return (4 == Version); }
    }
    public bool IsIPv6
    {
     get { return (6 == Version); }
    }
    public byte HeaderLength
    {
     get { return GetHeaderLength(_parent.Bytes); }
     set { SetHeaderLength(_parent.Bytes, value); }
    }
    public byte DSCP
    {
     get { return GetDSCP(_parent.Bytes); }
     set { SetDSCP(_parent.Bytes, value); }
    }
    public byte ECN
    {
     get { return GetECN(_parent.Bytes); }
     set { SetECN(_parent.Bytes, value); }
    }
    public ushort TotalLength
    {
     get { return GetTotalLength(_parent.Bytes); }
     set { SetTotalLength(_parent.Bytes, value); }
    }
    public ushort Identification
    {
     get { return GetIdentification(_parent.Bytes); }
     set { SetIdentification(_parent.Bytes, value); }
    }
    public byte Flags
    {
     get { return GetFlags(_parent.Bytes); }
     set { SetFlags(_parent.Bytes, value); }
    }
    public ushort FragmentOffset
    {
     get { return GetFragmentOffset(_parent.Bytes); }
     set { SetFragmentOffset(_parent.Bytes, value); }
    }
    public byte TimeToLive
    {
     get { return GetTimeToLive(_parent.Bytes); }
     set { SetTimeToLive(_parent.Bytes, value); }
    }
    public byte Protocol
    {
     get { return GetProtocol(_parent.Bytes); }
     set { SetProtocol(_parent.Bytes, value); }
    }
    public ushort HeaderChecksum
    {
     get { return GetHeaderChecksum(_parent.Bytes); }
     set { SetHeaderChecksum(_parent.Bytes, value); }
    }
    public IPAddress SourceAddress
    {
     get { return GetSourceAddress(_parent.Bytes); }
     set { SetSourceAddress(_parent.Bytes, value); }
    }
    public IPAddress DestinationAddress
    {
     get { return GetDestinationAddress(_parent.Bytes); }
     set { SetDestinationAddress(_parent.Bytes, value); }
    }
    public byte OptionsLength
    {
     get { return GetOptionsLength(_parent.Bytes); }
     set { SetOptionsLength(_parent.Bytes, value); }
    }
    public byte[] Options
    {
     get { return GetOptions(_parent.Bytes); }
     set { SetOptions(_parent.Bytes, value); }
    }

    #region Accessors

    /// <summary>
    /// The version is the high nibble of byte 0, so 0x45 gives 4.
    /// </summary>
    public static byte GetVersion(byte[] buffer)
    {
     return (byte)(buffer[0] >> 4);
    }
    /// <summary>
    /// IHL is the low nibble of byte 0 and counts 32-bit words. For 0x45, 5 * 4 = 20 bytes, and for
    /// 0x46 it is 24 bytes.
    /// </summary>
    public static byte GetHeaderLength(byte[] buffer)
    {
     return (byte)((buffer[0] & 0x0F) * 4);
    }
    /// <summary>
    /// DSCP is the top six bits of byte 1 and ECN is the bottom two. For 0xB8, DSCP is 46 and ECN
    /// is 0.
    /// </summary>
    public static byte GetDSCP(byte[] buffer)
    {
     return (byte)(buffer[1] >> 2);
    }
    public static byte GetECN(byte[] buffer)
    {
     return (byte)(buffer[1] & 0x03);
    }
    public static ushort GetTotalLength(byte[] buffer)
    {
     return (ushort)((buffer[2] << 8) + buffer[3]);
    }
    public static ushort GetIdentification(byte[] buffer)
    {
     return (ushort)((buffer[4] << 8) + buffer[5]);
    }
    /// <summary>
    /// Flags is the top three bits of byte 6. Bytes 0x40 0x00 give Flags 2 and FragmentOffset 0.
    /// </summary>
    public static byte GetFlags(byte[] buffer)
    {
     return (byte)(buffer[6] >> 5);
    }
    /// <summary>
    /// The offset is the low 13 bits of the big-endian word in bytes 6 and 7; the mask drops the
    /// flag bits that share byte 6.
    /// </summary>
    public static ushort GetFragmentOffset(byte[] buffer)
    {
     return (ushort)(((buffer[6] << 8) + buffer[7]) & 0x1FFF);
    }
    public static byte GetTimeToLive(byte[] buffer)
    {
     return (byte)buffer[8];
    }
    public static byte GetProtocol(byte[] buffer)
    {
     return (byte)buffer[9];
    }
    public static ushort GetHeaderChecksum(byte[] buffer)
    {
     return (ushort)((buffer[10] << 8) + buffer[11]);
    }

    /// <summary>
    /// The address is built from the four bytes at offset 12, as returned by Utilities.Slice. The
    /// destination address is read the same way at offset 16.
    /// </summary>
    public static IPAddress GetSourceAddress(byte[] buffer)
    {
     return new IPAddress(Utilities.Slice(buffer, 12, 4));
    }
    public static IPAddress GetDestinationAddress(byte[] buffer)
    {
     return new IPAddress(Utilities.Slice(buffer, 16, 4));
    }

    /// <summary>
    /// The options length is whatever the IHL adds beyond the fixed 20 bytes. IHL 6 gives 24 - 20 =
    /// 4 option bytes, and IHL 5 gives 0.
    /// </summary>
    public static byte GetOptionsLength(byte[] buffer)
    {
     return (byte)(GetHeaderLength(buffer) - 20);
    }
    /// <summary>
    /// The options start right after the fixed 20-byte header, and their length comes from the IHL
    /// rather than from the array length.
    /// </summary>
    public static byte[] GetOptions(byte[] buffer)
    {
     return Utilities.Slice(buffer, 20, GetOptionsLength(buffer));
    }

    /// <summary>
    /// The low nibble is masked off first so that the IHL already in byte 0 survives. Only four
    /// bits of the value are stored.
    /// </summary>
    public static void SetVersion(byte[] buffer, byte value)
    {
     buffer[0] &= 0x0F;
     buffer[0] |= (byte)((value & 0x0F) << 4);
    }
    /// <summary>
    /// The byte count is rounded up to whole 32-bit words: 22 becomes (22 + 3) / 4 = 6 words, which
    /// is 24 bytes. Only four bits are kept, so the range that can be held is 0 to 60 bytes.
    /// </summary>
    public static void SetHeaderLength(byte[] buffer, byte value)
    {
     buffer[0] &= 0xF0;
     buffer[0] |= (byte)(((value + 3) / 4) & 0x0F);
    }
    /// <summary>
    /// Bits 0 and 1 (ECN) are kept, and the six DSCP bits go above them. SetECN does the reverse
    /// and keeps the DSCP bits.
    /// </summary>
    public static void SetDSCP(byte[] buffer, byte value)
    {
     buffer[1] &= 0x03;
     buffer[1] |= (byte)((value & 0x3F) << 2);
    }
    public static void SetECN(byte[] buffer, byte value)
    {
     buffer[1] &= 0xFC;
     buffer[1] |= (byte)(value & 0x03);
    }
    public static void SetTotalLength(byte[] buffer, ushort value)
    {
     buffer[2] = (byte)(value >> 8);
     buffer[3] = (byte)(value & 0xFF);
    }
    public static void SetIdentification(byte[] buffer, ushort value)
    {
     buffer[4] = (byte)(value >> 8);
     buffer[5] = (byte)(value & 0xFF);
    }
    /// <summary>
    /// Only the top three bits of byte 6 change, so the high five bits of the fragment offset that
    /// live in the same byte are kept.
    /// </summary>
    public static void SetFlags(byte[] buffer, byte value)
    {
     buffer[6] &= 0x1F;
     buffer[6] |= (byte)((value & 0x07) << 5);
    }
    /// <summary>
    /// The three flag bits in byte 6 are kept while the high five bits of the offset are written
    /// below them. The low eight bits of the offset fill byte 7.
    /// </summary>
    public static void SetFragmentOffset(byte[] buffer, ushort value)
    {
     buffer[6] &= 0xE0;
     buffer[6] |= (byte)((value >> 8) & 0x1F);
     buffer[7] = (byte)(value & 0xFF);
    }
    public static void SetTimeToLive(byte[] buffer, byte value)
    {
     buffer[8] = value;
    }
    public static void SetProtocol(byte[] buffer, byte value)
    {
     buffer[9] = value;
    }
    public static void SetHeaderChecksum(byte[] buffer, ushort value)
    {
     buffer[10] = (byte)(value >> 8);
     buffer[11] = (byte)(value & 0xFF);
    }

    /// <summary>
    /// The first four bytes of the address's GetAddressBytes result are copied to offset 12.
    /// SetDestinationAddress does the same at offset 16.
    /// </summary>
    public static void SetSourceAddress(byte[] buffer, IPAddress value)
    {
     Array.Copy(value.GetAddressBytes(), 0, buffer, 12, 4);
    }
    public static void SetDestinationAddress(byte[] buffer, IPAddress value)
    {
     Array.Copy(value.GetAddressBytes(), 0, buffer, 16, 4);
    }

    /// <summary>
    /// The options length is stored by setting the IHL to 20 plus the value, so the rounding up to
    /// 4-byte words in SetHeaderLength applies. A value of 2 is stored as 24 bytes.
    /// </summary>
    public static void SetOptionsLength(byte[] buffer, byte value)
    {
     SetHeaderLength(buffer, (byte)(20 + value));
    }
    /// <summary>
    /// The options are copied to offset 20 and the IHL is left alone, so callers set OptionsLength
    /// as a separate step. The buffer must hold 20 + value.Length bytes.
    /// </summary>
    public static void SetOptions(byte[] buffer, byte[] value)
    {
     Array.Copy(value, 0, buffer, 20, value.Length);
    }
    #endregion

    /// <summary>
    /// This is the header whose Bytes every property reads and writes; the view holds no field
    /// values of its own.
    /// </summary>
    private IpHeader _parent;
    public ipv4(IpHeader pop)
    {
     _parent = pop;
    }
   } // class ipv4

   #endregion

   #region  IPv6 header

   /// <summary>
   /// A live view over the parent's Bytes, laid out as an IPv6 fixed header. Like ipv4, it stores
   /// nothing of its own.
   /// </summary>
   public class ipv6
   {
    public byte Version
    {
     get { return GetVersion(_parent.Bytes); }
     set { SetVersion(_parent.Bytes, value); }
    }
    public bool IsIPv4
    {
     get { return (4 == Version); }
    }
    public bool IsIPv6
    {
     get { return (6 == Version); }
    }
    public byte HeaderLength
    {
     get { return GetHeaderLength(_parent.Bytes); }
    }
    public byte TrafficClass
    {
     get { return GetTrafficClass(_parent.Bytes); }
     set { SetTrafficClass(_parent.Bytes, value); }
    }
    public uint FlowLabel
    {
     get { return GetFlowLabel(_parent.Bytes); }
     set { SetFlowLabel(_parent.Bytes, value); }
    }
    public ushort PayloadLength
    {
     get { return GetPayloadLength(_parent.Bytes); }
     set { SetPayloadLength(_parent.Bytes, value); }
    }
    public byte NextHeader
    {
     get { return GetNextHeader(_parent.Bytes); }
     set { SetNextHeader(_parent.Bytes, value); }
    }
    public byte HopLimit
    {
     get { return GetHopLimit(_parent.Bytes); }
     set { SetHopLimit(_parent.Bytes, value); }
    }
    public IPAddress SourceAddress
    {
     get { return GetSourceAddress(_parent.Bytes); }
     set { SetSourceAddress(_parent.Bytes, value); }
    }
    public IPAddress DestinationAddress
    {
     get { return GetDestinationAddress(_parent.Bytes); }
     set { SetDestinationAddress(_parent.Bytes, value); }
    }
    public byte LastNextHeader
    {
     get { return GetLastNextHeader(_parent.Bytes); }
    }
    public int OptionsLength
    {
     get { return GetOptionsLength(_parent.Bytes); }
    }
    public byte[] Options
    {
     get { return GetOptions(_parent.Bytes); }
     set { SetOptions(_parent.Bytes, value); }
    }

    #region Accessors

    public static byte GetVersion(byte[] buffer)
    {
     return (byte)(buffer[0] >> 4);
    }
    /// <summary>
    /// The IPv6 fixed header is always 40 bytes, and no byte of the buffer is read to find it.
    /// Extension headers are counted by GetOptionsLength instead.
    /// </summary>
    public static byte GetHeaderLength(byte[] buffer)
    {
     return (byte)(40);
    }
    /// <summary>
    /// The traffic class spans the low nibble of byte 0 and the high nibble of byte 1. For 0x6E
    /// 0x30 the expression is 0x6E3, and the cast to byte drops the version bits to leave 0xE3.
    /// </summary>
    public static byte GetTrafficClass(byte[] buffer)
    {
     return (byte)((buffer[0] << 4) | (buffer[1] >> 4));
    }
    /// <summary>
    /// The flow label is 20 bits: the low nibble of byte 1 followed by bytes 2 and 3.
    /// </summary>
    public static uint GetFlowLabel(byte[] buffer)
    {
     return ((uint)((buffer[1] & 0x0F)) << 16) | ((uint)buffer[2] << 8) | (buffer[3]);
    }
    public static ushort GetPayloadLength(byte[] buffer)
    {
     return (ushort)((buffer[4] << 8) | buffer[5]);
    }
    public static byte GetNextHeader(byte[] buffer)
    {
     return (byte)buffer[6];
    }
    public static byte GetHopLimit(byte[] buffer)
    {
     return (byte)buffer[7];
    }

    /// <summary>
    /// The 16-byte source address sits at offset 8, and the destination follows at offset 24.
    /// </summary>
    public static IPAddress GetSourceAddress(byte[] buffer)
    {
     return new IPAddress(Utilities.Slice(buffer, 8, 16));
    }
    public static IPAddress GetDestinationAddress(byte[] buffer)
    {
     return new IPAddress(Utilities.Slice(buffer, 24, 16));
    }

    /// <summary>
    /// Walks the chain of extension headers to find the protocol that carries the payload. Starting
    /// after the 40-byte header, it follows each header's next-header byte until TCP, UDP, ICMPv6,
    /// no-next-header, or the end of the buffer is reached.
    /// </summary>
    public static byte GetLastNextHeader(byte[] buffer)
    {
     int offset = GetHeaderLength(buffer);
     byte nextHeader = GetNextHeader(buffer);

     // Any next-header value other than these four is treated as an extension header to step over,
     // including values that are not extension headers.
     while ((offset < buffer.Length) &&
      (6 != nextHeader) && // Not TCP
      (17 != nextHeader) && // Not UDP
      (58 != nextHeader) && // Not ICMPv6
      (59 != nextHeader))
     { // Not the end of headers
      // 1 byte is the length of the extension, in 8-octet units
      byte extensionLength = buffer[(offset + 1)];
      // The length byte counts 8-octet units after the first eight, so 0 means 8 bytes and 1 means
      // 16 bytes.
      extensionLength = (byte)(8 * (1 + extensionLength));
      // The step is taken from the option's ExtensionLength, which is worked out again from its
      // own byte 1. For example, if byte 6 is 0 and byte 41 is 0, the walk moves to offset 48 and
      // reads the next header from byte 40.
      IPv6Option ipv6OpHeader = new IPv6Option(buffer, offset, extensionLength);

      // Skip the parsed header section by using the option's extension length
      offset += ipv6OpHeader.ExtensionLength;

      // Get the next header
      nextHeader = ipv6OpHeader.NextHeader;
     }
     return nextHeader;
    }

    /// <summary>
    /// Uses the same walk as GetLastNextHeader, but returns how far the walk went past the 40-byte
    /// fixed header.
    /// </summary>
    public static int GetOptionsLength(byte[] buffer)
    {
     int headerLength = GetHeaderLength(buffer);

     int offset = headerLength;
     byte nextHeader = GetNextHeader(buffer);

     while ((offset < buffer.Length) &&
      (6 != nextHeader) && // Not TCP
      (17 != nextHeader) && // Not UDP
      (58 != nextHeader) && // Not ICMPv6
      (59 != nextHeader))
     { // Not the end of headers
      // 1 byte is the length of the extension, in 8-octet units
      byte extensionLength = buffer[(offset + 1)];
      extensionLength = (byte)(8 * (1 + extensionLength));
      IPv6Option ipv6OpHeader = new IPv6Option(buffer, offset, extensionLength);

      // Skip the parsed header section by using the option's extension length
      offset += ipv6OpHeader.ExtensionLength;

      // Get the next header
      nextHeader = ipv6OpHeader.NextHeader;
     }

     // One 8-byte hop-by-hop header followed by UDP stops at offset 48, so 48 - 40 = 8.
     return offset - headerLength;
    }

    /// <summary>
    /// The extension headers are returned as one block starting at offset 40, with the length found
    /// by the walk.
    /// </summary>
    public static byte[] GetOptions(byte[] buffer)
    {
     return Utilities.Slice(buffer, 40, GetOptionsLength(buffer));
    }

    public static void SetVersion(byte[] buffer, byte value)
    {
     buffer[0] &= 0x0F;
     buffer[0] |= (byte)((value & 0x0F) << 4);
    }
    /// <summary>
    /// The version nibble in byte 0 and the flow-label nibble in byte 1 are kept. For 0xE3, byte
    /// 0's low nibble becomes 0xE and byte 1's high nibble becomes 3.
    /// </summary>
    public static void SetTrafficClass(byte[] buffer, ushort value)
    {
     buffer[0] &= 0xF0;
     buffer[0] |= (byte)(value >> 4);
     buffer[1] &= 0x0F;
     buffer[1] |= (byte)((value & 0x0F) << 4);
    }
    /// <summary>
    /// The traffic-class nibble in byte 1 is kept. Bits 16 to 19 of the value go into the low
    /// nibble of byte 1, and bytes 2 and 3 take the rest in big-endian order.
    /// </summary>
    public static void SetFlowLabel(byte[] buffer, uint value)
    {
     buffer[1] &= 0xF0;
     buffer[1] |= (byte)(((value >> 16) & 0x0F));
     buffer[2] = (byte)((value >> 8) & 0xFF);
     buffer[3] = (byte)(value & 0xFF);
    }
    public static void SetPayloadLength(byte[] buffer, ushort value)
    {
     buffer[4] = (byte)(value >> 8);
     buffer[5] = (byte)(value & 0xFF);
    }
    public static void SetNextHeader(byte[] buffer, byte value)
    {
     buffer[6] = (byte)value;
    }
    public static void SetHopLimit(byte[] buffer, byte value)
    {
     buffer[7] = (byte)value;
    }

    public static void SetSourceAddress(byte[] buffer, IPAddress value)
    {
     Array.Copy(value.GetAddressBytes(), 0, buffer, 8, 16);
    }
    public static void SetDestinationAddress(byte[] buffer, IPAddress value)
    {
     Array.Copy(value.GetAddressBytes(), 0, buffer, 24, 16);
    }

    /// <summary>
    /// The block is copied to offset 40 and nothing else in the header changes, so PayloadLength
    /// and NextHeader are left to the caller.
    /// </summary>
    public static void SetOptions(byte[] buffer, byte[] value)
    {
     Array.Copy(value, 0, buffer, 40, value.Length);
    }
    #endregion

    private IpHeader _parent;
    public ipv6(IpHeader pop)
    {
     _parent = pop;
    }
   }  // class ipv6

   #endregion

  } //class IpHeader

  public class IPv4Option
  {
   /// <summary>
   /// Parses the whole array from offset 0.
   /// </summary>
   public static System.Collections.Generic.List<IPv4Option> Parse(
    byte[] optionBytes)
   {
    return IPv4Option.Parse(optionBytes, 0, optionBytes.Length);
   }

   public static System.Collections.Generic.List<IPv4Option> Parse(
    byte[] optionBytes, int offset)
   {
    return IPv4Option.Parse(optionBytes, offset, optionBytes.Length - offset);
   }

   /// <summary>
   /// Reads options one after another from offset until offset + length is reached. Parsing stops
   /// early at the first entry whose option number is 0, and that entry is not added to the list.
   /// </summary>
   public static System.Collections.Generic.List<IPv4Option> Parse(
    byte[] optionBytes, int offset, int length)
   {
    int optionEnd = offset + length;

    System.Collections.Generic.List<IPv4Option> ret =
     new System.Collections.Generic.List<IPv4Option>();

    while (offset < optionEnd)
    {
     // A malformed option comes back from the constructor as a single zero byte, so it reads as
     // option number 0 and ends the loop below.
     IPv4Option o = new IPv4Option(optionBytes, offset);

     if (0 == o.OptionNumber)
     {
      break;
     }

     ret.Add(o);

     // The step is the option's own byte count, which the constructor has checked is at least 2
     // for a real option, so the loop always moves forward.
     offset += o.Bytes.Length;
    }

    return ret;
   }


   /// <summary>
   /// Creates an instance of an IPv4Option with a single zero byte
   /// </summary>
   public IPv4Option()
   {
    this.Bytes = new byte[1];
   }

   /// <summary>
   /// Creates an instance at the bytes provided.
   /// </summary>
   /// <param name="someBytes">A byte[] containing the option data.</param>
   /// <param name="offset">The option's position in the array.</param>
   public IPv4Option(byte[] someBytes, int offset)
   {
    // A null or empty array, or an offset past its end, counts as option number 0. Only the low
    // five bits of the type byte decide this.
    byte op = (someBytes == null || someBytes.Length == 0 || offset >= someBytes.Length) ?
     (byte)0 : (byte)(someBytes[offset] & (byte)0x1F);
    if (0 == op)
    {
     // We're creating an optionless IPv4Option. Set the one byte to empty
     // and return
     this.Bytes = new byte[1];
     return;
    }
    else
    {
     // We're creating from existing data. See how big the
     // option header thinks it is and go with that, as long as
     // it covers its own type and length bytes and fits in the data.
     if ((offset + 1) >= someBytes.Length)
     {
      this.Bytes = new byte[1];
      return;
     }
     // The length byte counts the whole option, including its type and length bytes.
     byte optionLength = someBytes[(offset + 1)];
     // A length under 2 or one that runs past the array is rejected. The result is then a single
     // zero byte, which callers read as the end of the list.
     if (optionLength < 2 || optionLength > (someBytes.Length - offset))
     {
      this.Bytes = new byte[1];
      return;
     }
     // A valid option is copied out. For example, bytes 0x83 0x07 give option number 3, and the 7
     // bytes starting at offset are copied.
     this.Bytes = new byte[optionLength];
     System.Array.Copy(someBytes, offset, this.Bytes, 0, optionLength);
    }
   }

   /// <summary>
   /// Creates an IPv4 option of the provided class and opNumber, with its data bytes.
   /// The length accounts for the option and length bytes that prefix the option data.
   /// </summary>
   public IPv4Option(int copied, int opClass, int opNumber, byte[] opData)
   {
     // Two extra bytes make room for the type and length. Copied 1, class 0, number 3 with five
     // data bytes gives type byte 0x83 and length 7.
     this.Bytes = new byte[opData.Length + 2];
    this.Copied = copied;
    this.OptionClass = opClass;
    this.OptionNumber = opNumber;
    this.OptionLength = opData.Length + 2;
    System.Array.Copy(opData, 0, this.Bytes, 2, opData.Length);
   }

   /// <summary>
   /// Option data.
   /// </summary>
   public byte[] Bytes { get; set; }

   /// <summary>
   /// IPv4.Option.Copied (1 bit).
   ///
   /// Set to true in the option header if the option should be copied into
   /// all fragments. Otherwise, the option is only present in the first packet.
   /// </summary>
   public int Copied
   {
    get
    {
     // Bit 7 of the type byte.
     return (this.Bytes[0] & 0x80) >> 7;
    }
    set
    {
     // clear the bit
     this.Bytes[0] &= 0x7f;
     // set the new value
     this.Bytes[0] |= (byte)((value & 0x01) << 7);
    }
   }

   /// <summary>
   /// IPv4.Option.Class (2 bits).
   /// </summary>
   public int OptionClass
   {
    get
    {
     // The class is bits 5 and 6 of the type byte, and the setter below clears only those bits
     // before writing.
     return (this.Bytes[0] & 0x60) >> 5;
    }
    set
    {
     // clear the bits
     this.Bytes[0] &= 0x9F;
     // set the new value
     this.Bytes[0] |= (byte)((value & 0x03) << 5);
    }
   }

   /// <summary>
   /// IPv4.Option.Number (5 bits).
   ///
   /// This is the bit-packed value of the actual option number.
   ///
   /// If it is 0, it means that the option terminator is also the last option in
   /// the options list. In other words, if the first option header in the
   /// IPv4Option data is zero, there are no other options.
   /// </summary>
   public int OptionNumber
   {
    get
    {
     return (this.Bytes[0] & 0x1F);
    }
    set
    {
     this.Bytes[0] &= 0xE0;
     this.Bytes[0] |= (byte)(value & 0x1F);
    }
   }

   /// <summary>
   /// The whole type byte of the option.
   /// </summary>
   public byte OptionType
   {
    get
    {
     return this.Bytes[0];
    }
    set
    {
     this.Bytes[0] = value;
    }
   }

   /// <summary>
   /// The next byte is a length with a byte's worth of range,
   /// letting it cover the whole range of the option space.
   /// </summary>
   public int OptionLength
   {
    get
    {
     return this.Bytes[1];
    }
    set
    {
     this.Bytes[1] = (byte)value;
    }
   }

   /// <summary>
   /// The data length is taken from the array size minus the two prefix bytes, not from the stored
   /// length byte. A terminator option, or an array shorter than 2 bytes, reports 0.
   /// </summary>
   public int OptionDataLength
   {
    get
    {
     if (0 == this.OptionNumber)
     {
      return 0;
     }
     else
     {
      if (this.Bytes.Length < 2)
      {
       return 0;
      }
      return this.Bytes.Length - 2;
     }
    }
   }

   public byte[] OptionData
   {
    get
    {
     return Utilities.Slice(this.Bytes, 2, this.OptionDataLength);
    }
    set
    {
     // The whole type byte is saved before the array is replaced, so copied, class and number
     // carry over to the new array.
     byte op = this.Bytes[0];
     // When the option number is 0, the value is ignored and an 8-byte zeroed block is used that
     // keeps only the type byte.
     if (0 == this.OptionNumber)
     {
      // We're setting the options to a zeroed block
      this.Bytes = new byte[8];
      this.Bytes[0] = op;
      return;
     }

     // next 64-bit boundary after 2 header bytes and the option data
      byte optionLength = (byte)(2 + value.Length);

     // The total is padded up to the next multiple of 8. Five data bytes give 2 + 5 = 7, and (8 -
     // 7 % 8) % 8 = 1 brings it to 8. Sixteen bytes give 18 plus 6 padding = 24.
     optionLength += (byte)((8 - optionLength % 8) % 8);

     // Set the array to that size.
     this.Bytes = new byte[optionLength];

     // Set the header values
     this.Bytes[0] = op;
     // The stored length is the padded size, so it matches the array, and any padding bytes after
     // the data stay zero.
     this.Bytes[1] = optionLength;

     System.Array.Copy(value, 0, this.Bytes, 2, value.Length);
    }
   }
  }

  /// <summary>
  /// Wraps one IPv6 extension header. Byte 0 holds the next-header value and byte 1 holds the
  /// length in 8-octet units after the first eight.
  /// </summary>
  public class IPv6Option
  {
   /// <summary>
   /// Creates an IPv6 option with a NoNextHeader NextHeader value and 8 bytes of total hop length
   /// </summary>
   public IPv6Option()
   {
    // Byte 1 stays 0, which encodes the 8-byte minimum length.
    this.Bytes = new byte[8];
    this.Bytes[0] = 59;
   }

   public IPv6Option(byte[] someBytes, int offset)
   {
    // The size is read from the header's own length byte at offset + 1, so a length byte of 2
    // copies 24 bytes.
    int optionLength = 8 * (1 + someBytes[offset + 1]);
    this.Bytes = new byte[optionLength];
    System.Array.Copy(someBytes, offset, this.Bytes, 0, optionLength);
   }

   /// <summary>
   /// The caller chooses the length; ExtensionLength is still worked out from byte 1 and may differ
   /// from the array size.
   /// </summary>
   public IPv6Option(byte[] someBytes, int offset, int length)
   {
    this.Bytes = Utilities.Slice(someBytes, offset, length);
   }

   public byte[] Bytes { get; set; }

   public byte NextHeader
   {
    get
    {
     return this.Bytes[0];
    }
   }

   /// <summary>
   /// Computed from byte 1 each time it is read, for example 8 * (1 + 0) = 8.
   /// </summary>
   public int ExtensionLength
   {
    get
    {
     return 8 * (1 + this.Bytes[1]);
    }
   }

   /// <summary>
   /// Returns everything after the next-header and length bytes, including any padding.
   /// </summary>
   public byte[] Options
   {
    get
    {
     return Utilities.Slice(this.Bytes, 2, this.Bytes.Length - 2);
    }
   }
  }

  public partial class IpPacket
  {
   /// <summary>
   /// Creates a packet with an 80-byte buffer.
   /// </summary>
   public IpPacket()
   {
    // The default 80-byte buffer is zero-filled, so Version reads 0 until real header bytes are
    // written.
    this.Bytes = new byte[80];
    // The header is created with a reference to this packet.
    this.IpHeader = new IpHeader(this);
   }

   public IpPacket(byte[] data) :
    this(data, 0, data.Length)
   {
   }

   /// <summary>
   ///
   /// Assumes that we're not starting with a link layer header
   /// In fact, it assumes nothing, it just puts whatever data is in the byte[]
   /// </summary>
   public IpPacket(byte[] data, int offset, int length) :
    this()
   {
    // This runs after the parameterless constructor, so the default buffer is replaced by the
    // slice and the IpHeader made there is kept.
    this.Bytes = Utilities.Slice(data, offset, length);
   }

   /// <summary>
   /// The whole byte[] from the IP layer 3 packet down 4 (IPv4) or 1 (IPv6) header layers
   /// </summary>
   public byte[] Bytes { get; set; }

   /// <summary>
   /// Returns the hop-length of the IPv4 or IPv6 header
   /// </summary>
   public int HeaderLength
   {
    // This is the fixed part only: 20 bytes for IPv4 and 40 bytes for IPv6. Options are counted by
    // OptionsLength.
    get
    {
     switch (Version)
     {
      case 4:
       // The length doesn't take into account any options, so don't look for them.
       return (this.IpHeader.v4.HeaderLength - this.IpHeader.v4.OptionsLength);
      case 6:
       // The length doesn't take into account any options, so don't look for them.
       return this.IpHeader.v6.HeaderLength;
      default:
       Dbg.ErrorTrace("Bytes does not start with an IPv4 or IPv6 header, but: {0}", Version.ToString());
       dump("packet");
       throw (new System.InvalidOperationException("Bytes does not start with an IPv4 or IPv6 header, but: " + Version.ToString()));
     }
    }
   }

   /// <summary>
   /// Returns the hop-length of the optional area in an IPv4 or IPv6 header
   /// </summary>
   public int OptionsLength
   {
    get
    {
     switch (Version)
     {
      case 4:
       return this.IpHeader.v4.OptionsLength;
      case 6:
       return this.IpHeader.v6.OptionsLength;
      default:
       Dbg.ErrorTrace("Bytes does not start with an IPv4 or IPv6 header, but: {0}", Version.ToString());
       dump("packet");
       throw (new System.InvalidOperationException("Bytes does not start with an IPv4 or IPv6 header, but: " + Version.ToString()));
     }
    }
   }

   /// <summary>
   /// Returns the hop-length of the packet payload that comes after the IPv4 or IPv6 header and optional area
   /// </summary>
   public int PayloadLength
   {
    get
    {
     // The payload is measured from the actual buffer length, not from the TotalLength or
     // PayloadLength fields. A 100-byte IPv4 buffer with IHL 6 gives 100 - (20 + 4) = 76.
     return (this.Bytes.Length - (this.HeaderLength + this.OptionsLength));
    }
   }

   /// <summary>
   /// Hold a reference to the IP packet header within the byte array.
   /// </summary>
   public IpHeader IpHeader { get; private set; }

   public IpHeader.ipv4 v4
   {
    get
    {
     return this.IpHeader.v4;
    }
   }

   public IpHeader.ipv6 v6
   {
    get
    {
     return this.IpHeader.v6;
    }
   }

   public byte[] Options
   {
    get
    {
     switch (Version)
     {
      case 4:
       return this.IpHeader.v4.Options;
      case 6:
       return this.IpHeader.v6.Options;
      default:
       Dbg.ErrorTrace("Bytes does not start with an IPv4 or IPv6 header, but: {0}", Version.ToString());
       dump("packet");
       throw (new System.InvalidOperationException("Bytes does not start with an IPv4 or IPv6 header, but: " + Version.ToString()));
     }
    }
   }

   /// <summary>
   /// Splits the IPv4 options block into single options and stops at the first option number 0. It
   /// returns null when the packet is not IPv4.
   /// </summary>
   public IPv4Option[] IPv4Options
   {
    get
    {
     if (this.IsIPv4)
     {
      List<IPv4Option> options = new List<IPv4Option>();

      byte[] optionBytes = this.Options;

      for (int offset = 0; offset < optionBytes.Length; )
      {
       IPv4Option opt = new IPv4Option(optionBytes, offset);

       // The offset moves forward before the terminator check, but the terminator itself is never
       // added to the list.
       offset += opt.Bytes.Length;

       if (0 == opt.OptionNumber)
       {
        break;
       }

       options.Add(opt);
      }

      return options.ToArray();
     }

     return null;
    }
   }

   /// <summary>
   /// Splits the IPv6 extension-header block into IPv6Option entries, sizing each one by its length
   /// byte. It returns null when the packet is not IPv6.
   /// </summary>
   public IPv6Option[] IPv6Options
   {
    get
    {
     if (this.IsIPv6)
     {
      List<IPv6Option> options = new List<IPv6Option>();

      byte[] optionBytes = this.Options;

      for (int offset = 0; offset < optionBytes.Length; )
      {
       IPv6Option opt = new IPv6Option(optionBytes, offset);

       // There is no terminator check here; the loop runs until the offset reaches or passes the
       // end of the block.
       offset += opt.ExtensionLength;

       options.Add(opt);
      }

      return options.ToArray();
     }

     return null;
    }
   }

   /// <summary>
   /// This returns a byte[] of the payload.
   /// If a protocol is tacked onto the end it would be included,
   /// but we have different payloads that we try to build using the actual protocol
   /// rather than in a byte[].
   /// </summary>
   public byte[] Payload
   {
    get
    {
     // The payload starts after the fixed header and options, and runs to the end of the buffer.
     return Utilities.Slice(this.Bytes, this.HeaderLength + this.OptionsLength, this.PayloadLength);
    }
   }

   /// <summary>
   /// The header's bytes are copied unchanged, so TotalLength, IHL and HeaderChecksum must already
   /// be set by the caller. A null or empty payload leaves just the header.
   /// </summary>
   public void Create(IpHeader ipv4Header, byte[] payload)
   {
    var initBytes = new System.Collections.Generic.List<byte>();
    initBytes.AddRange(ipv4Header.Bytes);
    if (null != payload && 0 < payload.Length)
    {
     initBytes.AddRange(payload);
    }

    this.Bytes = initBytes.ToArray();
   }

   public void Create(IpHeader ipv6Header, IPv6Option[] ipv6Options, byte[] payload)
   {
    // The options and payload are counted first, so that the header's PayloadLength covers both.
    int optionLength = 0;
    int payloadLength = (null != payload) ? payload.Length : 0;

    if (null != ipv6Options)
    {
     for (int i = 0; i < ipv6Options.Length; ++i)
     {
      optionLength += ipv6Options[i].Bytes.Length;
     }
    }

    // PayloadLength must be written before the header bytes are copied below; if this came later,
    // the copied header would carry the old value. Two 8-byte options and a 30-byte payload give
    // 46.
    ipv6Header.v6.PayloadLength = (ushort)(optionLength + payloadLength);

    var initBytes = new System.Collections.Generic.List<byte>();
    initBytes.AddRange(ipv6Header.Bytes);
    if (null != ipv6Options)
    {
     for (int i = 0; i < ipv6Options.Length; ++i)
     {
      initBytes.AddRange(ipv6Options[i].Bytes);
     }
    }
    if (null != payload && 0 < payload.Length)
    {
     initBytes.AddRange(payload);
    }

    this.Bytes = initBytes.ToArray();
   }

   #region Utility

   /// <summary>
   /// Computes the checksum or tests for validity (if checksum zero'd out on computation)
   /// </summary>
   public static ushort CalculateChecksum(byte[] buffer, int offset, int length)
   {
    return IpPacket.CalculateChecksum(buffer, offset, length, 0x0000);
   }

   /// <summary>
   /// Computes the checksum or tests for validity (if checksum zero'd out on computation)
   ///
   /// See RFC 1071:
   /// http://www.faqs.org/rfcs/rfc1071.html
   /// </summary>
   public static ushort CalculateChecksum(byte[] buffer, int offset, int length, ushort oldChecksum)
   {
    // The starting sum is the complement of the old checksum, so bytes can be added to an existing
    // checksum. An old value of 0 complements to 0xFFFF, which is reset to 0 so a fresh sum starts
    // from zero.
    uint csum = (ushort)(~oldChecksum & 0xFFFF);
    if (csum == 0xFFFF)
     csum = 0;

    int i;
    for (i = 0; i + 1 < length; i += 2)
    {
     // Each pair of bytes is added with the first byte as the low half, so 0x01 0x02 adds 0x0201.
     // Carries build up above bit 15 of the uint.
     csum += (ushort)(buffer[offset + i] + (buffer[offset + i + 1] << 8));
    }
    if ((length & 1) != 0)
    {
     // A trailing odd byte is added on its own as a low-order byte.
     csum += (buffer[offset + length - 1]);
    }

    // Carries are folded back into the low 16 bits until none are left; for example, 0x1FFFE
    // becomes 0xFFFE + 1 = 0xFFFF.
    while (0 != (csum & ~0xFFFF))
    {
     csum = (csum & 0xFFFF) + (csum >> 16);
    }

    // The result is the complement of the folded sum. For the single word 0x0201 this gives
    // 0xFDFE.
    csum = (ushort)~csum;
    // A result of zero is returned as 0xFFFF, so 0 is never returned.
    if (csum == 0)
     csum = 0xFFFF;
    return (ushort)csum;
   }
   #endregion

   #region Forwarded IpHeader Properties
   public int Version
   {
    get
    {
     return this.IpHeader.Version;
    }
   }
   public bool IsIPv4
   {
    get
    {
     return this.IpHeader.IsIPv4;
    }
   }
   public bool IsIPv6
   {
    get
    {
     return this.IpHeader.IsIPv6;
    }
   }

   public virtual System.Net.IPAddress SourceAddress
   {
    get { return this.IpHeader.SourceAddress; }
   }

   public virtual System.Net.IPAddress DestinationAddress
   {
    get { return this.IpHeader.DestinationAddress; }
   }

   /// <summary>
   /// For IPv4 this is the protocol byte. For IPv6 the extension-header chain is walked, so the
   /// value names the transport that follows the options and not the first next-header byte.
   /// </summary>
   public virtual int PayloadType
   {
    get
    {
     switch (Version)
     {
      case 4:
       return this.IpHeader.v4.Protocol;
      case 6:
       return this.IpHeader.v6.LastNextHeader;
      default:
       Dbg.ErrorTrace("Bytes does not start with an IPv4 or IPv6 header, but: {0}", Version.ToString());
       dump("packet");
       throw (new System.InvalidOperationException("Bytes does not start with an IPv4 or IPv6 header, but: " + Version.ToString()));
     }
    }
   }

   public virtual System.Net.Sockets.ProtocolType ProtocolType
   {
    get
    {
     // The number is cast without any check, so values that are not in ProtocolType pass through
     // as their plain number.
     return (ProtocolType)this.PayloadType;
    }
   }
   #endregion

  }

 } // Discovery
} // namespace
