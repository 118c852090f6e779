/*
 * Sends a document to the e-invoicing service, and for invoices records the returned status on the
 * invoice before saving. Only holders of the Zatca.Manage permission may run it. The service
 * result is known before the invoice is loaded, so a missing invoice fails only after processing
 * has already happened.
 */
using SaudiOperationsCRM.Application.Behaviors;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Zatca;

[RequirePermission("Zatca.Manage")]
public sealed record ResubmitZatcaCommand(ZatcaDocumentType DocumentType, int DocumentId) : ITransactionalCommand<ZatcaStatus>;

public sealed class ResubmitZatcaHandler : ICommandHandler<ResubmitZatcaCommand, ZatcaStatus>
{
    private readonly IApplicationDbContext _db;
    private readonly IZatcaInvoiceService _zatca;
    public ResubmitZatcaHandler(IApplicationDbContext db, IZatcaInvoiceService zatca) { _db = db; _zatca = zatca; }

    public async Task<ZatcaStatus> HandleAsync(ResubmitZatcaCommand cmd, CancellationToken ct)
    {
        var status = await _zatca.ProcessAsync(cmd.DocumentType, cmd.DocumentId, ct);

        if (cmd.DocumentType == ZatcaDocumentType.Invoice)
        {
            // FindAsync takes the key as an object array; if no invoice matches, NotFoundException
            // stops the handler before saving.
            var invoice = await _db.Invoices.FindAsync(new object[] { cmd.DocumentId }, ct)
                          ?? throw new NotFoundException(nameof(Invoice), cmd.DocumentId);
            // A NotSubmitted result gets a note naming the service's Mode; any other status is
            // written out by its enum name.
            invoice.SetZatcaStatus(status, status == ZatcaStatus.NotSubmitted
                ? $"Not submitted to ZATCA for clearance/reporting (integration mode: {_zatca.Mode})."
                : $"ZATCA status: {status}.");
        }

        await _db.SaveChangesAsync(ct);
        return status;
    }
}
