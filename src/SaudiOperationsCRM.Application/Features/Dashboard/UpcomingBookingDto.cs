/*
 * Immutable row for one upcoming booking, with its division, Id and booking number, customer name,
 * scheduled time, summary text and status.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Dashboard;

public sealed record UpcomingBookingDto(
    DivisionCode Division,
    int Id,
    string BookingNumber,
    string CustomerName,
    DateTime ScheduledAt,
    string Summary,
    BookingStatus Status);
