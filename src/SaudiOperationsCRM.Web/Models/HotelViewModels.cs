/*
 * Carries booking data between controllers and views: a details record pairs one booking with
 * driver and vehicle lookups, and a form model holds editable booking fields plus transfer
 * requests.
 */
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.HotelChauffeur;

namespace SaudiOperationsCRM.Web.Models;

public sealed record HotelDetailsViewModel(
    HotelBookingDetailDto Booking,
    IReadOnlyList<LookupDto> Drivers,
    IReadOnlyList<LookupDto> Vehicles);

public sealed class HotelBookingFormModel
{
    /// <summary>
    /// Get-only, so only the two-argument constructor sets it; otherwise it stays an empty array,
    /// so views can enumerate it without a null check.
    /// </summary>
    public IReadOnlyList<LookupDto> Hotels { get; } = Array.Empty<LookupDto>();

    public IReadOnlyList<LookupDto> Customers { get; } = Array.Empty<LookupDto>();

    public HotelBookingFormModel()
    {
    }

    public HotelBookingFormModel(IReadOnlyList<LookupDto> hotels, IReadOnlyList<LookupDto> customers)
    {
        Hotels = hotels;
        Customers = customers;
    }

    public int HotelId { get; set; }

    public int? BillingCustomerId { get; set; }

    public string? CustomerReference { get; set; }

    public string GuestName { get; set; } = string.Empty;

    public string? Notes { get; set; }

    public string? GuestMobile { get; set; }

    public string? RoomNumber { get; set; }

    public string? ReservationReference { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<TransferRequest> Transfers { get; set; } = new();
}
