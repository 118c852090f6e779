/*
 * Stand-in for the QuestPDF layout library, written for this project: the layout elements. Each
 * measures its height for a given width, reports the width it would take on its own (for
 * alignment) and draws itself into a rectangle. Columns and tables also split into slices (one
 * per item or table row) so that content longer than a page continues on the next page.
 */
using PdfSharp.Drawing;
using QuestPDF.Fluent;

namespace QuestPDF.Infrastructure;

/// <summary>One unbreakable band of page content; Header holds table header rows to repeat.</summary>
internal sealed record Slice(double Height, Action<double, double> Draw, double Gap = 0, Slice[]? Header = null);

internal abstract class Element
{
    internal abstract double Height(RenderContext c, double width);

    internal abstract void Draw(RenderContext c, double x, double y, double width, double height);

    /// <summary>The width the element takes when it need not fill the width offered.</summary>
    internal virtual double Natural(RenderContext c, double width) => width;

    internal virtual void Inherit(TextStyle style) { }

    internal virtual IEnumerable<Slice> Slices(RenderContext c, double width)
    {
        var h = Height(c, width);
        yield return new Slice(h, (x, y) => Draw(c, x, y, width, h));
    }
}

/// <summary>A container slot: holds one child and at most the decoration one fluent call set.</summary>
internal sealed class Box : Element, ITableCellContainer
{
    internal Element? Child;
    internal (double L, double T, double R, double B) Pad;
    internal (double L, double T, double R, double B)? Border;
    internal string? Background, BorderColor;
    internal double? AlignX, AlignY, FixedWidth;
    internal float Angle;
    internal TextStyle? Style;
    internal int Span = 1;

    private bool Plain => Pad == default && Border is null && Background is null && AlignX is null
        && AlignY is null && FixedWidth is null && Angle == 0;

    private double Outer(double w) => Math.Min(w, FixedWidth ?? w);

    private double Inner(double w) => Math.Max(0, Outer(w) - Pad.L - Pad.R);

    internal override void Inherit(TextStyle style) => Child?.Inherit(Style is null ? style : style.With(Style));

    internal override double Natural(RenderContext c, double w) =>
        FixedWidth is { } f ? Math.Min(w, f) : (Child?.Natural(c, Inner(w)) ?? 0) + Pad.L + Pad.R;

    private double ChildWidth(RenderContext c, double inner) =>
        AlignX is null || Child is null ? inner : Math.Min(inner, Child.Natural(c, inner));

    internal override double Height(RenderContext c, double w) =>
        Pad.T + Pad.B + (Child?.Height(c, ChildWidth(c, Inner(w))) ?? 0);

    internal override void Draw(RenderContext c, double x, double y, double w, double h)
    {
        var ow = Outer(w);
        if (Background is not null)
        {
            c.G.DrawRectangle(new XSolidBrush(RenderContext.Color(Background)), x, y, ow, h);
        }
        if (Child is not null)
        {
            double iw = Inner(w), ih = Math.Max(0, h - Pad.T - Pad.B);
            double cw = ChildWidth(c, iw), cx = x + Pad.L + (iw - cw) * (AlignX ?? 0);
            double ch = AlignY is null ? ih : Child.Height(c, cw), cy = y + Pad.T + (ih - ch) * (AlignY ?? 0);
            if (Angle != 0)
            {
                var state = c.G.Save();
                c.G.RotateAtTransform(Angle, new XPoint(cx + cw / 2, cy + ch / 2));
                Child.Draw(c, cx, cy, cw, ch);
                c.G.Restore(state);
            }
            else
            {
                Child.Draw(c, cx, cy, cw, ch);
            }
        }
        if (Border is { } b)
        {
            var color = RenderContext.Color(BorderColor ?? "#000000");
            if (b.T > 0) { c.G.DrawLine(new XPen(color, b.T), x, y, x + ow, y); }
            if (b.B > 0) { c.G.DrawLine(new XPen(color, b.B), x, y + h, x + ow, y + h); }
            if (b.L > 0) { c.G.DrawLine(new XPen(color, b.L), x, y, x, y + h); }
            if (b.R > 0) { c.G.DrawLine(new XPen(color, b.R), x + ow, y, x + ow, y + h); }
        }
    }

    /// <summary>
    /// Only a box with no padding, border, background, alignment, fixed width or rotation passes
    /// its child's slices through. Any decorated box is drawn as one unbreakable slice, so its
    /// content cannot continue on the next page. QuestPDF's padding, border and background
    /// containers, by contrast, let their content page.
    /// </summary>
    internal override IEnumerable<Slice> Slices(RenderContext c, double w) =>
        Plain && Child is not null ? Child.Slices(c, w) : base.Slices(c, w);
}

