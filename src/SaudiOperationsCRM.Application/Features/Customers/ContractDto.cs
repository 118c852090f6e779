/*
 * Immutable contract record with number, start and end dates, discount percent, optional terms and
 * status.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Customers;

public sealed record ContractDto(
    int Id,
    string ContractNumber,
    DateOnly StartDate,
    DateOnly EndDate,
    decimal DiscountPercent,
    string? Terms,
    ContractStatus Status);
