/*
 * Serves the reports catalogue, the on-screen report and its exports from one GET action. With no
 * report type it only shows the selection form. With a type it runs the report for the resolved
 * dates and optional customer. It then returns an Excel or PDF file when the format asks for one,
 * and the on-screen table otherwise. Missing dates default to year-to-date in Riyadh time.
 */
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Reports;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Web.Models;
using Microsoft.AspNetCore.Mvc;

namespace SaudiOperationsCRM.Web.Controllers;

/// <summary>Reports catalogue with on-screen view, Excel and PDF export.</summary>
[HasPermission("Reports.View")]
public sealed class ReportsController : AppController
{
    private readonly IReportService _reports;
    private readonly ICustomerService _customers;
    private readonly IExcelExporter _excel;
    private readonly IPdfDocumentService _pdf;
    private readonly IClock _clock;

    public ReportsController(
        IReportService reports, ICustomerService customers, IExcelExporter excel, IPdfDocumentService pdf, IClock clock)
    {
        _reports = reports;
        _customers = customers;
        _excel = excel;
        _pdf = pdf;
        _clock = clock;
    }

    public async Task<IActionResult> Index(
        ReportType? type, DateOnly? from, DateOnly? to, int? customerId, string? format, CancellationToken ct)
    {
        var today = _clock.TodayInRiyadh;
        // For example, if today is 20 May, the range defaults to 1 January of the same year
        // through 20 May.
        var fromDay = from ?? new DateOnly(today.Year, 1, 1);
        var toDay = to ?? today;

        ReportTable? table = null;
        if (type is { } t)
        {
            table = await _reports.RunAsync(new ReportRequest(t, fromDay, toDay, customerId), ct);
            // The format check is an exact, case-sensitive match on "xlsx" or "pdf". Any other
            // value falls through to the on-screen view with the table.
            if (format == "xlsx") return File(ReportExport.ToExcel(table, _excel), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", ReportExport.FileName(table, "xlsx"));
            if (format == "pdf") return File(ReportExport.ToPdf(table, _pdf), "application/pdf", ReportExport.FileName(table, "pdf"));
        }

        // The customer lookup runs only when the view is rendered, so exports skip it.
        var customers = await _customers.LookupAsync(false, ct);
        return View(new ReportsViewModel(type, fromDay, toDay, customerId, table, customers));
    }
}
