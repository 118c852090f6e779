/*
 * Shared mapping helpers that each booking or charge configuration calls with its own table name.
 * Every booking table gets the same column lengths, indexes, check rules and delete-blocking
 * links: booking types go through ConfigureBooking and charge types through ConfigureCharge. A
 * caller that calls ToTable again afterwards must reuse the same name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SaudiOperationsCRM.Domain.Entities.AutoRental;
using SaudiOperationsCRM.Domain.Entities.Operations;

namespace SaudiOperationsCRM.Infrastructure.Persistence.EntityConfigurations;

// =============================================================================
// BookingBase hierarchy mapping.
// =============================================================================
internal static class BookingConfig
{
    public static void ConfigureBooking<T>(
        EntityTypeBuilder<T> b, string table) where T : BookingBase
    {
        b.ToTable(table);

        b.Property(x => x.BookingNumber).HasMaxLength(30).IsRequired();
        b.Property(x => x.Notes).HasMaxLength(2000);
        b.Property(x => x.CustomerReference).HasMaxLength(100);
        b.Property(x => x.CancellationReason).HasMaxLength(500);

        // Booking numbers must be unique across the whole table, not just per customer.
        b.HasIndex(x => x.BookingNumber).IsUnique();
        b.HasIndex(x => new { x.CorporateCustomerId, x.Status });

        b.HasOne(x => x.CorporateCustomer)
         .WithMany()
         .HasForeignKey(x => x.CorporateCustomerId)
         .OnDelete(DeleteBehavior.Restrict);

        // No navigation property is declared, so the link exists only as the ServiceTransactionId
        // foreign key; Restrict blocks deleting a transaction that a booking still references.
        b.HasOne<Domain.Entities.Operations.ServiceTransaction>()
         .WithMany()
         .HasForeignKey(x => x.ServiceTransactionId)
         .OnDelete(DeleteBehavior.Restrict);

        b.Ignore(x => x.Division);

        // These members get no columns, so LINQ queries that EF Core translates to SQL cannot
        // filter or sort on them.
        b.Ignore(x => x.SourceType);
        b.Ignore(x => x.ServiceType);
        b.Ignore(x => x.ServiceDate);
        b.Ignore(x => x.ServiceDescription);
        b.Ignore(x => x.BillableCharges);
    }

    public static void ConfigureCharge<T>(
        EntityTypeBuilder<T> b, string table) where T : BookingChargeBase
    {
        b.ToTable(table, t =>
        {
            // Each name includes the table, e.g. CK_RentalBookingCharges_Quantity, so every charge
            // table gets its own constraint names.
            t.HasCheckConstraint($"CK_{table}_Quantity", "[Quantity] > 0");
            t.HasCheckConstraint($"CK_{table}_UnitPrice", "[UnitPrice] >= 0");
            t.HasCheckConstraint($"CK_{table}_Discount", "[DiscountAmount] >= 0");
        });

        b.Property(x => x.ChargeType).HasMaxLength(30).IsRequired();
        b.Property(x => x.Description).HasMaxLength(300).IsRequired();
        // Three decimal places allow fractional quantities such as 1.5, while the check above
        // still rejects 0.
        b.Property(x => x.Quantity).HasPrecision(18, 3);

        b.HasOne<Domain.Entities.System.TaxConfiguration>()
         .WithMany()
         .HasForeignKey(x => x.TaxConfigurationId)
         .OnDelete(DeleteBehavior.Restrict);
    }
}
