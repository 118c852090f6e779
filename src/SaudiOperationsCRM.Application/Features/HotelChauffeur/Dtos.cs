/*
 * Immutable records with no logic that carry hotel data out and hotel, guest and transfer input
 * in; nothing here enforces ranges.
 */
using System;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.HotelChauffeur;

/// <summary>
/// Adds Id, the billing customer name and IsDemoData to the HotelRequest fields.
/// </summary>
public sealed record HotelDto(
    int Id,
    string NameEn,
    string NameAr,
    string? City,
    string? District,
    string? Address,
    string? ContactPerson,
    string? Phone,
    string? Email,
    int StarRating,
    int? BillingCustomerId,
    string? BillingCustomerName,
    bool IsDemoData);

/// <summary>
/// Omits Id and IsDemoData, so callers cannot set them through this shape.
/// </summary>
public sealed record HotelRequest(
    string NameEn,
    string NameAr,
    string? City,
    string? District,
    string? Address,
    string? ContactPerson,
    string? Phone,
    string? Email,
    int StarRating,
    int? BillingCustomerId);

public sealed record GuestRequest(
    string FullName,
    string? Mobile,
    string? RoomNumber,
    string? ReferenceNumber);

/// <summary>
/// Price is a decimal so money stays exact, and ScheduledAt is a DateTime, so it holds no offset.
/// </summary>
public sealed record TransferRequest(
    HotelTransferType TransferType,
    string PickupLocation,
    string DropoffLocation,
    DateTime ScheduledAt,
    string? FlightNumber,
    decimal Price,
    int? GuestIndex);
