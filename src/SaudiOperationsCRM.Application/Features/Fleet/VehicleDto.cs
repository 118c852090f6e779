/*
 * Immutable positional records carry fleet data: one summarises a vehicle category with its three
 * rate tiers and vehicle count, and one describes a single vehicle.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Fleet;

public sealed record VehicleCategoryDto(
    int Id,
    string NameEn,
    string NameAr,
    decimal DailyRate,
    decimal WeeklyRate,
    decimal MonthlyRate,
    int SeatingCapacity,
    int VehicleCount);

/// <summary>
/// Carries both CategoryId and CategoryName, plus its own daily, weekly and monthly rates alongside
/// those on the category record.
/// </summary>
public sealed record VehicleDto(
    int Id,
    string PlateNumber,
    string? PlateNumberAr,
    string RegistrationNumber,
    DateOnly RegistrationExpiry,
    string Make,
    string Model,
    int Year,
    string? Color,
    int CategoryId,
    string CategoryName,
    VehicleStatus Status,
    decimal DailyRate,
    decimal WeeklyRate,
    decimal MonthlyRate,
    int OdometerKm,
    bool IsChauffeurFleet,
    bool IsDemoData);
