/*
 * Immutable credit-limit record; EffectiveTo, ApprovedBy and Reason may be null.
 */
namespace SaudiOperationsCRM.Application.Features.Customers;

public sealed record CreditLimitDto(
    int Id,
    decimal Amount,
    DateOnly EffectiveFrom,
    DateOnly? EffectiveTo,
    string? ApprovedBy,
    string? Reason);
