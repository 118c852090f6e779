/*
 * Rejects charge input whose fields are missing, too long, out of range, or discounted beyond the
 * charge.
 */
using FluentValidation;
using SaudiOperationsCRM.Domain.Common;

namespace SaudiOperationsCRM.Application.Features.Operations;

public sealed class ChargeRequestValidator : AbstractValidator<ChargeRequest>
{
    public ChargeRequestValidator()
    {
        RuleFor(x => x.ChargeType).NotEmpty().MaximumLength(30);
        RuleFor(x => x.Description).NotEmpty().MaximumLength(300);
        RuleFor(x => x.Quantity).GreaterThan(0);
        RuleFor(x => x.UnitPrice).GreaterThanOrEqualTo(0);
        // The discount's upper bound is Quantity * UnitPrice rounded as ToDto rounds it before
        // subtracting the discount, so the net amount is never negative.
        RuleFor(x => x.DiscountAmount).GreaterThanOrEqualTo(0)
            .LessThanOrEqualTo(x => FinancialRounding.Round(x.Quantity * x.UnitPrice))
            .WithMessage("Discount cannot exceed the charge amount.");
    }
}
