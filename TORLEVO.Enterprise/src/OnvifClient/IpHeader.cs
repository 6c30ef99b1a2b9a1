namespace TORLEVO.Enterprise.OnvifClient
{
 public partial class Discovery
 {
  public partial class IpHeader
  {
   private IpPacket _packet;

   /// <summary>
   /// A view of the header at the start of the packet's bytes: it follows the packet when its
   /// Bytes are replaced, and v4/v6 read and write them in place.
   /// </summary>
   public IpHeader(IpPacket packet)
   {
    _packet = packet;
    v4 = new ipv4(this);
    v6 = new ipv6(this);
   }

   public byte[] Bytes
   {
    get { return _packet.Bytes; }
   }

   /// <summary>The IP version in the high nibble of the first byte: 4 or 6.</summary>
   public int Version
   {
    get { return ipv4.GetVersion(Bytes); }
   }

   public bool IsIPv4
   {
    get { return 4 == Version; }
   }

   public bool IsIPv6
   {
    get { return 6 == Version; }
   }
  }
 }
}
