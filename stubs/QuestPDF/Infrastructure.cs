/*
 * Stand-in for the QuestPDF layout library, written for this project: the licence kind, the
 * container and document interfaces the fluent API hands out, and the text style that page and
 * container defaults carry.
 */
namespace QuestPDF.Infrastructure;

public enum LicenseType
{
    Community
}

/// <summary>A slot that one layout element fills.</summary>
public interface IContainer;

public interface IDocumentContainer;

public interface IDocument;

/// <summary>Text style; unset parts are inherited from the enclosing default style.</summary>
public sealed class TextStyle
{
    internal float? Size;
    internal string? Color;
    internal bool? Bold;
    internal string[]? Families;

    internal TextStyle Copy() => (TextStyle)MemberwiseClone();

    /// <summary>This style with every part that <paramref name="over"/> sets taken from it.</summary>
    internal TextStyle With(TextStyle over) => new()
    {
        Size = over.Size ?? Size,
        Color = over.Color ?? Color,
        Bold = over.Bold ?? Bold,
        Families = over.Families ?? Families
    };
}