internal sealed class ColumnElement : Element
{
    internal readonly List<Box> Items = [];
    internal double Spacing;

    internal override void Inherit(TextStyle style) => Items.ForEach(i => i.Inherit(style));

    internal override double Natural(RenderContext c, double w) => Items.Count == 0 ? 0 : Items.Max(i => i.Natural(c, w));

    internal override double Height(RenderContext c, double w) =>
        Items.Sum(i => i.Height(c, w)) + Spacing * Math.Max(0, Items.Count - 1);

    internal override void Draw(RenderContext c, double x, double y, double w, double h)
    {
        foreach (var item in Items)
        {
            var ih = item.Height(c, w);
            item.Draw(c, x, y, w, ih);
            y += ih + Spacing;
        }
    }

    internal override IEnumerable<Slice> Slices(RenderContext c, double w)
    {
        for (var i = 0; i < Items.Count; i++)
        {
            var first = true;
            foreach (var slice in Items[i].Slices(c, w))
            {
                yield return first && i > 0 ? slice with { Gap = slice.Gap + Spacing } : slice;
                first = false;
            }
        }
    }
}

internal sealed class RowElement : Element
{
    internal readonly List<(Box Box, double Size, bool Constant)> Items = [];

    private IEnumerable<(Box Box, double X, double W)> Place(double w)
    {
        var fixedWidth = Items.Where(i => i.Constant).Sum(i => i.Size);
        var shares = Items.Where(i => !i.Constant).Sum(i => i.Size);
        double x = 0;
        foreach (var (box, size, constant) in Items)
        {
            var iw = constant ? size : Math.Max(0, w - fixedWidth) * size / shares;
            yield return (box, x, iw);
            x += iw;
        }
    }

    internal override void Inherit(TextStyle style) => Items.ForEach(i => i.Box.Inherit(style));

    internal override double Height(RenderContext c, double w) => Place(w).Select(p => p.Box.Height(c, p.W)).DefaultIfEmpty().Max();

    internal override void Draw(RenderContext c, double x, double y, double w, double h)
    {
        foreach (var (box, ix, iw) in Place(w))
        {
            box.Draw(c, x + ix, y, iw, h);
        }
    }
}

internal sealed class TableElement : Element
{
    internal readonly List<(double Size, bool Constant)> Columns = [];
    internal readonly List<Box> HeaderCells = [], Cells = [];

    /// <summary>Places cells left to right, starting a new row when a cell's span does not fit.</summary>
    private List<List<(Box Cell, int Col)>> Rows(List<Box> cells)
    {
        var rows = new List<List<(Box, int)>>();
        var row = new List<(Box, int)>();
        var col = 0;
        foreach (var cell in cells)
        {
            var span = Math.Min(cell.Span, Columns.Count);
            if (col + span > Columns.Count) { rows.Add(row); row = []; col = 0; }
            row.Add((cell, col));
            col += span;
        }
        if (row.Count > 0) { rows.Add(row); }
        return rows;
    }

    private Slice RowSlice(RenderContext c, List<(Box Cell, int Col)> row, double[] edges, Slice[]? header)
    {
        var cells = row.Select(r => (r.Cell, X: edges[r.Col], W: edges[Math.Min(r.Col + r.Cell.Span, Columns.Count)] - edges[r.Col])).ToList();
        var h = cells.Max(r => r.Cell.Height(c, r.W));
        return new Slice(h, (x, y) => cells.ForEach(r => r.Cell.Draw(c, x + r.X, y, r.W, h)), 0, header);
    }

    internal override void Inherit(TextStyle style)
    {
        HeaderCells.ForEach(i => i.Inherit(style));
        Cells.ForEach(i => i.Inherit(style));
    }

    internal override IEnumerable<Slice> Slices(RenderContext c, double w)
    {
        var fixedWidth = Columns.Where(i => i.Constant).Sum(i => i.Size);
        var shares = Columns.Where(i => !i.Constant).Sum(i => i.Size);
        var edges = new double[Columns.Count + 1];
        for (var i = 0; i < Columns.Count; i++)
        {
            var (size, constant) = Columns[i];
            edges[i + 1] = edges[i] + (constant ? size : Math.Max(0, w - fixedWidth) * size / shares);
        }
        var header = Rows(HeaderCells).Select(r => RowSlice(c, r, edges, null)).ToArray();
        foreach (var slice in header) { yield return slice; }
        foreach (var row in Rows(Cells)) { yield return RowSlice(c, row, edges, header.Length > 0 ? header : null); }
    }

