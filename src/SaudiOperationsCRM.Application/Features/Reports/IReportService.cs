/*
 * Runs a report described by a ReportRequest and returns it as a generic ReportTable.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Payments;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Reports;

public enum ReportType
{
    /// <summary>
    /// Numbering starts at 1, so default(ReportType) is 0 and matches no member. Later members take
    /// 2, 3 and so on, which means inserting a member mid-list shifts every value after it.
    /// </summary>
    CustomerRevenue = 1,
    DivisionRevenue,
    MonthlyRevenue,
    ConsolidatedInvoices,
    OutstandingPayments,
    Vat,
    Bookings,
    AutoRentalBookings,
    ChauffeurBookings,
    TravelBookings,
    HotelChauffeurBookings,
    CustomerProfitability,
    PaymentAging,
    CreditUtilization
}

public interface IReportService
{
    Task<ReportTable> RunAsync(ReportRequest request, CancellationToken ct = default);
}
