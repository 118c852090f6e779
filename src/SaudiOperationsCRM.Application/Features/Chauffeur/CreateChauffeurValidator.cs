/*
 * Rejects a new chauffeur booking request when its customer, passenger, route, duration, rate or
 * discount falls outside fixed bounds.
 */
using FluentValidation;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Application.Features.Chauffeur;

public sealed class CreateChauffeurValidator : AbstractValidator<CreateChauffeurRequest>
{
    public CreateChauffeurValidator()
    {
        RuleFor(x => x.CustomerId).GreaterThan(0);
        RuleFor(x => x.PassengerName).NotEmpty().MaximumLength(150);
        // Mobile is optional: null or empty skips the format check.
        RuleFor(x => x.PassengerMobile).Must(SaudiIdentifiers.IsValidMobile)
            .WithMessage("Mobile must be +9665XXXXXXXX.")
            .When(x => !string.IsNullOrEmpty(x.PassengerMobile));
        RuleFor(x => x.PassengerCount).InclusiveBetween(1, 50);
        RuleFor(x => x.PickupLocation).NotEmpty();
        RuleFor(x => x.DropoffLocation).NotEmpty();
        // Example: 0.5 or 720 hours pass, while 0 or 721 fail.
        RuleFor(x => x.DurationHours).GreaterThan(0).LessThanOrEqualTo(720);
        RuleFor(x => x.Rate).GreaterThan(0);
        // Zero is allowed, meaning no discount.
        RuleFor(x => x.DiscountAmount).GreaterThanOrEqualTo(0);
    }
}