    internal override double Height(RenderContext c, double w) => Slices(c, w).Sum(s => s.Height);

    internal override void Draw(RenderContext c, double x, double y, double w, double h)
    {
        foreach (var slice in Slices(c, w))
        {
            slice.Draw(x, y);
            y += slice.Height;
        }
    }
}

internal enum SpanKind { Text, PageNumber, TotalPages }

/// <summary>Spans of styled text, wrapped at word boundaries (inside a word when it alone is too wide).</summary>
internal sealed class TextElement : Element
{
    private readonly List<(string Text, SpanKind Kind, TextStyle Style)> _spans = [];
    private TextStyle _base = new();

    private sealed record Line(List<(string Text, TextStyle Style, double X)> Runs, double Width, double Size);

    internal TextStyle Add(string text, SpanKind kind)
    {
        var style = new TextStyle();
        _spans.Add((text.ReplaceLineEndings(" "), kind, style));
        return style;
    }

    internal override void Inherit(TextStyle style) => _base = style;

    private List<Line> Layout(RenderContext c, double w)
    {
        var lines = new List<Line>();
        var runs = new List<(string Text, TextStyle Style, double X)>();
        double x = 0, width = 0, size = 0;
        void Break()
        {
            lines.Add(new Line(runs, width, size));
            runs = [];
            x = width = size = 0;
        }
        void Put(string text, TextStyle style)
        {
            runs.Add((text, style, x));
            width = x + c.Measure(text.TrimEnd(), style);
            x += c.Measure(text, style);
            size = Math.Max(size, style.Size ?? 12);
        }
        foreach (var (text, kind, own) in _spans)
        {
            var style = _base.With(own);
            var content = kind switch { SpanKind.PageNumber => $"{c.Page}", SpanKind.TotalPages => $"{c.Total}", _ => text };
            var start = 0;
            while (start < content.Length)
            {
                var end = content.IndexOf(' ', start);
                var word = end < 0 ? content[start..] : content[start..(end + 1)];
                start += word.Length;
                var ww = c.Measure(word.TrimEnd(), style);
                if (runs.Count > 0 && x + ww > w) { Break(); }
                if (ww <= w) { Put(word, style); continue; }
                var chunk = "";
                foreach (var ch in word)
                {
                    if (chunk.Length + runs.Count > 0 && x + c.Measure(chunk + ch, style) > w)
                    {
                        if (chunk.Length > 0) { Put(chunk, style); }
                        Break();
                        chunk = "";
                    }
                    chunk += ch;
                }
                Put(chunk, style);
            }
            size = Math.Max(size, style.Size ?? 12);
        }
        Break();
        return lines;
    }

    private static double LineHeight(Line line) => line.Size * 1.2;

    internal override double Natural(RenderContext c, double w) => Layout(c, w).Max(l => l.Width);

    /// <summary>
    /// Because TextElement does not override Slices, the whole text is one slice. A paragraph
    /// taller than the room left moves to the next page whole and is never split, whereas QuestPDF
    /// breaks text across pages line by line.
    /// </summary>
    internal override double Height(RenderContext c, double w) => Layout(c, w).Sum(LineHeight);

    internal override void Draw(RenderContext c, double x, double y, double w, double h)
    {
        foreach (var line in Layout(c, w))
        {
            foreach (var (text, style, rx) in line.Runs)
            {
                var brush = new XSolidBrush(RenderContext.Color(style.Color ?? "#000000"));
                c.G.DrawString(text, c.Font(style), brush, x + rx, y + line.Size * 0.95, XStringFormats.BaseLineLeft);
            }
            y += LineHeight(line);
        }
    }
}

internal sealed class LineElement(double thickness) : Element
{
    internal string Color = "#000000";

    internal override double Height(RenderContext c, double w) => thickness;

    internal override void Draw(RenderContext c, double x, double y, double w, double h) =>
        c.G.DrawLine(new XPen(RenderContext.Color(Color), thickness), x, y + thickness / 2, x + w, y + thickness / 2);
}

internal sealed class ImageElement(byte[] png) : Element
{
    private XImage? _image;

    private XImage Image() => _image ??= XImage.FromStream(new MemoryStream(PngDecoder.ToBmp(png)));

    internal override double Height(RenderContext c, double w) => w * Image().PixelHeight / Image().PixelWidth;

    internal override void Draw(RenderContext c, double x, double y, double w, double h) =>
        c.G.DrawImage(Image(), x, y, w, Height(c, w));
}
