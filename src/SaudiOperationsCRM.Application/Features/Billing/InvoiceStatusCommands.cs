/*
 * Declares the submit and approve invoice commands, each guarded by its own permission.
 */
using SaudiOperationsCRM.Application.Behaviors;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;

namespace SaudiOperationsCRM.Application.Features.Billing;

[RequirePermission("Billing.Generate")]
public sealed record SubmitInvoiceCommand(int InvoiceId) : ITransactionalCommand<InvoiceSummaryDto>;

/// <summary>
/// Submitting needs only Billing.Generate, so approval stays a separate grant.
/// </summary>
[RequirePermission("Billing.Approve")]
public sealed record ApproveInvoiceCommand(int InvoiceId) : ITransactionalCommand<InvoiceSummaryDto>;
