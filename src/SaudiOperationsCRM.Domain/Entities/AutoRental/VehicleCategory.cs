/*
 * Holds the rate tariff for a class of vehicles and looks up the daily, weekly or monthly rate for
 * a requested rate type.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Domain.Entities.AutoRental;

/// <summary>
/// A class of vehicle (e.g. "GMC Yukon 2024 — Daily 900 / Weekly 5800 / Monthly 22000").
/// Individual vehicles inherit these rates unless they carry an explicit negotiated override.
/// </summary>
public class VehicleCategory : MasterEntity
{
    public string NameEn { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    public decimal DailyRate { get; set; }
    public decimal WeeklyRate { get; set; }
    public decimal MonthlyRate { get; set; }
    public int SeatingCapacity { get; set; }

    /// <summary>
    /// Unlike Vehicle.RateFor, an unrecognised rate type raises a BusinessRuleException here
    /// instead of yielding zero.
    /// </summary>
    public decimal RateFor(RentalRateType type) => type switch
    {
        RentalRateType.Daily => DailyRate,
        RentalRateType.Weekly => WeeklyRate,
        RentalRateType.Monthly => MonthlyRate,
        _ => throw new BusinessRuleException("Rental.RateType", $"Unknown rate type {type}.")
    };
}
