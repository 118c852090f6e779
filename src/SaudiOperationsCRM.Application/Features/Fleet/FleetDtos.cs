/*
 * Declares the driver request record and two FluentValidation validators whose constructors
 * register per-field rules; running a validator on a request reports every failed rule together.
 */
using FluentValidation;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Application.Features.Fleet;

public sealed record DriverRequest(
    string EmployeeCode, string NameEn, string NameAr, string Mobile, string Email,
    string Nationality, string LicenseNumber, string LicenseType, DateOnly LicenseExpiry, string Languages);

public sealed class VehicleRequestValidator : AbstractValidator<VehicleRequest>
{
    public VehicleRequestValidator()
    {
        // NotEmpty rejects null, empty or whitespace-only text, while MaximumLength fails a
        // 21-character plate.
        RuleFor(x => x.PlateNumber).NotEmpty().MaximumLength(20);
        RuleFor(x => x.RegistrationNumber).NotEmpty().MaximumLength(30);
        RuleFor(x => x.Make).NotEmpty();
        RuleFor(x => x.Model).NotEmpty();
        // Both bounds are inclusive, so 2000 and 2100 pass and 1999 fails.
        RuleFor(x => x.Year).InclusiveBetween(2000, 2100);
        RuleFor(x => x.VehicleCategoryId).GreaterThan(0);
    }
}

public sealed class DriverRequestValidator : AbstractValidator<DriverRequest>
{
    public DriverRequestValidator()
    {
        RuleFor(x => x.EmployeeCode).NotEmpty();
        RuleFor(x => x.NameEn).NotEmpty();
        RuleFor(x => x.NameAr).NotEmpty();
        // SaudiIdentifiers.IsValidMobile decides validity; a false result yields this fixed
        // message.
        RuleFor(x => x.Mobile).Must(SaudiIdentifiers.IsValidMobile).WithMessage("Mobile must be +9665XXXXXXXX.");
        RuleFor(x => x.LicenseNumber).NotEmpty();
    }
}
