/*
 * Turns a query into a PagedResult by running a count and then a page fetch, both using the
 * clamped values from PageRequest.
 */
using Microsoft.EntityFrameworkCore;

namespace SaudiOperationsCRM.Application.Common;

public static class QueryableExtensions
{
    /// <summary>Materialises a page and the total row count in one round trip each.</summary>
    public static async Task<PagedResult<T>> ToPagedAsync<T>(
        this IQueryable<T> query, PageRequest request, CancellationToken ct = default)
    {
        // Counts the whole query before paging, so TotalCount ignores Skip and Take.
        var total = await query.CountAsync(ct);

        // Page 3 of size 20 skips 40 rows and takes 20.
        var items = await query
            .Skip((request.SafePage - 1) * request.SafePageSize)
            .Take(request.SafePageSize)
            .ToListAsync(ct);

        return new PagedResult<T>(items, total, request.SafePage, request.SafePageSize);
    }
}
