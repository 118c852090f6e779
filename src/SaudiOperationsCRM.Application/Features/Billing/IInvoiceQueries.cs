/*
 * Read-only invoice contract: filtered paged summaries, one invoice's detail, and its PDF.
 */
using SaudiOperationsCRM.Application.Common;

namespace SaudiOperationsCRM.Application.Features.Billing;

/// <summary>
/// Read side of billing.
/// </summary>
public interface IInvoiceQueries
{
    Task<PagedResult<InvoiceSummaryDto>> ListAsync(InvoiceFilter filter, CancellationToken ct = default);
    Task<InvoiceDetailDto> GetAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// Returns the PDF bytes with a file name for the download.
    /// </summary>
    Task<(byte[] Content, string FileName)> GetPdfAsync(int id, CancellationToken ct = default);
}
