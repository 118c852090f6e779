/*
 * Immutable record carrying one customer postal address, its address type and whether it is the
 * default.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Customers;

public sealed record AddressDto(
    int Id,
    AddressType Type,
    string BuildingNumber,
    string Street,
    string District,
    string City,
    string PostalCode,
    string? AdditionalNumber,
    string ShortAddress,
    bool IsDefault);
