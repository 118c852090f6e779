/*
 * Immutable records carry rental data in and out of the application layer, and one validator
 * checks new bookings. List rows and detail views carry the rental's status, billing units and
 * agreement state. Detail views nest charges, the agreement and status history. The start and
 * complete requests give defaults for almost every field, so a caller may send only what it knows.
 * Completion can carry a list of damage entries shaped like AddDamageRequest.
 */
namespace SaudiOperationsCRM.Application.Features.AutoRental;

using FluentValidation;
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Domain.Enums;

public sealed record RentalListItemDto(
    int Id,
    string BookingNumber,
    string CustomerName,
    string Vehicle,
    string? VehiclePlate,
    DateTime StartAt,
    DateTime EndAt,
    RentalRateType RateType,
    int BillableUnits,
    decimal Total,
    BookingStatus Status,
    int? ServiceTransactionId,
    bool HasAgreement,
    bool AgreementSigned);

public sealed record RentalDetailDto(
    int Id,
    string BookingNumber,
    int CustomerId,
    string CustomerName,
    int VehicleId,
    string Vehicle,
    string PickupLocation,
    string DropoffLocation,
    DateTime StartAt,
    DateTime EndAt,
    RentalRateType RateType,
    decimal RateAmount,
    int DurationDays,
    int BillableUnits,
    BookingStatus Status,
    string? CustomerReference,
    string? Notes,
    int? ServiceTransactionId,
    IReadOnlyList<ChargeDto> Charges,
    RentalAgreementDto? Agreement,
    IReadOnlyList<StatusHistoryDto> History);

/// <summary>
/// Unsent fields fall back to no deposit, a "Cash" method and a custody id of 0.
/// </summary>
public sealed record StartRentalRequest(
    int? FuelLevel = null,
    int? Odometer = null,
    string? ConditionNotes = null,
    decimal SecurityDeposit = 0,
    string DepositMethod = "Cash",
    string? DepositReference = null,
    int CashCustodyId = 0);

public sealed record AddDamageRequest(
    string Area,
    string Type,
    string? Severity,
    decimal EstimatedCost,
    string? Notes);

/// <summary>
/// Damages may be null as well as empty. Each entry uses the same shape as a single damage report.
/// </summary>
public sealed record CompleteRentalRequest(
    int? ReturnOdometer = null,
    int? ReturnFuelLevel = null,
    int? ReturnCleanliness = null,
    string? ReturnNotes = null,
    IReadOnlyList<AddDamageRequest>? Damages = null,
    string? Notes = null);

public sealed record RentalAgreementSignRequest(string SigneeName);

public sealed class CreateRentalValidator : AbstractValidator<CreateRentalRequest>
{
    public CreateRentalValidator()
    {
        // A default or omitted id arrives as 0 and fails this rule, as does any negative id.
        RuleFor(x => x.CustomerId).GreaterThan(0);
        RuleFor(x => x.VehicleId).GreaterThan(0);
        // NotEmpty rejects null, empty and whitespace-only text. Any length from 1 to 200
        // characters passes.
        RuleFor(x => x.PickupLocation).NotEmpty().MaximumLength(200);
        RuleFor(x => x.DropoffLocation).NotEmpty().MaximumLength(200);
        // The comparison is strict, so a start and end both at 10:00 is rejected.
        RuleFor(x => x.EndAt).GreaterThan(x => x.StartAt).WithMessage("Rental end must be after start.");
        RuleFor(x => x.DiscountAmount).GreaterThanOrEqualTo(0);
        // A null rate passes untouched. A value of 0 or below fails.
        RuleFor(x => x.NegotiatedRate).GreaterThan(0).When(x => x.NegotiatedRate is not null);
    }
}
