/*
 * Holds one page of items with its paging figures; TotalPages rounds up, so 45 rows at 20 per page
 * gives 3.
 */
namespace SaudiOperationsCRM.Application.Common;

public sealed record PagedResult<T>(IReadOnlyList<T> Items, int TotalCount, int Page, int PageSize)
{
    public int TotalPages => PageSize == 0 ? 0 : (int)Math.Ceiling(TotalCount / (double)PageSize);
}
