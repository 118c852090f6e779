/*
 * Enumerations of the operational side: the four divisions, the booking lifecycle, rental, chauffeur,
 * travel and hotel options, fleet states, and the billing state of a service transaction.
 */
namespace SaudiOperationsCRM.Domain.Enums;

public enum DivisionCode { AutoRental, Chauffeur, Travel, HotelChauffeur }

/// <summary>Draft → Confirmed → InProgress → Completed; Cancelled from any open state.</summary>
public enum BookingStatus { Draft, CustomerApprovalPending, Confirmed, InProgress, Completed, Cancelled }

public enum RentalRateType { Daily, Weekly, Monthly }

public enum ChauffeurServiceBasis { Hourly, Daily }

public enum TripType { OneWay, RoundTrip }

public enum CabinClass { Economy, Business }

public enum HotelTransferType { In, Out }

public enum RefundStatus { None, Requested }

public enum VehicleStatus { Available, OnRent, Maintenance, OutOfService, Sold }

public enum DriverStatus { Available, OnAssignment, OnLeave, Inactive }

/// <summary>Commercial state of a service transaction; only Active ones can be billed.</summary>
public enum TransactionStatus { Active, Cancelled }

/// <summary>Pending → Locked (on a draft invoice) → Invoiced; a cancelled draft releases back to Pending.</summary>
public enum BillingStatus { Pending, Locked, Invoiced }
