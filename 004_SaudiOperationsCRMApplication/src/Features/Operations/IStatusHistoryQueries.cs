/*
 * Reads one item's status history, addressed by a sourceType string plus an id, as a list of
 * from/to transitions with who made each change and when.
 */
namespace SaudiOperationsCRM.Application.Features.Operations;

/// <summary>
/// Unified status history across all four service families, for the tracker page.
/// </summary>
public sealed record StatusHistoryDto(string Division, string FromStatus, string ToStatus, string Comment, string ChangedBy, DateTime ChangedAt);

public interface IStatusHistoryQueries
{
    Task<IReadOnlyList<StatusHistoryDto>> GetAsync(string sourceType, int sourceId, CancellationToken ct = default);
}
