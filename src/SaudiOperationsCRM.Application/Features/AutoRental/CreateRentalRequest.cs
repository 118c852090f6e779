/*
 * Immutable records carrying a rental booking request and its signed agreement's readings.
 */
using SaudiOperationsCRM.Domain.Enums;
namespace SaudiOperationsCRM.Application.Features.AutoRental;

/// <summary>
/// Confirm defaults to true when omitted.
/// </summary>
public sealed record CreateRentalRequest(
    int CustomerId, int VehicleId, string PickupLocation, string DropoffLocation,
    DateTime StartAt, DateTime EndAt, RentalRateType RateType,
    decimal? NegotiatedRate, decimal DiscountAmount, string? CustomerReference,
    string? Notes, bool Confirm = true);
/// <summary>
/// Return readings are nullable; hand-over readings are required.
/// </summary>
public sealed record RentalAgreementDto(string AgreementNumber, DateTime SignedAt, int OdometerOut,
    int? OdometerIn, int FuelOut, int? FuelIn, string? Terms);
