/*
 * Declares request shapes for contracts, credit limits and payment terms, plus FluentValidation
 * validators for customer registration, contact and address requests. Each validator defines its
 * rules once in its constructor. FluentValidation then runs every rule and collects all failures.
 * Identifier formats are delegated to SaudiIdentifiers, while lengths, ranges and address patterns
 * are set here.
 */
namespace SaudiOperationsCRM.Application.Features.Customers;

using FluentValidation;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.ValueObjects;

public sealed record ContractRequest(
    string ContractNumber,
    DateOnly StartDate,
    DateOnly EndDate,
    decimal DiscountPercent,
    string Terms);

public sealed record CreditLimitRequest(
    decimal Amount,
    DateOnly EffectiveFrom,
    string Reason);

public sealed record PaymentTermsRequest(
    int PaymentTermsDays,
    PricingMode PricingMode);

/// <summary>
/// Names, CR and VAT numbers are always checked; email, mobile and initial credit limit are checked
/// only when supplied.
/// </summary>
public sealed class RegisterCustomerValidator : AbstractValidator<RegisterCustomerRequest>
{
    public RegisterCustomerValidator()
    {
        RuleFor(x => x.NameEn).NotEmpty().MaximumLength(200);
        RuleFor(x => x.NameAr).NotEmpty().MaximumLength(200);
        RuleFor(x => x.CrNumber).Must(SaudiIdentifiers.IsValidCrNumber).WithMessage("CR number must be 10 digits.");
        RuleFor(x => x.VatNumber).Must(SaudiIdentifiers.IsValidVatNumber).WithMessage("VAT number must be 15 digits starting and ending with 3.");
        // Both ends are accepted: 0 and 365 pass, 366 fails.
        RuleFor(x => x.PaymentTermsDays).InclusiveBetween(0, 365);
        RuleFor(x => x.Email).EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible).When(x => !string.IsNullOrEmpty(x.Email));
        RuleFor(x => x.Mobile).Must(SaudiIdentifiers.IsValidMobile).When(x => !string.IsNullOrEmpty(x.Mobile)).WithMessage("Mobile must be +9665XXXXXXXX.");
        RuleFor(x => x.InitialCreditLimit).GreaterThanOrEqualTo(0).When(x => x.InitialCreditLimit is not null);
    }
}

/// <summary>
/// Unlike registration, email is required here and mobile is checked even when empty.
/// </summary>
public sealed class ContactValidator : AbstractValidator<ContactRequest>
{
    public ContactValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(150);
        RuleFor(x => x.Email).NotEmpty().EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible);
        RuleFor(x => x.Mobile).Must(SaudiIdentifiers.IsValidMobile).WithMessage("Mobile must be +9665XXXXXXXX.");
    }
}

public sealed class AddressValidator : AbstractValidator<AddressRequest>
{
    public AddressValidator()
    {
        // The When guard covers both NotEmpty and Matches, so other address types may omit the
        // building number; the custom message attaches only to the pattern failure.
        RuleFor(x => x.BuildingNumber).NotEmpty().Matches(@"^\d{4}$").When(x => x.Type == AddressType.NationalAddress).WithMessage("National address building number is 4 digits.");
        // Anchored pattern: "12345" passes, "1234" and "123456" fail.
        RuleFor(x => x.PostalCode).NotEmpty().Matches(@"^\d{5}$").WithMessage("Postal code is 5 digits.");
        RuleFor(x => x.Street).NotEmpty();
        RuleFor(x => x.District).NotEmpty();
        RuleFor(x => x.City).NotEmpty();
    }
}
