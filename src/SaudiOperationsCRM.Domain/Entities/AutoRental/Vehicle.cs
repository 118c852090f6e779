/*
 * Describes one fleet vehicle and resolves the rate a rental should charge for it. RateFor prefers
 * the vehicle's own negotiated override and then the loaded category's tariff, and
 * RentalBooking.Create uses that result whenever no rate is negotiated at booking time.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Domain.Entities.AutoRental;

public class Vehicle : MasterEntity, IConcurrencyAware
{
    public string PlateNumber { get; set; } = string.Empty;
    public string? PlateNumberAr { get; set; } = string.Empty;
    public string? RegistrationNumber { get; set; } = string.Empty;
    public string Make { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
    public int Year { get; set; }
    public int VehicleCategoryId { get; set; }
    public VehicleCategory VehicleCategory { get; set; } = null!;
    public string? Color { get; set; } = string.Empty;
    public VehicleStatus Status { get; set; } = VehicleStatus.Available;
    public DateOnly RegistrationExpiry { get; set; }

    // Negotiated rate overrides (null = use the category tariff)
    public decimal? DailyRateOverride { get; set; }
    public decimal? WeeklyRateOverride { get; set; }
    public decimal? MonthlyRateOverride { get; set; }

    public int CurrentOdometerKm { get; set; }
    public bool IsChauffeurFleet { get; set; }
    public bool IsDemoData { get; set; }

    /// <inheritdoc />
    public Guid ConcurrencyStamp { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Resolution order per type is override, then VehicleCategory rate, then 0. Zero also results
    /// when the category navigation is not loaded or the type is unknown; RentalBooking.Create
    /// passes the resolved rate through Guard.Positive.
    /// </summary>
    public decimal RateFor(RentalRateType type) => type switch
    {
        RentalRateType.Daily => DailyRateOverride ?? VehicleCategory?.DailyRate ?? 0m,
        RentalRateType.Weekly => WeeklyRateOverride ?? VehicleCategory?.WeeklyRate ?? 0m,
        RentalRateType.Monthly => MonthlyRateOverride ?? VehicleCategory?.MonthlyRate ?? 0m,
        _ => 0m
    };

    /// <summary>
    /// Used in the base rental charge description and in RentalBooking.ServiceDescription.
    /// </summary>
    public string DisplayName => $"{Make} {Model} {Year} ({PlateNumber})";
}
