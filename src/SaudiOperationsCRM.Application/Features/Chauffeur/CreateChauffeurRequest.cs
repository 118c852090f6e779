/*
 * Defines an immutable request record holding the fields for a new chauffeur booking; its
 * positional parameters become init-only properties compared by value.
 */
using System;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Chauffeur;

public sealed record CreateChauffeurRequest(
    int CustomerId,
    string PassengerName,
    string? PassengerMobile,
    int PassengerCount,
    string PickupLocation,
    string DropoffLocation,
    DateTime PickupAt,
    ChauffeurServiceBasis ServiceBasis,
    decimal DurationHours,
    decimal Rate,
    decimal DiscountAmount,
    string? CustomerReference,
    string? Notes,
    int? DriverId = null,
    int? VehicleId = null);
