using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Reports;

/// <summary>A report request over a date range.</summary>
public sealed record ReportRequest(ReportType Type, DateOnly From, DateOnly To, int? CustomerId = null);

/// <summary>One rendered report table. <see cref="NumericColumns"/> marks which result
/// columns hold amounts.</summary>
public sealed record ReportTable(
    string Title,
    string Subtitle,
    IReadOnlyList<string> Headers,
    IReadOnlyList<object[]> Rows,
    IReadOnlyList<bool> NumericColumns,
    string? Note = null)
{
    /// <summary>Formats a cell for display: amounts → 2-decimal, dates → dd/MM/yyyy.</summary>
    public string[] FormatRow(object[] row)
        => row.Select(v => v switch
        {
            decimal d => d.ToString("N2"),
            DateOnly d => d.ToString("dd/MM/yyyy"),
            DateTime d => d.ToString("dd/MM/yyyy HH:mm"),
            null => "",
            var other => other.ToString() ?? ""
        }).ToArray();
}
