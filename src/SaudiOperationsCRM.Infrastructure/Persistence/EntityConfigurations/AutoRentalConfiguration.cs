/*
 * Maps vehicle categories, vehicles, rental bookings, their charges and agreements to their
 * tables. The booking and charge configurations hand the shared rules to BookingConfig, then add
 * rental-only columns and links. Deleting a booking removes its charges and agreement, while a
 * category, vehicle or customer that a row still references cannot be deleted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SaudiOperationsCRM.Domain.Entities.AutoRental;

namespace SaudiOperationsCRM.Infrastructure.Persistence.EntityConfigurations;

internal sealed class VehicleCategoryConfiguration : IEntityTypeConfiguration<VehicleCategory>
{
    public void Configure(EntityTypeBuilder<VehicleCategory> b)
    {
        b.Property(x => x.NameEn).HasMaxLength(100).IsRequired();
        b.Property(x => x.NameAr).HasMaxLength(100).IsRequired();

        // Only the daily rate must be positive, so a row with DailyRate 0 is rejected while
        // WeeklyRate 0 or MonthlyRate 0 passes.
        b.ToTable("VehicleCategories", t => t.HasCheckConstraint(
            "CK_VehicleCategories_Rates",
            "[DailyRate] > 0 AND [WeeklyRate] >= 0 AND [MonthlyRate] >= 0"));
    }
}

internal sealed class VehicleConfiguration : IEntityTypeConfiguration<Vehicle>
{
    public void Configure(EntityTypeBuilder<Vehicle> b)
    {
        b.Property(x => x.PlateNumber).HasMaxLength(20).IsRequired();
        b.Property(x => x.PlateNumberAr).HasMaxLength(30);
        b.Property(x => x.RegistrationNumber).HasMaxLength(30).IsRequired();
        b.Property(x => x.Make).HasMaxLength(50);
        b.Property(x => x.Model).HasMaxLength(50);
        b.Property(x => x.Color).HasMaxLength(30);

        // Plate numbers are unique, but RegistrationNumber has no unique index.
        b.HasIndex(x => x.PlateNumber).IsUnique();
        b.HasIndex(x => x.Status);

        b.HasOne(x => x.VehicleCategory)
         .WithMany()
         .HasForeignKey(x => x.VehicleCategoryId)
         .OnDelete(DeleteBehavior.Restrict);

        b.Ignore(x => x.DisplayName);
    }
}

internal sealed class RentalBookingConfiguration : IEntityTypeConfiguration<RentalBooking>
{
    public void Configure(EntityTypeBuilder<RentalBooking> b)
    {
        BookingConfig.ConfigureBooking(b, "RentalBookings");

        // Reuses the table name given to ConfigureBooking, so this call only adds the date check;
        // a different name here would move the entity to another table. The check also rejects
        // zero-length bookings where EndAt equals StartAt.
        b.ToTable("RentalBookings", t => t.HasCheckConstraint(
            "CK_RentalBookings_Dates", "[EndAt] > [StartAt]"));

        b.Property(x => x.PickupLocation).HasMaxLength(200);
        b.Property(x => x.DropoffLocation).HasMaxLength(200);

        b.HasOne(x => x.Vehicle)
         .WithMany()
         .HasForeignKey(x => x.VehicleId)
         .OnDelete(DeleteBehavior.Restrict);

        b.HasMany(x => x.Charges)
         .WithOne()
         .HasForeignKey(x => x.RentalBookingId)
         .OnDelete(DeleteBehavior.Cascade);

        // One-to-one with the foreign key on RentalAgreement, so an agreement row points at its
        // booking and is deleted with it.
        b.HasOne(x => x.Agreement)
         .WithOne()
         .HasForeignKey<RentalAgreement>(x => x.RentalBookingId)
         .OnDelete(DeleteBehavior.Cascade);

        // Leads with VehicleId so that lookups of one vehicle's bookings within a time window can
        // use this index.
        b.HasIndex(x => new { x.VehicleId, x.StartAt, x.EndAt });
    }
}

internal sealed class RentalBookingChargeConfiguration : IEntityTypeConfiguration<RentalBookingCharge>
{
    public void Configure(EntityTypeBuilder<RentalBookingCharge> b)
        => BookingConfig.ConfigureCharge(b, "RentalBookingCharges");
}

internal sealed class RentalAgreementConfiguration : IEntityTypeConfiguration<RentalAgreement>
{
    public void Configure(EntityTypeBuilder<RentalAgreement> b)
    {
        b.Property(x => x.AgreementNumber).HasMaxLength(30).IsRequired();
        b.Property(x => x.Terms).HasMaxLength(4000);
        b.HasIndex(x => x.AgreementNumber).IsUnique();
    }
}
