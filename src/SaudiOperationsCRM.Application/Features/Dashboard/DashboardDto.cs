/*
 * Defines a single immutable record that the dashboard returns as one snapshot of all its figures
 * and lists.
 */
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Dashboard;

/// <summary>
/// As a positional record it has value equality, but the list members compare by reference, so two
/// snapshots with identical list contents are still unequal.
/// </summary>
public sealed record DashboardDto(
    DateOnly From,
    DateOnly To,

    decimal TotalBusinessVolume,
    decimal TotalRevenue,
    decimal TotalVat,
    int TotalBookings,

    IReadOnlyList<DivisionKpiDto> Divisions,

    int PendingInvoices,
    decimal PendingInvoiceAmount,

    decimal OutstandingAmount,
    decimal PaidAmount,
    decimal OverdueAmount,

    decimal CreditLimit,
    decimal CreditUsed,
    decimal CreditUtilizationPercent,
    decimal UnbilledAmount,

    IReadOnlyList<UpcomingBookingDto> Upcoming,
    IReadOnlyList<TransactionListItemDto> RecentTransactions,

    // monthly revenue trend
    IReadOnlyList<MonthlyPointDto> MonthlyRevenue
);
