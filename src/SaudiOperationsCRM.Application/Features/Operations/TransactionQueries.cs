/*
 * Builds a read-only, paged list of service transactions. Apply narrows the query by each filter
 * value that is set, and ListAsync sorts by newest service date, flattens each row with its
 * customer and division names into a DTO, and pages it with the same filter. Apply is public and
 * static, so other queries can reuse this filtering.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Operations;

public sealed record TransactionListItemDto(
    int Id, string TransactionNumber, int CustomerId, string CustomerName,
    DivisionCode Division, string DivisionName, string ServiceType, string BookingReference,
    DateTime ServiceDate, string Description, decimal TaxableAmount, decimal TaxAmount,
    decimal TotalAmount, TransactionStatus Status, BillingStatus BillingStatus,
    string? InvoiceReference, DateTime? CompletedAt, DateTime CreatedAt);

public sealed class TransactionQueries(IApplicationDbContext db) : ITransactionQueries
{
    /// <summary>
    /// Sorting by Id after ServiceDate gives rows with the same service date a fixed order, so
    /// pages neither overlap nor skip rows.
    /// </summary>
    public Task<PagedResult<TransactionListItemDto>> ListAsync(TransactionFilter f,
        CancellationToken ct = default)
        => Apply(db.ServiceTransactions.AsNoTracking(), f)
            .OrderByDescending(t => t.ServiceDate).ThenByDescending(t => t.Id)
            .Select(t => new TransactionListItemDto(t.Id, t.TransactionNumber, t.CorporateCustomerId,
                t.CorporateCustomer.NameEn, t.BusinessDivision.Code, t.BusinessDivision.NameEn, t.ServiceType, t.BookingReference,
                t.ServiceDate, t.Description, t.TaxableAmount, t.TaxAmount, t.TotalAmount,
                t.Status, t.BillingStatus, t.InvoiceReference, t.CompletedAt, t.CreatedAt))
            .ToPagedAsync(f, ct);

    /// <summary>
    /// Each set filter adds another Where, so filters combine with AND, while unset or blank ones
    /// leave the query unchanged.
    /// </summary>
    public static IQueryable<ServiceTransaction> Apply(IQueryable<ServiceTransaction> q, TransactionFilter f)
    {
        if (f.CustomerId.HasValue)      q = q.Where(t => t.CorporateCustomerId == f.CustomerId);
        if (f.Division.HasValue)        q = q.Where(t => t.BusinessDivision.Code == f.Division);
        if (f.Status.HasValue)          q = q.Where(t => t.Status == f.Status);
        if (f.BillingStatus.HasValue)   q = q.Where(t => t.BillingStatus == f.BillingStatus);
        if (!string.IsNullOrWhiteSpace(f.ServiceType)) q = q.Where(t => t.ServiceType.Contains(f.ServiceType));
        if (f.From.HasValue)            { var from = f.From.Value.ToDateTime(TimeOnly.MinValue); q = q.Where(t => t.ServiceDate >= from); }
        // To is inclusive because it becomes midnight of the following day as an exclusive bound,
        // so a To of day D keeps services at any time on D, while From starts at midnight of its
        // own day.
        if (f.To.HasValue)              { var to = f.To.Value.AddDays(1).ToDateTime(TimeOnly.MinValue); q = q.Where(t => t.ServiceDate < to); }
        // A search term matches if it appears in any one of these four text fields.
        if (!string.IsNullOrWhiteSpace(f.Search))
            q = q.Where(t => t.TransactionNumber.Contains(f.Search) || t.BookingReference.Contains(f.Search)
                          || t.Description.Contains(f.Search) || t.CorporateCustomer.NameEn.Contains(f.Search));
        return q;
    }
}
