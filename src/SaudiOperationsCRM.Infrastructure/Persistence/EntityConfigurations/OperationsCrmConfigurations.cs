/*
 * Maps the chauffeur, travel and hotel entities to SQL Server tables through one EF Core
 * configuration class per entity. The three booking types get their common setup from
 * BookingConfig.ConfigureBooking, and the three charge types from BookingConfig.ConfigureCharge.
 * These shared calls come first, so any setting that a later line repeats for the same property
 * replaces the shared one. Child rows (assignments, passengers, segments, guests, transfers,
 * charges) cascade away with their booking. Reference rows (drivers, vehicles, airlines, hotels,
 * corporate customers) are Restrict, so they cannot be deleted while anything still points at
 * them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SaudiOperationsCRM.Domain.Entities.Chauffeur;
using SaudiOperationsCRM.Domain.Entities.Travel;
using SaudiOperationsCRM.Domain.Entities.HotelChauffeur;

namespace SaudiOperationsCRM.Infrastructure.Persistence.EntityConfigurations;

internal sealed class DriverConfiguration : IEntityTypeConfiguration<Driver>
{
    public void Configure(EntityTypeBuilder<Driver> b)
    {
        b.Property(x => x.EmployeeCode).HasMaxLength(20).IsRequired();
        b.Property(x => x.NameEn).HasMaxLength(150).IsRequired();
        b.Property(x => x.NameAr).HasMaxLength(150).IsRequired();
        b.Property(x => x.Mobile).HasMaxLength(20);
        b.Property(x => x.Email).HasMaxLength(200);
        b.Property(x => x.Nationality).HasMaxLength(2);
        b.Property(x => x.LicenseNumber).HasMaxLength(30).IsRequired();
        b.Property(x => x.LicenseType).HasMaxLength(30);
        b.Property(x => x.Languages).HasMaxLength(100);
        // Both columns are required, so the unique indexes carry no null filter. A second driver
        // with the same employee code or license number fails at the database when SaveChanges
        // runs.
        b.HasIndex(x => x.EmployeeCode).IsUnique();
        b.HasIndex(x => x.LicenseNumber).IsUnique();
    }
}

internal sealed class ChauffeurBookingConfiguration : IEntityTypeConfiguration<ChauffeurBooking>
{
    public void Configure(EntityTypeBuilder<ChauffeurBooking> b)
    {
        // The shared booking setup receives the table name, so each booking type keeps its own
        // table.
        BookingConfig.ConfigureBooking(b, "ChauffeurBookings");
        b.Property(x => x.PassengerName).HasMaxLength(150);
        b.Property(x => x.PassengerMobile).HasMaxLength(20);
        b.Property(x => x.PickupLocation).HasMaxLength(200);
        b.Property(x => x.DropoffLocation).HasMaxLength(200);
        // Precision 9 with scale 2 leaves seven digits before the point, so the largest value that
        // can be stored is 9999999.99.
        b.Property(x => x.DurationHours).HasPrecision(9, 2);
        // WithOne() has no argument, so assignments and charges have no navigation back to the
        // booking, only the foreign key. Deleting a booking deletes its assignments and charges.
        b.HasMany(x => x.Assignments).WithOne().HasForeignKey(x => x.ChauffeurBookingId)
            .OnDelete(DeleteBehavior.Cascade);
        b.HasMany(x => x.Charges).WithOne().HasForeignKey(x => x.ChauffeurBookingId)
            .OnDelete(DeleteBehavior.Cascade);
        b.HasIndex(x => x.PickupAt);
        // Ignored properties get no column and are never saved. Queries that filter on them cannot
        // be translated to SQL.
        b.Ignore(x => x.ActiveAssignment);
        b.Ignore(x => x.EstimatedEndAt);
    }
}

internal sealed class ChauffeurAssignmentConfiguration : IEntityTypeConfiguration<ChauffeurAssignment>
{
    public void Configure(EntityTypeBuilder<ChauffeurAssignment> b)
    {
        // Restrict means deleting a driver or vehicle fails while any assignment still references
        // it. WithMany() gives Driver and Vehicle no collection of assignments.
        b.HasOne(x => x.Driver).WithMany()
            .HasForeignKey(x => x.DriverId).OnDelete(DeleteBehavior.Restrict);
        b.HasOne(x => x.Vehicle).WithMany()
            .HasForeignKey(x => x.VehicleId).OnDelete(DeleteBehavior.Restrict);
    }
}

internal sealed class ChauffeurChargeConfiguration : IEntityTypeConfiguration<ChauffeurCharge>
{
    /// <summary>
    /// Charge tables get all of their column setup from the shared helper, which is called with
    /// this type's table name.
    /// </summary>
    public void Configure(EntityTypeBuilder<ChauffeurCharge> b)
        => BookingConfig.ConfigureCharge(b, "ChauffeurCharges");
}

internal sealed class AirlineConfiguration : IEntityTypeConfiguration<Airline>
{
    public void Configure(EntityTypeBuilder<Airline> b)
    {
        b.Property(x => x.IataCode).HasMaxLength(3).IsRequired();
        b.Property(x => x.NameEn).HasMaxLength(100);
        b.Property(x => x.NameAr).HasMaxLength(100);
        b.Property(x => x.CountryCode).HasMaxLength(2);
        // IataCode is required and at most three characters, and the unique index allows each code
        // only once.
        b.HasIndex(x => x.IataCode).IsUnique();
    }
}

internal sealed class TravelBookingConfiguration : IEntityTypeConfiguration<TravelBooking>
{
    public void Configure(EntityTypeBuilder<TravelBooking> b)
    {
        BookingConfig.ConfigureBooking(b, "TravelBookings");
        b.Property(x => x.Pnr).HasMaxLength(8).IsRequired();
        b.Property(x => x.RefundReference).HasMaxLength(50);
        // The index is not unique, so lookups by Pnr are indexed but two bookings can share a Pnr.
        b.HasIndex(x => x.Pnr);
        b.HasMany(x => x.Passengers).WithOne().HasForeignKey(x => x.TravelBookingId)
            .OnDelete(DeleteBehavior.Cascade);
        b.HasMany(x => x.Segments).WithOne().HasForeignKey(x => x.TravelBookingId)
            .OnDelete(DeleteBehavior.Cascade);
        b.HasMany(x => x.Charges).WithOne().HasForeignKey(x => x.TravelBookingId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}

internal sealed class TravelPassengerConfiguration : IEntityTypeConfiguration<TravelPassenger>
{
    public void Configure(EntityTypeBuilder<TravelPassenger> b)
    {
        b.Property(x => x.FullName).HasMaxLength(150).IsRequired();
        b.Property(x => x.PassportNumber).HasMaxLength(500);
        b.Property(x => x.Nationality).HasMaxLength(2);
        b.Property(x => x.TicketNumber).HasMaxLength(20);
        b.Property(x => x.Mobile).HasMaxLength(20);
    }
}

internal sealed class FlightSegmentConfiguration : IEntityTypeConfiguration<FlightSegment>
{
    public void Configure(EntityTypeBuilder<FlightSegment> b)
    {
        // The constraint is raw SQL, so it must be updated by hand if either column is renamed. It
        // rejects equal times as well: departing 10:00 and arriving 10:00 fails.
        b.ToTable("FlightSegments",
            t => t.HasCheckConstraint("CK_FlightSegments_Times",
                "[ArrivalAt] > [DepartureAt]"));
        b.Property(x => x.FlightNumber).HasMaxLength(10);
        b.Property(x => x.OriginAirport).HasMaxLength(3);
        b.Property(x => x.DestinationAirport).HasMaxLength(3);
        // An airline cannot be deleted while any flight segment still references it.
        b.HasOne(x => x.Airline).WithMany()
            .HasForeignKey(x => x.AirlineId).OnDelete(DeleteBehavior.Restrict);
        b.HasIndex(x => x.DepartureAt);
    }
}

internal sealed class TravelChargeConfiguration : IEntityTypeConfiguration<TravelCharge>
{
    public void Configure(EntityTypeBuilder<TravelCharge> b)
        => BookingConfig.ConfigureCharge(b, "TravelCharges");
}

internal sealed class HotelConfiguration : IEntityTypeConfiguration<Hotel>
{
    public void Configure(EntityTypeBuilder<Hotel> b)
    {
        b.Property(x => x.NameEn).HasMaxLength(150).IsRequired();
        b.Property(x => x.NameAr).HasMaxLength(150).IsRequired();
        b.Property(x => x.City).HasMaxLength(100);
        b.Property(x => x.District).HasMaxLength(100);
        b.Property(x => x.Address).HasMaxLength(300);
        b.Property(x => x.ContactPerson).HasMaxLength(150);
        b.Property(x => x.Phone).HasMaxLength(20);
        b.Property(x => x.Email).HasMaxLength(200);
        // A corporate customer cannot be deleted while a hotel still references it.
        b.HasOne(x => x.CorporateCustomer).WithMany()
            .HasForeignKey(x => x.CorporateCustomerId).OnDelete(DeleteBehavior.Restrict);
    }
}

internal sealed class HotelBookingConfiguration : IEntityTypeConfiguration<HotelBooking>
{
    public void Configure(EntityTypeBuilder<HotelBooking> b)
    {
        BookingConfig.ConfigureBooking(b, "HotelBookings");
        b.Property(x => x.ConfirmationNumber).HasMaxLength(50);
        // A hotel that is still booked cannot be deleted. A booking's guests, transfers and
        // charges are deleted with it.
        b.HasOne(x => x.Hotel).WithMany()
            .HasForeignKey(x => x.HotelId).OnDelete(DeleteBehavior.Restrict);
        b.HasMany(x => x.Guests).WithOne().HasForeignKey(x => x.HotelBookingId)
            .OnDelete(DeleteBehavior.Cascade);
        b.HasMany(x => x.Transfers).WithOne().HasForeignKey(x => x.HotelBookingId)
            .OnDelete(DeleteBehavior.Cascade);
        b.HasMany(x => x.Charges).WithOne().HasForeignKey(x => x.HotelBookingId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}

internal sealed class HotelGuestConfiguration : IEntityTypeConfiguration<HotelGuest>
{
    public void Configure(EntityTypeBuilder<HotelGuest> b)
    {
        b.Property(x => x.FullName).HasMaxLength(150).IsRequired();
        b.Property(x => x.Mobile).HasMaxLength(20);
        b.Property(x => x.RoomNumber).HasMaxLength(20);
        b.Property(x => x.ReferenceNumber).HasMaxLength(50);
    }
}

internal sealed class HotelTransferConfiguration : IEntityTypeConfiguration<HotelTransfer>
{
    public void Configure(EntityTypeBuilder<HotelTransfer> b)
    {
        b.Property(x => x.FlightNumber).HasMaxLength(10);
        b.Property(x => x.PickupLocation).HasMaxLength(200);
        b.Property(x => x.DropoffLocation).HasMaxLength(200);
        // Transfers already cascade from their booking, and guests cascade from that same booking.
        // A cascade through the guest would give SQL Server two cascade paths to a transfer, which
        // it rejects. With NoAction, deleting a single guest that a transfer still references
        // fails at the database.
        b.HasOne(x => x.Guest).WithMany()
            .HasForeignKey(x => x.HotelGuestId).OnDelete(DeleteBehavior.NoAction);
        b.HasOne(x => x.Driver).WithMany()
            .HasForeignKey(x => x.DriverId).OnDelete(DeleteBehavior.Restrict);
        b.HasOne(x => x.Vehicle).WithMany()
            .HasForeignKey(x => x.VehicleId).OnDelete(DeleteBehavior.Restrict);
        // Indexed so that transfers can be looked up by their scheduled time.
        b.HasIndex(x => x.ScheduledAt);
    }
}

internal sealed class HotelChauffeurChargeConfiguration : IEntityTypeConfiguration<HotelChauffeurCharge>
{
    public void Configure(EntityTypeBuilder<HotelChauffeurCharge> b)
    {
        BookingConfig.ConfigureCharge(b, "HotelChauffeurCharges");
        // Charges and transfers both cascade from the hotel booking. For the same reason as the
        // guest link, the link from a charge to a transfer takes no database action. A transfer
        // that a charge still references therefore cannot be deleted on its own.
        b.HasOne(x => x.HotelTransfer).WithMany()
            .HasForeignKey(x => x.HotelTransferId).OnDelete(DeleteBehavior.NoAction);
    }
}
