/*
 * Declares the monthly billing command: given a year and month, it yields one result per customer
 * with an invoice reference and total, or an error.
 */
using SaudiOperationsCRM.Application.Behaviors;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Billing;

/// <summary>Outcome of the monthly sweep for one customer (or why it was skipped).</summary>
public sealed record MonthlyBillingResult(int CustomerId, string CustomerName, string? InvoiceReference, decimal GrandTotal, string? Error);

/// <summary>
/// Needs the same generate permission as cancelling.
/// </summary>
[RequirePermission("Billing.Generate")]
public sealed record GenerateMonthlyInvoicesCommand(int Year, int Month) : ICommand<IReadOnlyList<MonthlyBillingResult>>;
