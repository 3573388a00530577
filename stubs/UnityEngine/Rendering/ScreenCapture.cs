// Stand-in for UnityEngine.ScreenCapture: nothing is drawn here, so a screenshot is the blank (black) screen, saved as a PNG of the screen's size.
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        /// <summary>
        /// Writes the file at once, while Unity writes it only after the current frame has
        /// rendered.
        /// </summary>
        public static void CaptureScreenshot(string _filename)
        {
            int w = Screen.width, h = Screen.height;
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
                for (int y = 0; y < h; y++) z.Write(new byte[1 + w * 3]);   // filter byte 0, then black RGB
            var file = new MemoryStream();
            file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new MemoryStream();
            Write(header, (uint)w);
            Write(header, (uint)h);
            header.Write(new byte[] { 8, 2, 0, 0, 0 });
            Chunk(file, "IHDR", header.ToArray());
            Chunk(file, "IDAT", pixels.ToArray());
            Chunk(file, "IEND", new byte[0]);
            File.WriteAllBytes(_filename, file.ToArray());
        }

        static void Chunk(Stream _s, string _type, byte[] _data)
        {
            var body = new byte[4 + _data.Length];
            System.Text.Encoding.ASCII.GetBytes(_type).CopyTo(body, 0);
            _data.CopyTo(body, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            crc ^= 0xFFFFFFFF;
            Write(_s, (uint)_data.Length);
            _s.Write(body);
            Write(_s, crc);
        }

        static void Write(Stream _s, uint _v) => _s.Write(new[] { (byte)(_v >> 24), (byte)(_v >> 16), (byte)(_v >> 8), (byte)_v });
    }
}
