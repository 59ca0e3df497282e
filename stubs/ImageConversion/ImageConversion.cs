// Stand-in for Unity's ImageConversion module; a plain PNG encoder (RGBA8, zlib around System.IO.Compression's deflate).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>
        /// EncodeToPNG is a plain static method in this stub, unlike Unity, where it is an
        /// extension method on Texture2D; here only ImageConversion.EncodeToPNG(tex) compiles, and
        /// tex.EncodeToPNG() does not.
        /// </summary>
        public static byte[] EncodeToPNG(Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var px = tex.GetPixels32();
            // Unity's rows run bottom-up, PNG's top-down; each PNG row starts with filter byte 0.
            var raw = new byte[h * (w * 4 + 1)];
            for (int y = 0, o = 0; y < h; y++)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    var c = px[(h - 1 - y) * w + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)w); BigEndian(ihdr, 4, (uint)h);
            ihdr[8] = 8; ihdr[9] = 6; // 8 bits per channel, RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", Zlib(raw));
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] Zlib(byte[] data)
        {
            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x01);
            using (var ds = new DeflateStream(z, CompressionLevel.Fastest, true)) ds.Write(data, 0, data.Length);
            uint a = 1, b = 0; // Adler-32
            foreach (var d in data) { a = (a + d) % 65521; b = (b + a) % 65521; }
            var adler = new byte[4];
            BigEndian(adler, 0, (b << 16) | a);
            z.Write(adler, 0, 4);
            return z.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            BigEndian(len, 0, (uint)data.Length);
            s.Write(len, 0, 4);
            var body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            Array.Copy(data, 0, body, 4, data.Length);
            s.Write(body, 0, body.Length);
            var crc = new byte[4];
            BigEndian(crc, 0, Crc32(body));
            s.Write(crc, 0, 4);
        }

        static uint Crc32(byte[] bytes)
        {
            uint c = 0xFFFFFFFF;
            foreach (var d in bytes)
            {
                c ^= d;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return ~c;
        }

        static void BigEndian(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }
    }
}
