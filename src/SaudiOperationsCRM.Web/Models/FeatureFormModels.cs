/*
 * Immutable records carry the lookups, filter, paged results and a manage flag into booking,
 * rental, chauffeur and hotel views. TravelFormModel is instead a mutable class whose settable
 * fields (PNR, trip type, fares, passengers, segments) can be filled from a form. Its lookup lists
 * can only be filled by the three-argument constructor.
 */
using SaudiOperationsCRM.Application.Features.Chauffeur;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.HotelChauffeur;
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Application.Features.Settings;
using SaudiOperationsCRM.Application.Features.Travel;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Web.Models;

public sealed record BookingListViewModel(DivisionCode Division, PagedResult<BookingListItemDto> Result, BookingFilter Filter, IReadOnlyList<LookupDto> Customers, bool CanManage);
/// <summary>
/// StartAt and EndAt are init-only members outside the positional parameters, so they hold
/// DateTime.MinValue unless set in an initializer.
/// </summary>
public sealed record RentalFormModel(IReadOnlyList<LookupDto> Customers, IReadOnlyList<LookupDto> Vehicles) { public DateTime StartAt { get; init; } public DateTime EndAt { get; init; } }
public sealed record ChauffeurFormModel(IReadOnlyList<LookupDto> Customers, IReadOnlyList<LookupDto> Drivers, IReadOnlyList<LookupDto> Vehicles) { public DateTime PickupAt { get; init; } }
public sealed record ChauffeurDetailsViewModel(ChauffeurDetailDto Booking, IReadOnlyList<LookupDto> Drivers, IReadOnlyList<LookupDto> Vehicles);
public sealed class TravelFormModel
{
    public IReadOnlyList<LookupDto> Customers { get; } = [];
    public IReadOnlyList<LookupDto> Airlines { get; } = [];
    public IReadOnlyList<TaxConfigurationDto> Taxes { get; } = [];
    /// <summary>
    /// With this constructor the three lookup lists stay empty, since they have no setter.
    /// </summary>
    public TravelFormModel() { }
    public TravelFormModel(IReadOnlyList<LookupDto> customers, IReadOnlyList<LookupDto> airlines, IReadOnlyList<TaxConfigurationDto> taxes)
    { Customers = customers; Airlines = airlines; Taxes = taxes; }
    public string Pnr { get; set; } = string.Empty;
    public int CustomerId { get; set; }
    public string? CustomerReference { get; set; }
    public string? Notes { get; set; }
    public TripType TripType { get; set; } = TripType.RoundTrip;
    /// <summary>
    /// Defaults to 150 per passenger unless the caller sets it.
    /// </summary>
    public decimal ServiceFeePerPassenger { get; set; } = 150m;
    public decimal FarePerPassenger { get; set; }
    public int? FareTaxConfigurationId { get; set; }
    /// <summary>
    /// Both lists start empty rather than null.
    /// </summary>
    public List<PassengerRequest> Passengers { get; set; } = [];
    public List<SegmentRequest> Segments { get; set; } = [];
}
public sealed record HotelsViewModel(IReadOnlyList<HotelDto> Hotels, IReadOnlyList<LookupDto> Customers);
