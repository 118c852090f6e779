/*
 * Carries paging and search input, with bounded values for queries to use.
 */
namespace SaudiOperationsCRM.Application.Common;

public record PageRequest(int Page = 1, int PageSize = 20, string? Search = null)
{
    public int SafePage => Math.Max(1, Page);
    /// <summary>
    /// PageSize 500 becomes 200, and 0 becomes 1.
    /// </summary>
    public int SafePageSize => Math.Clamp(PageSize, 1, 200);
}
