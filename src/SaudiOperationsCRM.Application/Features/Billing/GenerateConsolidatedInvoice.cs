/*
 * Generate and preview requests for a customer's consolidated invoice, each gated by a permission,
 * plus validators that check the customer id and period order; only generation caps the period
 * length.
 */
using FluentValidation;
using SaudiOperationsCRM.Application.Behaviors;
using SaudiOperationsCRM.Application.Messaging;

namespace SaudiOperationsCRM.Application.Features.Billing;

[RequirePermission("Billing.Generate")]
public sealed record GenerateConsolidatedInvoiceCommand(
    int CustomerId,
    DateOnly PeriodStart,
    DateOnly PeriodEnd,
    int? BillingPeriodId = null,
    DateOnly? InvoiceDate = null,
    string? Notes = null) : ITransactionalCommand<InvoiceDetailDto>;

[RequirePermission("Billing.View")]
public sealed record PreviewConsolidatedInvoiceQuery(
    int CustomerId,
    DateOnly PeriodStart,
    DateOnly PeriodEnd) : IQuery<InvoiceDetailDto>;

public sealed class GenerateConsolidatedInvoiceValidator : AbstractValidator<GenerateConsolidatedInvoiceCommand>
{
    public GenerateConsolidatedInvoiceValidator()
    {
        RuleFor(x => x.CustomerId).GreaterThan(0);
        RuleFor(x => x.PeriodEnd).GreaterThanOrEqualTo(x => x.PeriodStart)
            .WithMessage("Period end must be on or after period start.");
        // Compares the day-number difference, so an end 366 days after the start passes and 367
        // fails; a reversed period gives a negative difference and passes here, leaving it to the
        // rule above.
        RuleFor(x => x).Must(x => x.PeriodEnd.DayNumber - x.PeriodStart.DayNumber <= 366)
            .WithMessage("Billing period cannot exceed one year.");
    }
}

public sealed class PreviewConsolidatedInvoiceValidator : AbstractValidator<PreviewConsolidatedInvoiceQuery>
{
    public PreviewConsolidatedInvoiceValidator()
    {
        RuleFor(x => x.CustomerId).GreaterThan(0);
        // Unlike generation, a preview has no limit on period length.
        RuleFor(x => x.PeriodEnd).GreaterThanOrEqualTo(x => x.PeriodStart);
    }
}
