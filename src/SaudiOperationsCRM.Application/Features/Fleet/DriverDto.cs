/*
 * Carries a driver's identity, contact, licence and status details as an immutable positional
 * record, where the nullable fields may be absent.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Fleet;

public sealed record DriverDto(int Id, string EmployeeCode, string NameEn, string? NameAr, string Mobile, string? Email, string Nationality, string LicenseNumber, string LicenseType, DateOnly LicenseExpiry, DriverStatus Status, string? Languages, bool IsDemoData);
