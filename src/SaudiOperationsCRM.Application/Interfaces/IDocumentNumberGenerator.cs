/*
 * One call that returns the next number, as a string, for a document type key.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>
/// Generates sequential, concurrency-safe document numbers (INV, CRN, DBN, RCT...) per fiscal year.
/// </summary>
public interface IDocumentNumberGenerator
{
    Task<string> NextAsync(string documentType, CancellationToken cancellationToken = default);
}
