/*
 * Stand-in for the QuestPDF layout library, written for this project: turns the described pages
 * into a PDF through PDFsharp. Content is cut into slices and poured onto as many pages as it needs
 * (repeating table headers), then every page gets its header, content, footer and foreground, with
 * the page number and page count known. All text is drawn in DejaVu Sans Condensed (Debian package
 * fonts-dejavu-extra), whose widths are near Arial's, whatever family is asked for; Arabic is drawn
 * unshaped, left to right.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Fluent;

namespace QuestPDF.Infrastructure;

internal sealed class RenderContext
{
    private readonly Dictionary<(double, bool), XFont> _fonts = [];
    internal XGraphics G = null!;
    internal int Page = 1, Total = 1;

    internal XFont Font(TextStyle s)
    {
        var key = ((double)(s.Size ?? 12), s.Bold ?? false);
        if (!_fonts.TryGetValue(key, out var font))
        {
            font = new XFont(s.Families?.FirstOrDefault() ?? "DejaVu Sans", key.Item1,
                key.Item2 ? XFontStyleEx.Bold : XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
            _fonts[key] = font;
        }
        return font;
    }

    internal double Measure(string text, TextStyle s) => text.Length == 0 ? 0 : G.MeasureString(text, Font(s)).Width;

    /// <summary>Parses "#RRGGBB" or "#AARRGGBB".</summary>
    internal static XColor Color(string hex)
    {
        var v = uint.Parse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return XColor.FromArgb(hex.Length > 7 ? (int)(v >> 24) : 255, (int)(v >> 16 & 255), (int)(v >> 8 & 255), (int)(v & 255));
    }
}

internal static class PdfRenderer
{
    static PdfRenderer() => GlobalFontSettings.FontResolver ??= new DiskFontResolver();

    internal static byte[] Render(IReadOnlyList<PageDescriptor> descriptors)
    {
        var c = new RenderContext
        {
            G = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards, null!)
        };
        var pages = new List<(PageDescriptor P, List<(Slice S, double Y)> Slices)>();
        foreach (var p in descriptors)
        {
            foreach (var slot in new[] { p.HeaderSlot, p.ContentSlot, p.FooterSlot, p.ForegroundSlot })
            {
                slot.Inherit(p.Style);
            }
            var (w, m) = (p.PageSize.Width - 2 * p.MarginSize, p.MarginSize);
            var room = p.PageSize.Height - 2 * m - p.HeaderSlot.Height(c, w) - p.FooterSlot.Height(c, w);
            var placed = new List<(Slice, double)>();
            pages.Add((p, placed));
            double y = 0;
            foreach (var s in p.ContentSlot.Slices(c, w))
            {
                var gap = y == 0 ? 0 : s.Gap;
                // A slice taller than the room is still placed, on a fresh page when anything
                // precedes it, and then runs past the bottom margin over the footer. QuestPDF
                // instead throws a DocumentLayoutException when content cannot fit even on an
                // empty page.
                if (y > 0 && y + gap + s.Height > room)
                {
                    placed = [];
                    pages.Add((p, placed));
                    y = gap = 0;
                    foreach (var h in s.Header ?? [])
                    {
                        placed.Add((h, y));
                        y += h.Height;
                    }
                }
                placed.Add((s, y + gap));
                y += gap + s.Height;
            }
        }

        using var pdf = new PdfDocument();
        c.Total = pages.Count;
        foreach (var (p, slices) in pages)
        {
            var page = pdf.AddPage();
            page.Width = XUnit.FromPoint(p.PageSize.Width);
            page.Height = XUnit.FromPoint(p.PageSize.Height);
            using var g = XGraphics.FromPdfPage(page);
            c.G = g;
            c.Page = pdf.PageCount;
            double m = p.MarginSize, w = p.PageSize.Width - 2 * m, hh = p.HeaderSlot.Height(c, w), fh = p.FooterSlot.Height(c, w);
            p.HeaderSlot.Draw(c, m, m, w, hh);
            slices.ForEach(s => s.S.Draw(m, m + hh + s.Y));
            p.FooterSlot.Draw(c, m, p.PageSize.Height - m - fh, w, fh);
            // The foreground is drawn only inside the margins, over the header, content and
            // footer. In QuestPDF the page foreground layer spans the whole page, margins
            // included.
            p.ForegroundSlot.Draw(c, m, m, w, p.PageSize.Height - 2 * m);
        }
        using var stream = new MemoryStream();
        pdf.Save(stream, false);
        return stream.ToArray();
    }
}

/// <summary>Serves DejaVu Sans Condensed and its bold from /usr/share/fonts for every family asked for.</summary>
internal sealed class DiskFontResolver : IFontResolver
{
    public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
        new(bold ? "DejaVuSansCondensed-Bold" : "DejaVuSansCondensed");

    public byte[] GetFont(string faceName) =>
        File.ReadAllBytes(Directory.EnumerateFiles("/usr/share/fonts", faceName + ".ttf", SearchOption.AllDirectories).FirstOrDefault()
            ?? throw new FileNotFoundException($"{faceName}.ttf is not under /usr/share/fonts: install the package fonts-dejavu-extra."));
}

/// <summary>
/// Decodes a non-interlaced PNG of any colour type (QRCoder writes 1-bit grey, which PDFsharp does
/// not import) into a 24-bit BMP on white, which PDFsharp does.
/// </summary>
internal static class PngDecoder
{
    internal static byte[] ToBmp(byte[] png)
    {
        int w = 0, h = 0, depth = 8, type = 0;
        byte[] palette = [];
        var idat = new MemoryStream();
        for (var p = 8; p + 12 <= png.Length;)
        {
            var len = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(p));
            var data = png.AsSpan(p + 8, len);
            switch (Encoding.ASCII.GetString(png, p + 4, 4))
            {
                case "IHDR":
                    (w, h, depth, type) = (BinaryPrimitives.ReadInt32BigEndian(data), BinaryPrimitives.ReadInt32BigEndian(data[4..]), data[8], data[9]);
                    break;
                case "PLTE": palette = data.ToArray(); break;
                case "IDAT": idat.Write(data); break;
            }
            p += len + 12;
        }
        var raw = new MemoryStream();
        idat.Position = 0;
        using (var z = new ZLibStream(idat, CompressionMode.Decompress)) { z.CopyTo(raw); }
        var src = raw.ToArray();

        var channels = type switch { 2 => 3, 4 => 2, 6 => 4, _ => 1 };
        int bpp = Math.Max(1, channels * depth / 8), stride = (w * channels * depth + 7) / 8, rowBytes = (w * 3 + 3) & ~3;
        var bmp = new byte[54 + rowBytes * h];
        "BM"u8.CopyTo(bmp);
        BinaryPrimitives.WriteInt32LittleEndian(bmp.AsSpan(2), bmp.Length);
        BinaryPrimitives.WriteInt32LittleEndian(bmp.AsSpan(10), 54);
        BinaryPrimitives.WriteInt32LittleEndian(bmp.AsSpan(14), 40);
        BinaryPrimitives.WriteInt32LittleEndian(bmp.AsSpan(18), w);
        BinaryPrimitives.WriteInt32LittleEndian(bmp.AsSpan(22), h);
        BinaryPrimitives.WriteInt16LittleEndian(bmp.AsSpan(26), 1);
        BinaryPrimitives.WriteInt16LittleEndian(bmp.AsSpan(28), 24);
        BinaryPrimitives.WriteInt32LittleEndian(bmp.AsSpan(34), rowBytes * h);

        byte[] prev = new byte[stride], cur = new byte[stride];
        int Sample(int x, int k)
        {
            var i = x * channels + k;
            if (depth >= 8) { return cur[i * depth / 8]; }
            var v = (cur[i * depth / 8] >> (8 - depth - i * depth % 8)) & ((1 << depth) - 1);
            return type == 3 ? v : v * 255 / ((1 << depth) - 1);
        }
        for (var y = 0; y < h; y++)
        {
            var filter = src[y * (stride + 1)];
            Array.Copy(src, y * (stride + 1) + 1, cur, 0, stride);
            for (var i = 0; i < stride; i++)
            {
                int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], d = i >= bpp ? prev[i - bpp] : 0;
                int pa = Math.Abs(b - d), pb = Math.Abs(a - d), pc = Math.Abs(a + b - 2 * d);
                cur[i] += (byte)(filter switch
                {
                    1 => a,
                    2 => b,
                    3 => (a + b) / 2,
                    4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : d,
                    _ => 0
                });
            }
            var o = 54 + (h - 1 - y) * rowBytes;
            for (var x = 0; x < w; x++)
            {
                var (r, g, bl, alpha) = type switch
                {
                    0 => (Sample(x, 0), Sample(x, 0), Sample(x, 0), 255),
                    4 => (Sample(x, 0), Sample(x, 0), Sample(x, 0), Sample(x, 1)),
                    2 => (Sample(x, 0), Sample(x, 1), Sample(x, 2), 255),
                    6 => (Sample(x, 0), Sample(x, 1), Sample(x, 2), Sample(x, 3)),
                    _ => (palette[3 * Sample(x, 0)], palette[3 * Sample(x, 0) + 1], palette[3 * Sample(x, 0) + 2], 255)
                };
                bmp[o + 3 * x] = (byte)((bl * alpha + 255 * (255 - alpha)) / 255);
                bmp[o + 3 * x + 1] = (byte)((g * alpha + 255 * (255 - alpha)) / 255);
                bmp[o + 3 * x + 2] = (byte)((r * alpha + 255 * (255 - alpha)) / 255);
            }
            (prev, cur) = (cur, prev);
        }
        return bmp;
    }
}
