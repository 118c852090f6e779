/*
 * Rejects malformed booking requests before creation, checking the top-level fields and then each
 * passenger and segment through nested child rules.
 */
using FluentValidation;

namespace SaudiOperationsCRM.Application.Features.Travel;

public sealed class CreateTravelValidator : AbstractValidator<CreateTravelRequest>
{
    public CreateTravelValidator()
    {
        RuleFor(x => x.CustomerId).GreaterThan(0);
        // A code such as "AB12C" passes, while "AB-12" fails the pattern, and codes of four or
        // nine characters fail the length check.
        RuleFor(x => x.Pnr).NotEmpty().Length(5, 8).Matches("^[A-Za-z0-9]+$");
        RuleFor(x => x.Passengers).NotEmpty();
        RuleFor(x => x.Segments).NotEmpty();
        RuleFor(x => x.FarePerPassenger).GreaterThan(0);
        RuleFor(x => x.ServiceFeePerPassenger).GreaterThanOrEqualTo(0);
        RuleForEach(x => x.Passengers).ChildRules(p => {
            p.RuleFor(y => y.FullName).NotEmpty();
            p.RuleFor(y => y.PassportNumber).MaximumLength(20);
        });
        RuleForEach(x => x.Segments).ChildRules(s => {
            s.RuleFor(y => y.OriginAirport).Length(3);
            s.RuleFor(y => y.DestinationAirport).Length(3);
            // Compares times within one segment only; no rule orders one segment against the next.
            s.RuleFor(y => y.ArrivalAt).GreaterThan(y => y.DepartureAt);
        });
    }
}
