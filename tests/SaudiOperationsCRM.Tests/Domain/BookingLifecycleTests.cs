/* Booking lifecycle rules: Draft → Confirmed → InProgress → Completed, its events, and refused steps. */
using SaudiOperationsCRM.Domain.DomainEvents;
using SaudiOperationsCRM.Domain.Entities.Chauffeur;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using static SaudiOperationsCRM.Tests.Domain.DomainTestData;

namespace SaudiOperationsCRM.Tests.Domain;

/// <summary>
/// These tests run on domain objects alone, with no database; DomainTestData supplies the active
/// customer and the two-day rental.
/// </summary>
public sealed class BookingLifecycleTests
{
    [Fact]
    public void Rental_runs_from_draft_to_completed_raising_each_status_change()
    {
        var booking = Rental(ActiveCustomer());
        Assert.Equal(BookingStatus.Draft, booking.Status);
        // The rental's single charge is 2 days × 200 = 400.
        Assert.Equal(400m, booking.Charges.Single().Quantity * booking.Charges.Single().UnitPrice);

        booking.Confirm();
        booking.Start();
        // The completion time given here is the value that CompletedAt keeps.
        booking.Complete(Start.AddDays(2));

        Assert.Equal(BookingStatus.Completed, booking.Status);
        Assert.Equal(Start.AddDays(2), booking.CompletedAt);
        // Events keep the order in which they were raised; creation raises the first one, coming
        // from no status at all.
        var moves = booking.DomainEvents.OfType<BookingStatusChangedEvent>().Select(e => (e.FromStatus, e.ToStatus));
        Assert.Equal(new (BookingStatus?, BookingStatus)[]
        {
            (null, BookingStatus.Draft), (BookingStatus.Draft, BookingStatus.Confirmed),
            (BookingStatus.Confirmed, BookingStatus.InProgress), (BookingStatus.InProgress, BookingStatus.Completed),
        }, moves);
        Assert.Single(booking.DomainEvents.OfType<ServiceCompletedEvent>());
    }

    [Fact]
    public void Wrong_steps_throw_invalid_status_transition()
    {
        var booking = Rental(ActiveCustomer());
        // A draft cannot start, and cannot complete either, before it is confirmed.
        Assert.Throws<InvalidStatusTransitionException>(booking.Start);              // not confirmed
        Assert.Throws<InvalidStatusTransitionException>(() => booking.Complete(Start));
        // Cancelling a draft is allowed, and after it the booking accepts neither Confirm nor new
        // charges.
        booking.Cancel("Client postponed", Start);
        Assert.Equal(BookingStatus.Cancelled, booking.Status);
        Assert.Throws<InvalidStatusTransitionException>(booking.Confirm);
        // A charge on a cancelled booking fails with BusinessRuleException, not with a status
        // transition error.
        Assert.Throws<BusinessRuleException>(() => booking.AddCharge("FUEL", "Fuel", 1, 50m, 0m));
    }

    [Fact]
    public void Completed_booking_links_one_service_transaction_only()
    {
        var booking = Rental(ActiveCustomer());
        booking.Confirm(); booking.Start(); booking.Complete(Start);
        booking.LinkServiceTransaction(11);
        // A second link fails even with a different transaction id, and a completed booking can no
        // longer be cancelled.
        Assert.Throws<DuplicateBillingException>(() => booking.LinkServiceTransaction(12));
        Assert.Throws<InvalidStatusTransitionException>(() => booking.Cancel(null, Start));
    }

    [Fact]
    public void Chauffeur_booking_cannot_complete_without_an_assignment()
    {
        // The booking is created with no assignment, so Complete must refuse it.
        var booking = ChauffeurBooking.Create("CHF-1", ActiveCustomer(), "Guest", null, 1, "HQ", "Airport",
            Start, ChauffeurServiceBasis.Hourly, 4m, 165m, 0m);
        booking.Confirm(); booking.Start();
        Assert.Throws<BusinessRuleException>(() => booking.Complete(Start));
        // The refused Complete leaves the status where it was.
        Assert.Equal(BookingStatus.InProgress, booking.Status);
    }

    [Fact]
    public void Only_an_active_customer_can_book()
    {
        // The customer is registered but never activated, unlike ActiveCustomer, which calls
        // Activate.
        var prospect = CorporateCustomer.Register("CUS-2", "Prospect", "عميل", "1010999011", "399999999900013",
            CustomerCategory.Corporate, 30, PricingMode.TaxExclusive, null, null);
        Assert.Throws<BusinessRuleException>(() => Rental(prospect));
    }
}
