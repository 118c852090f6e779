/*
 * ZATCA supervision reads. One overview call returns the mode, the enabled flag, counts per
 * outcome, recent invoices and certificates. A second call returns the XML of one invoice,
 * addressed by its ZatcaInvoice id.
 */
namespace SaudiOperationsCRM.Application.Features.Zatca;

/// <summary>Supervision read-side: ZATCA e-invoicing registers and compliance indicators.</summary>
public interface IZatcaQueries
{
    Task<ZatcaOverviewDto> OverviewAsync(CancellationToken ct = default);
    Task<string?> GetXmlAsync(int zatcaInvoiceId, CancellationToken ct = default);
}
