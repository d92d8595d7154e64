// Part of the portal API stand-in (see Program.cs): draws the page images the portal serves at
// GetImage, as small PNG files encoded here.
using System.IO.Compression;

/// <summary>
/// Draws a 148x100 picture of a document page: lines of "text" laid out after the document and
/// page, and the page number in the lower right corner.
/// </summary>
public static class PageImage
{
    private const int _width = 148;
    private const int _height = 100;

    // Digits 0-9 in a 3x5 font, one row of three bits per entry.
    private static readonly int[][] _digits =
    {
        new[] { 7, 5, 5, 5, 7 }, new[] { 2, 6, 2, 2, 7 }, new[] { 7, 1, 7, 4, 7 }, new[] { 7, 1, 7, 1, 7 },
        new[] { 5, 5, 7, 1, 1 }, new[] { 7, 4, 7, 1, 7 }, new[] { 7, 4, 7, 5, 7 }, new[] { 7, 1, 1, 1, 1 },
        new[] { 7, 5, 7, 5, 7 }, new[] { 7, 5, 7, 1, 7 }
    };

    private static readonly uint[] _crcTable = Enumerable.Range(0, 256).Select(n =>
    {
        uint c = (uint)n;
        for (int k = 0; k < 8; k++)
        {
            c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        }
        return c;
    }).ToArray();

    /// <summary>
    /// PNG bytes of the given page of the given document.
    /// </summary>
    public static byte[] Render(Guid documentId, int pageNumber)
    {
        byte[] pixels = new byte[_width * _height * 3];
        Array.Fill(pixels, (byte)255);
        var random = new Random(documentId.GetHashCode() ^ pageNumber * 7919);

        // Border.
        for (int x = 0; x < _width; x++)
        {
            Fill(pixels, x, 0, 1, 1, 180);
            Fill(pixels, x, _height - 1, 1, 1, 180);
        }
        Fill(pixels, 0, 0, 1, _height, 180);
        Fill(pixels, _width - 1, 0, 1, _height, 180);

        // The first page starts with a heading bar; every page has a run of text lines.
        int y = 8;
        if (pageNumber == 1)
        {
            Fill(pixels, 34, y, 80, 4, 60);
            y += 10;
        }
        for (; y < _height - 20; y += 6)
        {
            Fill(pixels, 10, y, 60 + random.Next(68), 2, 140);
        }

        // Page number, each font dot 3x3 pixels.
        string text = pageNumber.ToString();
        int left = _width - 8 - text.Length * 12;
        for (int n = 0; n < text.Length; n++)
        {
            int[] rows = _digits[text[n] - '0'];
            for (int row = 0; row < 5; row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    if ((rows[row] >> (2 - col) & 1) != 0)
                    {
                        Fill(pixels, left + n * 12 + col * 3, _height - 20 + row * 3, 3, 3, 30);
                    }
                }
            }
        }

        return Encode(pixels);
    }

    private static void Fill(byte[] pixels, int x, int y, int width, int height, byte gray)
    {
        for (int row = y; row < y + height && row < _height; row++)
        {
            for (int col = x; col < x + width && col < _width; col++)
            {
                int at = (row * _width + col) * 3;
                pixels[at] = gray;
                pixels[at + 1] = gray;
                pixels[at + 2] = (byte)Math.Min(255, gray + 40);
            }
        }
    }

    private static byte[] Encode(byte[] pixels)
    {
        // Each scanline is preceded by filter type 0 (none).
        var raw = new MemoryStream();
        for (int row = 0; row < _height; row++)
        {
            raw.WriteByte(0);
            raw.Write(pixels, row * _width * 3, _width * 3);
        }
        var compressed = new MemoryStream();
        using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
        {
            raw.Position = 0;
            raw.CopyTo(zlib);
        }

        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        byte[] header = new byte[13];
        WriteBigEndian(header, 0, _width);
        WriteBigEndian(header, 4, _height);
        header[8] = 8;   // bits per channel
        header[9] = 2;   // RGB
        WriteChunk(png, "IHDR", header);
        WriteChunk(png, "IDAT", compressed.ToArray());
        WriteChunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static void WriteChunk(Stream png, string type, byte[] body)
    {
        byte[] chunk = new byte[body.Length + 12];
        WriteBigEndian(chunk, 0, body.Length);
        for (int i = 0; i < 4; i++)
        {
            chunk[4 + i] = (byte)type[i];
        }
        body.CopyTo(chunk, 8);
        uint crc = 0xFFFFFFFFu;
        for (int i = 4; i < body.Length + 8; i++)
        {
            crc = _crcTable[(crc ^ chunk[i]) & 0xFF] ^ (crc >> 8);
        }
        WriteBigEndian(chunk, body.Length + 8, (int)(crc ^ 0xFFFFFFFFu));
        png.Write(chunk);
    }

    private static void WriteBigEndian(byte[] buffer, int at, int value)
    {
        buffer[at] = (byte)(value >> 24);
        buffer[at + 1] = (byte)(value >> 16);
        buffer[at + 2] = (byte)(value >> 8);
        buffer[at + 3] = (byte)value;
    }
}
