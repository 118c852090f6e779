/*
 * Builds the service transaction of a completed booking of one of the four divisions: a new TXN
 * number, the booking's division, and one taxed line per billable charge, priced in the
 * customer's pricing mode at the charge's tax configuration or else the division's default. The
 * transaction is added to the context unsaved; the caller saves it and links the booking.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Services;
using SaudiOperationsCRM.Domain.Entities.AutoRental;
using SaudiOperationsCRM.Domain.Entities.Chauffeur;
using SaudiOperationsCRM.Domain.Entities.HotelChauffeur;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Entities.Travel;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Infrastructure.Services;

public sealed class ServiceTransactionFactory(
    IApplicationDbContext db, IDocumentNumberGenerator numbers, ITaxRateResolver taxes,
    ITaxCalculator calculator, IClock clock) : IServiceTransactionFactory
{
    public async Task<ServiceTransaction> CreateFromBookingAsync(BookingBase booking, CancellationToken cancellationToken = default)
    {
        if (booking is not (RentalBooking or ChauffeurBooking or TravelBooking or HotelBooking))
            throw new BusinessRuleException("Transaction.UnknownBooking",
                $"{booking.GetType().Name} is not a booking type that can be billed.");

        var division = await db.BusinessDivisions.FirstAsync(d => d.Code == booking.Division, cancellationToken);
        var pricingMode = await db.CorporateCustomers.Where(c => c.Id == booking.CorporateCustomerId)
            .Select(c => c.PricingMode).FirstAsync(cancellationToken);

        var transaction = ServiceTransaction.Create(
            await numbers.NextAsync(DocumentTypes.Transaction, cancellationToken), booking, division);
        foreach (var charge in booking.BillableCharges)
        {
            var tax = await taxes.ResolveAsync(charge.TaxConfigurationId, division.Id, clock.TodayInRiyadh, cancellationToken);
            transaction.AddLine(charge, tax, pricingMode, calculator);
        }

        db.ServiceTransactions.Add(transaction);
        return transaction;
    }
}
