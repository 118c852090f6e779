/*
 * Stand-in for the QuestPDF layout library, written for this project: page sizes in points and the
 * named colours the caller uses, as "#RRGGBB" strings.
 */
namespace QuestPDF.Helpers;

public sealed class PageSize(float width, float height)
{
    internal float Width { get; } = width;
    internal float Height { get; } = height;
}

public static class PageSizes
{
    public static PageSize A4 => new(595.28f, 841.89f);
}

public static class PageSizeExtensions
{
    public static PageSize Landscape(this PageSize size) => new(size.Height, size.Width);
}

public static class Colors
{
    public const string White = "#FFFFFF";

    public static class Grey
    {
        public const string Lighten1 = "#BDBDBD";
        public const string Lighten2 = "#E0E0E0";
        public const string Lighten3 = "#EEEEEE";
        public const string Darken1 = "#757575";
    }

    public static class Orange
    {
        public const string Lighten4 = "#FFE0B2";
        public const string Darken4 = "#E65100";
    }
}
