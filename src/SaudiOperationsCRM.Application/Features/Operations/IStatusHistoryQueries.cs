/*
 * Reads one item's status history, addressed by a sourceType string plus an id, as a list of
 * from/to transitions with who made each change and when.
 */
namespace SaudiOperationsCRM.Application.Features.Operations;

public interface IStatusHistoryQueries
{
    Task<IReadOnlyList<StatusHistoryDto>> GetAsync(string sourceType, int sourceId, CancellationToken ct = default);
}
