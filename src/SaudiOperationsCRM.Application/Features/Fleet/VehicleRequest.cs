/*
 * Carries the fields for creating or updating a vehicle, which is tied to a category only by its
 * numeric id.
 */
namespace SaudiOperationsCRM.Application.Features.Fleet;
/// <summary>
/// The three rate overrides may be null, and this record applies no fallback to the category's
/// rates itself.
/// </summary>
public sealed record VehicleRequest(
    string PlateNumber,
    string? PlateNumberAr,
    string RegistrationNumber,
    DateOnly RegistrationExpiry,
    string Make,
    string Model,
    int Year,
    string Color,
    int VehicleCategoryId,
    decimal? DailyRateOverride,
    decimal? WeeklyRateOverride,
    decimal? MonthlyRateOverride,
    int OdometerKm,
    bool IsChauffeurFleet);
