// Stand-in camera: the snapshot image: a PNG drawn from the camera's state (its colour from the
// MAC, a bar for the clock's seconds, a dot for the PTZ position), size from the stream resolution.
using System.IO.Compression;
using System.Text;

namespace CameraStandIn;

public static class Snapshot
{
    static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
    {
        uint c = (uint)n;
        for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        return c;
    }).ToArray();

    public static byte[] Png(Camera cam, int stream)
    {
        string[] res = cam.State["Stream." + stream + ".Resolution"].Split('x');
        int w = 320, h = 180;
        if (res.Length == 2 && int.TryParse(res[0], out int rw) && int.TryParse(res[1], out int rh) && rw > 0 && rh > 0)
        {
            w = Math.Min(rw / 4, 640);
            h = Math.Max(1, w * rh / rw);
        }
        byte[] mac = Convert.FromHexString(cam.S.MacHex);
        DateTime local = cam.State.LocalNow;
        int bar = w * local.Second / 60;
        int dotX = (int)((cam.State.Pan + 1) / 2 * (w - 1)), dotY = (int)((1 - (cam.State.Tilt + 1) / 2) * (h - 1));
        var raw = new MemoryStream();
        for (int y = 0; y < h; y++)
        {
            raw.WriteByte(0);
            for (int x = 0; x < w; x++)
            {
                bool onBar = y >= h - 8 && x < bar;
                bool onDot = Math.Abs(x - dotX) < 4 && Math.Abs(y - dotY) < 4;
                raw.WriteByte(onDot ? (byte)255 : onBar ? (byte)240 : (byte)(mac[3] / 2 + x * 100 / w));
                raw.WriteByte(onDot ? (byte)0 : onBar ? (byte)240 : (byte)(mac[4] / 2 + y * 100 / h));
                raw.WriteByte(onDot ? (byte)0 : onBar ? (byte)240 : (byte)(mac[5] / 2 + 60));
            }
        }
        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        var ihdr = new byte[13];
        BigEndian(ihdr, 0, w); BigEndian(ihdr, 4, h);
        ihdr[8] = 8; ihdr[9] = 2;   // 8-bit RGB
        Chunk(png, "IHDR", ihdr);
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) zs.Write(raw.ToArray());
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    static void BigEndian(byte[] b, int at, int v)
    {
        b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var len = new byte[4];
        BigEndian(len, 0, data.Length);
        s.Write(len);
        byte[] td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        s.Write(td);
        uint c = 0xFFFFFFFF;
        foreach (byte b in td) c = CrcTable[(c ^ b) & 0xFF] ^ (c >> 8);
        var crc = new byte[4];
        BigEndian(crc, 0, (int)~c);
        s.Write(crc);
    }
}
