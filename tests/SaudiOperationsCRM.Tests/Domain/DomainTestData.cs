/* Small builders shared by the domain rule tests: an active customer and a completed rental. */
using SaudiOperationsCRM.Domain.Entities.AutoRental;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Tests.Domain;

internal static class DomainTestData
{
    public static readonly DateTime Start = new(2026, 3, 10, 9, 0, 0, DateTimeKind.Utc);

    public static CorporateCustomer ActiveCustomer(int id = 7)
    {
        var customer = CorporateCustomer.Register("CUS-1", "Test Co", "شركة", "1010999010", "399999999900003",
            CustomerCategory.Corporate, 30, PricingMode.TaxExclusive, null, null);
        customer.Id = id;
        customer.AddContact("Contact", null, null, null, true, true);
        customer.SetCreditLimit(100_000m, new DateOnly(2026, 1, 1), "tester", null);
        customer.Activate(Start);
        return customer;
    }

    /// <summary>Two days at 200 a day: one RENTAL charge of 2 × 200.</summary>
    public static RentalBooking Rental(CorporateCustomer customer) =>
        RentalBooking.Create("RNT-1", customer,
            new Vehicle { Id = 3, PlateNumber = "ABC 123", Make = "Toyota", Model = "Camry", Year = 2025, VehicleCategory = new VehicleCategory { DailyRate = 200m } },
            "Riyadh", "Riyadh", Start, Start.AddDays(2), RentalRateType.Daily, null, 0m);
}
