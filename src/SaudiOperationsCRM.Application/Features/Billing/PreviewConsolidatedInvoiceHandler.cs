/*
 * Previews a customer's consolidated invoice by building an untracked draft, filling it with the
 * eligible transactions and mapping it to a detail DTO with no payments.
 */
using SaudiOperationsCRM.Application.Messaging;

namespace SaudiOperationsCRM.Application.Features.Billing;

public sealed class PreviewConsolidatedInvoiceHandler : ICommandHandler<PreviewConsolidatedInvoiceQuery, InvoiceDetailDto>
{
    private ConsolidatedInvoiceBuilder _builder;

    public PreviewConsolidatedInvoiceHandler(ConsolidatedInvoiceBuilder builder)
    {
        _builder = builder;
    }

    public async Task<InvoiceDetailDto> HandleAsync(PreviewConsolidatedInvoiceQuery q, CancellationToken ct)
    {
        // Passes no billing period or invoice date, a fixed PREVIEW reference and untracked reads,
        // because this handler never saves.
        var (invoice, _, company, transactions, divisions) = await _builder.BuildAsync(q.CustomerId, new Domain.ValueObjects.DateRange(q.PeriodStart, q.PeriodEnd), null, null, "PREVIEW", tracking: false, ct);
        foreach (var transaction in transactions)
        {
            // The dictionary indexer throws KeyNotFoundException if a transaction names a division
            // id that is not in the table.
            invoice.AddTransaction(transaction, divisions[transaction.BusinessDivisionId]);
        }
        return BillingMappings.ToDetail(invoice, company, Array.Empty<InvoicePaymentDto>(), null, isPreview: true);
    }
}
