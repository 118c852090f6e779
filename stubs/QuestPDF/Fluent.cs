/*
 * Stand-in for the QuestPDF layout library, written for this project: the fluent descriptors and
 * extension methods through which QuestPdfDocumentService describes its pages. Each call fills a
 * slot (a Box) with a layout element or wraps it in a decorating Box; PdfRenderer lays the tree
 * out and draws it when GeneratePdf runs.
 */
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class Document : IDocument, IDocumentContainer
{
    private readonly Action<IDocumentContainer> _handler;
    internal readonly List<PageDescriptor> Pages = [];

    private Document(Action<IDocumentContainer> handler) => _handler = handler;

    public static Document Create(Action<IDocumentContainer> handler) => new(handler);

    /// <summary>Runs the layout lambdas, as QuestPDF does, only when the PDF is generated.</summary>
    internal IReadOnlyList<PageDescriptor> Describe()
    {
        Pages.Clear();
        _handler(this);
        return Pages;
    }
}

public static class DocumentExtensions
{
    public static IDocumentContainer Page(this IDocumentContainer container, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((Document)container).Pages.Add(page);
        return container;
    }

    public static byte[] GeneratePdf(this IDocument document) => PdfRenderer.Render(((Document)document).Describe());
}

public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.A4;
    internal float MarginSize;
    internal TextStyle Style = new();
    internal readonly Box HeaderSlot = new(), ContentSlot = new(), FooterSlot = new(), ForegroundSlot = new();

    public void Size(PageSize size) => PageSize = size;

    public void Margin(float value) => MarginSize = value;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(new TextStyle());

    public IContainer Header() => HeaderSlot;

    public IContainer Content() => ContentSlot;

    public IContainer Footer() => FooterSlot;

    /// <summary>Drawn over the content area after everything else on each page.</summary>
    public IContainer Foreground() => ForegroundSlot;
}

public sealed class ColumnDescriptor
{
    internal readonly ColumnElement Element = new();

    public void Spacing(float value) => Element.Spacing = value;

    public IContainer Item()
    {
        var item = new Box();
        Element.Items.Add(item);
        return item;
    }
}

public sealed class RowDescriptor
{
    internal readonly RowElement Element = new();

    public IContainer RelativeItem(float size = 1) => Add(size, false);

    public IContainer ConstantItem(float size) => Add(size, true);

    private Box Add(float size, bool constant)
    {
        var item = new Box();
        Element.Items.Add((item, size, constant));
        return item;
    }
}

public interface ITableCellContainer : IContainer;

public sealed class TableDescriptor
{
    internal readonly TableElement Element = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new(Element));

    /// <summary>Header cells, repeated at the top of every page the table continues on.</summary>
    public void Header(Action<TableCellDescriptor> handler) => handler(new(Element.HeaderCells));

    public ITableCellContainer Cell() => TableCellDescriptor.Add(Element.Cells);
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly TableElement _table;

    internal TableColumnsDefinitionDescriptor(TableElement table) => _table = table;

    public void RelativeColumn(float width = 1) => _table.Columns.Add((width, false));

    public void ConstantColumn(float width) => _table.Columns.Add((width, true));
}

public sealed class TableCellDescriptor
{
    private readonly List<Box> _cells;

    internal TableCellDescriptor(List<Box> cells) => _cells = cells;

    public ITableCellContainer Cell() => Add(_cells);

    internal static Box Add(List<Box> cells)
    {
        var cell = new Box();
        cells.Add(cell);
        return cell;
    }
}

public class TextSpanDescriptor
{
    internal readonly TextStyle Style;

    internal TextSpanDescriptor(TextStyle style) => Style = style;
}

public sealed class TextBlockDescriptor : TextSpanDescriptor
{
    internal TextBlockDescriptor(TextStyle style) : base(style) { }
}

public sealed class TextPageNumberDescriptor : TextSpanDescriptor
{
    internal TextPageNumberDescriptor(TextStyle style) : base(style) { }
}

public sealed class TextDescriptor
{
    private readonly TextElement _text;

    internal TextDescriptor(TextElement text) => _text = text;

    public TextSpanDescriptor Span(string? text) => new(_text.Add(text ?? "", SpanKind.Text));

    public TextPageNumberDescriptor CurrentPageNumber() => new(_text.Add("", SpanKind.PageNumber));

    public TextPageNumberDescriptor TotalPages() => new(_text.Add("", SpanKind.TotalPages));
}

public sealed class LineDescriptor
{
    private readonly LineElement _line;

    internal LineDescriptor(LineElement line) => _line = line;

    public LineDescriptor LineColor(string color)
    {
        _line.Color = color;
        return this;
    }
}

