/*
 * Immutable records with value equality carry passenger and flight-leg data, and only SegmentDto
 * uses the imported enums.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Travel;

/// <summary>
/// PassportExpiry is the only field declared nullable.
/// </summary>
public sealed record PassengerDto(int Id, string FullName, string PassportNumber, DateOnly? PassportExpiry, string Nationality, string TicketNumber, string Mobile);

public sealed record SegmentDto(int Sequence, string Airline, string FlightNumber, string Origin, string Destination, DateTime DepartureAt, DateTime ArrivalAt, CabinClass CabinClass);
