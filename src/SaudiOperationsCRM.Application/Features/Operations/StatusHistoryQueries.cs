/*
 * Reads one record's status transitions as an ordered timeline, matched by source type and id.
 * Change tracking is switched off because the rows are only projected into StatusHistoryDto.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities.Operations;

namespace SaudiOperationsCRM.Application.Features.Operations;

/// <summary>One row per transition — replays as a complete timeline for any record.</summary>
public sealed class StatusHistoryQueries(IApplicationDbContext db) : IStatusHistoryQueries
{
    /// <summary>
    /// Sorting by Id rather than ChangedAt keeps a fixed order even when two transitions share a
    /// timestamp. An unmatched source returns an empty list.
    /// </summary>
    public async Task<IReadOnlyList<StatusHistoryDto>> GetAsync(
        string sourceType, int sourceId, CancellationToken ct = default) =>
        await db.ServiceStatusHistory.AsNoTracking()
            .Where(h => h.SourceType == sourceType && h.SourceId == sourceId)
            .OrderBy(h => h.Id)
            .Select(h => new StatusHistoryDto(h.FromStatus, h.ToStatus, h.ChangedAt, h.ChangedBy, h.Reason))
            .ToListAsync(ct);
}
