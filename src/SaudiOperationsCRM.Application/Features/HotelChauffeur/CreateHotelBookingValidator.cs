/*
 * Checks a booking request's hotel id and its guest and transfer lists, then checks each guest and
 * transfer on its own, and reports failures from every rule together.
 */
using FluentValidation;

namespace SaudiOperationsCRM.Application.Features.HotelChauffeur;

public sealed class CreateHotelBookingValidator : AbstractValidator<CreateHotelBookingRequest>
{
    public CreateHotelBookingValidator()
    {
        RuleFor(x => x.HotelId).GreaterThan(0);
        RuleFor(x => x.Guests).NotEmpty();
        RuleFor(x => x.Transfers).NotEmpty();
        RuleForEach(x => x.Guests).ChildRules(g => g.RuleFor(y => y.FullName).NotEmpty());
        RuleForEach(x => x.Transfers).ChildRules(t =>
        {
            // GreaterThan(0) also rejects zero, so a transfer priced 0 fails.
            t.RuleFor(y => y.Price).GreaterThan(0);
            t.RuleFor(y => y.PickupLocation).NotEmpty();
            t.RuleFor(y => y.DropoffLocation).NotEmpty();
        });
    }
}
