/*
 * Carries a vehicle category's English and Arabic names, its daily, weekly and monthly rates, and
 * its seat count.
 */
namespace SaudiOperationsCRM.Application.Features.Fleet;
public sealed record VehicleCategoryRequest(
    string NameEn,
    string NameAr,
    decimal DailyRate,
    decimal WeeklyRate,
    decimal MonthlyRate,
    int SeatingCapacity);
