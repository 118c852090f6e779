/*
 * Records for spreading a receipt over invoices, as input and result.
 */
namespace SaudiOperationsCRM.Application.Features.Payments;

public sealed record AllocationInput(int InvoiceId, decimal Amount);
public sealed record ReceiptAllocationDto(string InvoiceNumber, decimal Amount, decimal InvoiceBalanceAfter);
