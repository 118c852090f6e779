/*
 * Bundles the dashboard figures, the filter in use and the customer lookup for the dashboard view.
 */
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Dashboard;

namespace SaudiOperationsCRM.Web.Models;

public sealed record DashboardViewModel(DashboardDto Data, DashboardFilter Filter, IReadOnlyList<LookupDto> Customers);