/// <summary>
/// This stub's descriptor has no methods, so an image's fit cannot be changed. In QuestPDF,
/// ImageDescriptor offers FitWidth, FitHeight, FitArea and similar choices.
/// </summary>
public sealed class ImageDescriptor
{
    internal ImageDescriptor() { }
}

public static class ContainerExtensions
{
    /// <summary>
    /// A second call on the same container silently replaces the child the first call set. QuestPDF
    /// instead throws a DocumentComposeException when a single-child container already holds
    /// content.
    /// </summary>
    private static T Fill<T>(IContainer container, T element) where T : Element
    {
        ((Box)container).Child = element;
        return element;
    }

    private static Box Wrap(IContainer container, Action<Box> set)
    {
        var box = Fill(container, new Box());
        set(box);
        return box;
    }

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var column = new ColumnDescriptor();
        handler(column);
        Fill(container, column.Element);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var row = new RowDescriptor();
        handler(row);
        Fill(container, row.Element);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var table = new TableDescriptor();
        handler(table);
        Fill(container, table.Element);
    }

    public static TextBlockDescriptor Text(this IContainer container, string? text) =>
        new(Fill(container, new TextElement()).Add(text ?? "", SpanKind.Text));

    public static void Text(this IContainer container, Action<TextDescriptor> handler) =>
        handler(new TextDescriptor(Fill(container, new TextElement())));

    public static IContainer AlignRight(this IContainer container) => Wrap(container, b => b.AlignX = 1);

    public static IContainer AlignCenter(this IContainer container) => Wrap(container, b => b.AlignX = 0.5);

    public static IContainer AlignMiddle(this IContainer container) => Wrap(container, b => b.AlignY = 0.5);

    /// <summary>Turns the content by the angle in degrees about its centre.</summary>
    public static IContainer Rotate(this IContainer container, float angle) => Wrap(container, b => b.Angle = angle);

    public static IContainer Padding(this IContainer container, float value) =>
        Wrap(container, b => b.Pad = (value, value, value, value));

    public static IContainer PaddingTop(this IContainer container, float value) =>
        Wrap(container, b => b.Pad = (0, value, 0, 0));

    public static IContainer PaddingVertical(this IContainer container, float value) =>
        Wrap(container, b => b.Pad = (0, value, 0, value));

    public static IContainer PaddingHorizontal(this IContainer container, float value) =>
        Wrap(container, b => b.Pad = (value, 0, value, 0));

    public static IContainer Background(this IContainer container, string color) =>
        Wrap(container, b => b.Background = color);

    public static IContainer Border(this IContainer container, float width) =>
        Wrap(container, b => b.Border = (width, width, width, width));

    public static IContainer BorderBottom(this IContainer container, float width) =>
        Wrap(container, b => b.Border = (0, 0, 0, width));

    /// <summary>Colours the border that the call before it set.</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        var box = (Box)container;
        box.BorderColor = color;
        return box;
    }

    public static IContainer Width(this IContainer container, float width) => Wrap(container, b => b.FixedWidth = width);

    public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> handler) =>
        Wrap(container, b => b.Style = handler(new TextStyle()));

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static LineDescriptor LineHorizontal(this IContainer container, float thickness) =>
        new(Fill(container, new LineElement(thickness)));

    /// <summary>Draws the PNG image at the full width it is given, keeping its aspect ratio.</summary>
    public static ImageDescriptor Image(this IContainer container, byte[] png)
    {
        Fill(container, new ImageElement(png));
        return new ImageDescriptor();
    }

    public static ITableCellContainer ColumnSpan(this ITableCellContainer container, uint columns)
    {
        ((Box)container).Span = (int)columns;
        return container;
    }
}

public static class TextExtensions
{
    public static T FontSize<T>(this T descriptor, float size) where T : TextSpanDescriptor
    {
        descriptor.Style.Size = size;
        return descriptor;
    }

    /// <summary>Takes "#RRGGBB" or, with transparency, "#AARRGGBB".</summary>
    public static T FontColor<T>(this T descriptor, string color) where T : TextSpanDescriptor
    {
        descriptor.Style.Color = color;
        return descriptor;
    }

    public static T Bold<T>(this T descriptor) where T : TextSpanDescriptor
    {
        descriptor.Style.Bold = true;
        return descriptor;
    }

    public static TextStyle FontSize(this TextStyle style, float size)
    {
        var copy = style.Copy();
        copy.Size = size;
        return copy;
    }

    public static TextStyle FontFamily(this TextStyle style, params string[] families)
    {
        var copy = style.Copy();
        copy.Families = families;
        return copy;
    }
}
