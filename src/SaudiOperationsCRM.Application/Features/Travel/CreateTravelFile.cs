/*
 * Request shapes for creating a travel file: the customer and booking details, lists of passengers
 * and flight segments, per-passenger amounts, and an optional tax configuration.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Travel;

public sealed record PassengerRequest(string FullName, string? PassportNumber, DateOnly? PassportExpiry,
    string? Nationality, string? TicketNumber, string? Mobile);

/// <summary>
/// AirlineId refers to an airline by id, while the airports are plain strings.
/// </summary>
public sealed record SegmentRequest(int AirlineId, string FlightNumber, string OriginAirport,
    string DestinationAirport, DateTime DepartureAt, DateTime ArrivalAt, CabinClass CabinClass);

/// <summary>
/// The fare and the service fee are both stated per passenger.
/// </summary>
public sealed record CreateTravelRequest(
    int CustomerId,
    string? Pnr,
    TripType TripType,
    string? CustomerReference,
    string? Notes,
    IReadOnlyList<PassengerRequest> Passengers,
    IReadOnlyList<SegmentRequest> Segments,
    decimal FarePerPassenger,
    decimal ServiceFeePerPassenger,
    int? FareTaxConfigurationId);
