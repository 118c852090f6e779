/*
 * Defines immutable requests for adding a contact or an address to a customer.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Customers;

/// <summary>
/// IsPrimary and IsBilling are separate flags, so both may be true.
/// </summary>
public sealed record ContactRequest(
    string Name,
    string? JobTitle,
    string? Email,
    string? Mobile,
    bool IsPrimary,
    bool IsBilling);

/// <summary>
/// Only AdditionalNumber and ShortAddress may be null.
/// </summary>
public sealed record AddressRequest(
    AddressType Type,
    string BuildingNumber,
    string Street,
    string District,
    string City,
    string PostalCode,
    string? AdditionalNumber,
    string? ShortAddress,
    bool IsDefault);
