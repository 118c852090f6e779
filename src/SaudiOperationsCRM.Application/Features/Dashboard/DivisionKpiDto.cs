/*
 * Immutable per-division summary row with booking count, confirmed count, revenue and two display
 * names.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Dashboard;

public sealed record DivisionKpiDto(
    DivisionCode Division,
    string Name,
    string NameAr,
    int Bookings,
    int Confirmed,
    decimal Revenue);
