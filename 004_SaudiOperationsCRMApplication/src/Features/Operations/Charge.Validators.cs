/*
 * Rejects charge input whose fields are missing, too long, out of range, or discounted beyond the
 * charge.
 */
using FluentValidation;

namespace SaudiOperationsCRM.Application.Features.Operations;

public sealed class ChargeRequestValidator : AbstractValidator<ChargeRequest>
{
    public ChargeRequestValidator()
    {
        RuleFor(x => x.ChargeType).NotEmpty().MaximumLength(30);
        RuleFor(x => x.Description).NotEmpty().MaximumLength(300);
        RuleFor(x => x.Quantity).GreaterThan(0);
        RuleFor(x => x.UnitPrice).GreaterThanOrEqualTo(0);
        // The discount's upper bound is the unrounded Quantity * UnitPrice, while ToDto rounds
        // that product before subtracting the discount.
        RuleFor(x => x.DiscountAmount).GreaterThanOrEqualTo(0)
            .LessThanOrEqualTo(x => x.Quantity * x.UnitPrice)
            .WithMessage("Discount cannot exceed the charge amount.");
    }
}
