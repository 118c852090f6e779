/*
 * Immutable note record with text, optional author and creation time.
 */
namespace SaudiOperationsCRM.Application.Features.Customers;

public sealed record NoteDto(
    int Id,
    string Text,
    string? Author,
    DateTime CreatedAt);
