/*
 * Serves the e-invoicing pages: reads go through IZatcaQueries for the overview and the stored
 * XML, while resubmission is sent as a command through IDispatcher.
 */
using Microsoft.AspNetCore.Mvc;
using SaudiOperationsCRM.Application.Features.Zatca;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Infrastructure.Hosting;

namespace SaudiOperationsCRM.Web.Controllers;

/// <summary>ZATCA e-invoicing dashboard — status, XML, resubmit.</summary>
[HasPermission("Zatca.View")]
public sealed class ZatcaController(IZatcaQueries queries, IDispatcher dispatcher) : AppController
{
    public async Task<IActionResult> Index(CancellationToken ct)
        => View(await queries.OverviewAsync(ct));

    public async Task<IActionResult> Xml(int id, CancellationToken ct)
    {
        var xml = await queries.GetXmlAsync(id, ct);
        // A null XML for the id gives 404; otherwise the string is encoded as UTF-8 bytes and
        // returned as a file named after the id, so id 42 gives zatca-42.xml.
        return xml is null ? NotFound() : File(System.Text.Encoding.UTF8.GetBytes(xml), "application/xml", $"zatca-{id}.xml");
    }

    [HttpPost]
    [HasPermission("Zatca.Manage")]
    public async Task<IActionResult> Resubmit(ZatcaDocumentType documentType, int documentId, CancellationToken ct)
    {
        var result = await dispatcher.SendAsync(new ResubmitZatcaCommand(documentType, documentId), ct);
        return Done($"Resubmission result: {result}.", nameof(Index));
    }
}
