/*
 * Immutable record of one month's revenue, split into four division amounts plus a Total and a
 * display Label.
 */
namespace SaudiOperationsCRM.Application.Features.Dashboard;

public sealed record MonthlyPointDto(
    int Year,
    int Month,
    string Label,
    decimal AutoRental,
    decimal Chauffeur,
    decimal Travel,
    decimal HotelChauffeur,
    decimal Total);
