/*
 * Each class tells EF Core how one entity type maps to SQL Server: column sizes, indexes, check
 * constraints and foreign keys, applied when the model is built. The links between these entities
 * use Restrict deletes, so a referenced division, customer, invoice, tax configuration, driver or
 * vehicle cannot be deleted while rows still point to it. The one exception is transaction lines,
 * which go with their parent transaction. The check constraints apply in the database itself, so
 * rows written outside the application must obey them too.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;

namespace SaudiOperationsCRM.Infrastructure.Persistence.EntityConfigurations;

internal sealed class BusinessDivisionConfiguration : IEntityTypeConfiguration<BusinessDivision>
{
    public void Configure(EntityTypeBuilder<BusinessDivision> b)
    {
        b.Property(x => x.NameEn).HasMaxLength(100).IsRequired();
        b.Property(x => x.NameAr).HasMaxLength(100).IsRequired();
        b.Property(x => x.Prefix).HasMaxLength(5);
        // The database rejects a second division with the same Code on insert or update.
        b.HasIndex(x => x.Code).IsUnique();

        // There is no navigation on either side, only the foreign key, and Restrict stops the tax
        // configuration from being deleted while a division uses it as its default.
        b.HasOne<Domain.Entities.System.TaxConfiguration>()
         .WithMany()
         .HasForeignKey(x => x.DefaultTaxConfigurationId)
         .OnDelete(DeleteBehavior.Restrict);
    }
}

internal sealed class ServiceTransactionConfiguration : IEntityTypeConfiguration<ServiceTransaction>
{
    public void Configure(EntityTypeBuilder<ServiceTransaction> b)
    {
        b.ToTable("ServiceTransactions", t =>
        {
            t.HasCheckConstraint("CK_ServiceTransactions_Amounts",
                "[TaxableAmount] >= 0 AND [TaxAmount] >= 0 AND [TotalAmount] >= 0");
            // VatRate is a fraction, so 15 percent is stored as 0.15 and a value of 15 fails the
            // check. Null passes, and precision (9,4) keeps four decimals, such as 0.1500.
            t.HasCheckConstraint("CK_ServiceTransactions_VatRate",
                "[VatRate] IS NULL OR ([VatRate] >= 0 AND [VatRate] <= 1)");
        });

        b.Property(x => x.TransactionNumber).HasMaxLength(30).IsRequired();
        b.Property(x => x.ServiceType).HasMaxLength(100).IsRequired();
        b.Property(x => x.SourceType).HasMaxLength(50).IsRequired();
        b.Property(x => x.BookingReference).HasMaxLength(30).IsRequired();
        b.Property(x => x.Description).HasMaxLength(500).IsRequired();
        b.Property(x => x.InvoiceReference).HasMaxLength(30);
        b.Property(x => x.NonBillableReason).HasMaxLength(500);
        b.Property(x => x.Quantity).HasPrecision(18, 3);
        b.Property(x => x.VatRate).HasPrecision(9, 4);

        b.HasIndex(x => x.TransactionNumber).IsUnique();
        // This unique pair means a source record can yield at most one service transaction, so a
        // second insert with the same SourceType and SourceId fails.
        b.HasIndex(x => new { x.SourceType, x.SourceId }).IsUnique();
        // Column order matters here: lookups must filter on CorporateCustomerId, optionally
        // narrowed by BillingStatus and then a ServiceDate range, to use this index.
        b.HasIndex(x => new { x.CorporateCustomerId, x.BillingStatus, x.ServiceDate });
        b.HasIndex(x => x.InvoiceId);

        b.HasOne<CorporateCustomer>(x => x.CorporateCustomer)
         .WithMany()
        .HasForeignKey(x => x.CorporateCustomerId)
        .OnDelete(DeleteBehavior.Restrict);

        b.HasOne<BusinessDivision>(x => x.BusinessDivision)
         .WithMany()
         .HasForeignKey(x => x.BusinessDivisionId)
         .OnDelete(DeleteBehavior.Restrict);

        b.HasOne<Invoice>()
         .WithMany()
         .HasForeignKey(x => x.InvoiceId)
         .OnDelete(DeleteBehavior.Restrict);

        // Deleting a transaction deletes its lines too; this is the only cascade delete in these
        // mappings.
        b.HasMany(x => x.Lines)
         .WithOne(x => x.ServiceTransaction)
         .HasForeignKey(x => x.ServiceTransactionId)
         .OnDelete(DeleteBehavior.Cascade);

        // IsEligibleForBilling gets no column, so it exists only on the loaded object and cannot
        // be stored or filtered on in the database.
        b.Ignore(x => x.IsEligibleForBilling);
    }
}

internal sealed class ServiceTransactionLineConfiguration : IEntityTypeConfiguration<ServiceTransactionLine>
{
    public void Configure(EntityTypeBuilder<ServiceTransactionLine> b)
    {
        b.ToTable("ServiceTransactionLines", t =>
            t.HasCheckConstraint("CK_ServiceTransactionLines_Quantity", "[Quantity] > 0"));

        b.Property(x => x.ChargeType).HasMaxLength(30);
        b.Property(x => x.Description).HasMaxLength(300);
        b.Property(x => x.Quantity).HasPrecision(18, 3);
        b.Property(x => x.VatRate).HasPrecision(9, 4);
        b.Property(x => x.ExemptionReasonCode).HasMaxLength(20);
        b.Property(x => x.ExemptionReason).HasMaxLength(300);

        b.HasOne<Domain.Entities.System.TaxConfiguration>()
         .WithMany()
         .HasForeignKey(x => x.TaxConfigurationId)
         .OnDelete(DeleteBehavior.Restrict);
    }
}

internal sealed class ServiceAssignmentConfiguration : IEntityTypeConfiguration<ServiceAssignment>
{
    public void Configure(EntityTypeBuilder<ServiceAssignment> b)
    {
        b.ToTable("ServiceAssignments", t =>
            t.HasCheckConstraint("CK_ServiceAssignments_Window", "[EndAt] > [StartAt]"));

        b.Property(x => x.SourceType).HasMaxLength(50);
        b.Property(x => x.BookingReference).HasMaxLength(30);

        // The filtered indexes hold only active assignments, keyed by driver or vehicle and then
        // window. They are not unique, so the database does not stop two windows from overlapping.
        b.HasIndex(x => new { x.DriverId, x.StartAt, x.EndAt })
         .HasFilter("[IsActive] = 1");
        b.HasIndex(x => new { x.VehicleId, x.StartAt, x.EndAt })
         .HasFilter("[IsActive] = 1");
        b.HasIndex(x => new { x.SourceType, x.SourceId });

        b.HasOne<BusinessDivision>()
         .WithMany()
         .HasForeignKey(x => x.BusinessDivisionId)
         .OnDelete(DeleteBehavior.Restrict);

        b.HasOne<Domain.Entities.Chauffeur.Driver>()
         .WithMany()
         .HasForeignKey(x => x.DriverId)
         .OnDelete(DeleteBehavior.Restrict);

        b.HasOne<Domain.Entities.AutoRental.Vehicle>()
         .WithMany()
         .HasForeignKey(x => x.VehicleId)
         .OnDelete(DeleteBehavior.Restrict);
    }
}

internal sealed class ServiceStatusHistoryConfiguration : IEntityTypeConfiguration<ServiceStatusHistory>
{
    public void Configure(EntityTypeBuilder<ServiceStatusHistory> b)
    {
        // The table name is singular, unlike the other tables here.
        b.ToTable("ServiceStatusHistory");
        b.Property(x => x.SourceType).HasMaxLength(50);
        b.Property(x => x.BookingReference).HasMaxLength(30);
        b.Property(x => x.Reason).HasMaxLength(500);
        b.Property(x => x.ChangedBy).HasMaxLength(150);
        b.HasIndex(x => new { x.SourceType, x.SourceId });
    }
}

internal sealed class BillingPeriodConfiguration : IEntityTypeConfiguration<BillingPeriod>
{
    public void Configure(EntityTypeBuilder<BillingPeriod> b)
    {
        b.ToTable("BillingPeriods", t =>
            t.HasCheckConstraint("CK_BillingPeriods_Dates", "[EndDate] >= [StartDate]"));

        b.Property(x => x.Name).HasMaxLength(50);
        // Only an exact repeat of the same StartDate and EndDate pair is rejected; periods that
        // overlap with different bounds are allowed.
        b.HasIndex(x => new { x.StartDate, x.EndDate }).IsUnique();
    }
}
