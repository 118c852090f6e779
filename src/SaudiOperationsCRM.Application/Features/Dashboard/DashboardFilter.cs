using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Dashboard;

/// <summary>
/// Cross-division filters. All fields are optional — null means "no filter applied".
/// </summary>
public sealed record DashboardFilter(
    int? CustomerId = null,
    DivisionCode? Division = null,
    string? ServiceType = null,
    BookingStatus? BookingStatus = null,
    InvoiceStatus? InvoiceStatus = null,
    int? BillingYear = null,
    int? BillingMonth = null,
    DateOnly? From = null,
    DateOnly? To = null);
