using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Reports;

namespace SaudiOperationsCRM.Web.Models;

/// <summary>Reports page model: query filters, the result table, and customer dropdown data.</summary>
/// <param name="Type">Selected report type (null on first visit).</param>
/// <param name="From">Period start date.</param>
/// <param name="To">Period end date.</param>
/// <param name="CustomerId">Optional customer filter.</param>
/// <param name="Table">Generated report rows.</param>
/// <param name="Customers">Customers for the filter dropdown.</param>
public sealed record ReportsViewModel(
    ReportType? Type,
    DateOnly From,
    DateOnly To,
    int? CustomerId,
    ReportTable Table,
    IReadOnlyList<LookupDto> Customers);
