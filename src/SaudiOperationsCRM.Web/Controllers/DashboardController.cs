/*
 * Shows the operations dashboard to holders of Operations.View. The query-string filter goes to
 * the dashboard queries, and the result, the filter and a customer lookup are handed to the view
 * together.
 */
using Microsoft.AspNetCore.Mvc;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Dashboard;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Web.Models;

namespace SaudiOperationsCRM.Web.Controllers;

[HasPermission("Operations.View")]
public sealed class DashboardController : AppController
{
    private readonly IDashboardQueries _dashboard;
    private readonly ICustomerService _customers;

    public DashboardController(IDashboardQueries dashboard, ICustomerService customers)
    {
        _dashboard = dashboard;
        _customers = customers;
    }

    public async Task<IActionResult> Index([FromQuery] DashboardFilter filter, CancellationToken ct)
    {
        var data = await _dashboard.GetAsync(filter, ct);
        // activeOnly: false makes the lookup include inactive customers as well as active ones.
        var customers = await _customers.LookupAsync(activeOnly: false, ct);
        return View(new DashboardViewModel(data, filter, customers));
    }
}
