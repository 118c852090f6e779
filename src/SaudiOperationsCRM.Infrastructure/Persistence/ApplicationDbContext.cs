/*
 * The EF Core context: the Identity tables plus one set per domain entity. The model comes from
 * the configurations in EntityConfigurations, and OnModelCreating adds what they leave open: the
 * keys and links of the system tables, restricted deletes where SQL Server would see several
 * cascade paths, decimal precision, concurrency tokens, soft-delete filters and the encrypted
 * passport number. Saving stamps the audit fields, renews concurrency stamps and writes one
 * ServiceStatusHistory row per booking status change raised by the saved entities.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.DomainEvents;
using SaudiOperationsCRM.Domain.Entities.AutoRental;
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Entities.Chauffeur;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.HotelChauffeur;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Entities.System;
using SaudiOperationsCRM.Domain.Entities.Travel;
using SaudiOperationsCRM.Domain.Entities.Zatca;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Infrastructure.Identity;

namespace SaudiOperationsCRM.Infrastructure.Persistence;

/// <summary>
/// Identity store and application data in one context, so UserManager and the services share
/// one scoped instance and one transaction.
/// </summary>
/// <remarks>
/// The clock and the current user are null at design time; the audit fields then take the
/// system time and "system".
/// </remarks>
public sealed class ApplicationDbContext(
    DbContextOptions<ApplicationDbContext> options,
    IFieldEncryptor encryptor,
    IClock? clock,
    ICurrentUser? currentUser)
    : IdentityDbContext<ApplicationUser, ApplicationRole, string>(options), IApplicationDbContext
{
    public DbSet<Company> Companies => Set<Company>();
    public DbSet<CorporateCustomer> CorporateCustomers => Set<CorporateCustomer>();
    public DbSet<CustomerContact> CustomerContacts => Set<CustomerContact>();
    public DbSet<CustomerAddress> CustomerAddresses => Set<CustomerAddress>();
    public DbSet<CustomerContract> CustomerContracts => Set<CustomerContract>();
    public DbSet<CustomerCreditLimit> CustomerCreditLimits => Set<CustomerCreditLimit>();
    public DbSet<CustomerDocument> CustomerDocuments => Set<CustomerDocument>();
    public DbSet<CustomerNote> CustomerNotes => Set<CustomerNote>();
    public DbSet<CustomerActivity> CustomerActivities => Set<CustomerActivity>();

    public DbSet<VehicleCategory> VehicleCategories => Set<VehicleCategory>();
    public DbSet<Vehicle> Vehicles => Set<Vehicle>();

    public DbSet<RentalBooking> RentalBookings => Set<RentalBooking>();
    public DbSet<RentalBookingCharge> RentalBookingCharges => Set<RentalBookingCharge>();
    public DbSet<RentalAgreement> RentalAgreements => Set<RentalAgreement>();

    public DbSet<Driver> Drivers => Set<Driver>();

    public DbSet<ChauffeurBooking> ChauffeurBookings => Set<ChauffeurBooking>();
    public DbSet<ChauffeurAssignment> ChauffeurAssignments => Set<ChauffeurAssignment>();
    public DbSet<ChauffeurCharge> ChauffeurCharges => Set<ChauffeurCharge>();

    public DbSet<Airline> Airlines => Set<Airline>();
    public DbSet<TravelBooking> TravelBookings => Set<TravelBooking>();
    public DbSet<TravelPassenger> TravelPassengers => Set<TravelPassenger>();
    public DbSet<FlightSegment> FlightSegments => Set<FlightSegment>();
    public DbSet<TravelCharge> TravelCharges => Set<TravelCharge>();

    public DbSet<Hotel> Hotels => Set<Hotel>();
    public DbSet<HotelBooking> HotelBookings => Set<HotelBooking>();
    public DbSet<HotelGuest> HotelGuests => Set<HotelGuest>();
    public DbSet<HotelTransfer> HotelTransfers => Set<HotelTransfer>();
    public DbSet<HotelChauffeurCharge> HotelChauffeurCharges => Set<HotelChauffeurCharge>();

    public DbSet<BusinessDivision> BusinessDivisions => Set<BusinessDivision>();
    public DbSet<ServiceTransaction> ServiceTransactions => Set<ServiceTransaction>();
    public DbSet<ServiceTransactionLine> ServiceTransactionLines => Set<ServiceTransactionLine>();
    public DbSet<ServiceAssignment> ServiceAssignments => Set<ServiceAssignment>();
    public DbSet<ServiceStatusHistory> ServiceStatusHistory => Set<ServiceStatusHistory>();

    public DbSet<BillingPeriod> BillingPeriods => Set<BillingPeriod>();
    public DbSet<Invoice> Invoices => Set<Invoice>();
    public DbSet<InvoiceLine> InvoiceLines => Set<InvoiceLine>();
    public DbSet<InvoiceTaxBreakdown> InvoiceTaxBreakdowns => Set<InvoiceTaxBreakdown>();
    public DbSet<Payment> Payments => Set<Payment>();
    public DbSet<InvoicePayment> InvoicePayments => Set<InvoicePayment>();
    public DbSet<CreditNote> CreditNotes => Set<CreditNote>();
    public DbSet<DebitNote> DebitNotes => Set<DebitNote>();
    public DbSet<CustomerLedgerEntry> CustomerLedgers => Set<CustomerLedgerEntry>();
    public DbSet<DocumentSequence> DocumentSequences => Set<DocumentSequence>();
    public DbSet<TaxCalculationAudit> TaxCalculationAudits => Set<TaxCalculationAudit>();

    public DbSet<ZatcaInvoice> ZatcaInvoices => Set<ZatcaInvoice>();
    public DbSet<ZatcaSubmission> ZatcaSubmissions => Set<ZatcaSubmission>();
    public DbSet<ZatcaResponse> ZatcaResponses => Set<ZatcaResponse>();
    public DbSet<ZatcaCertificate> ZatcaCertificates => Set<ZatcaCertificate>();
    public DbSet<ZatcaAuditLog> ZatcaAuditLogs => Set<ZatcaAuditLog>();

    public DbSet<Permission> Permissions => Set<Permission>();
    public DbSet<RolePermission> RolePermissions => Set<RolePermission>();
    public DbSet<AuditLog> AuditLogs => Set<AuditLog>();
    public DbSet<LoginHistory> LoginHistories => Set<LoginHistory>();
    public DbSet<ApplicationSetting> ApplicationSettings => Set<ApplicationSetting>();
    public DbSet<TaxConfiguration> TaxConfigurations => Set<TaxConfiguration>();
    public DbSet<CurrencyConfiguration> CurrencyConfigurations => Set<CurrencyConfiguration>();
    public DbSet<NotificationLog> NotificationLogs => Set<NotificationLog>();

    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);
        builder.ApplyConfigurationsFromAssembly(typeof(ApplicationDbContext).Assembly);

        builder.Entity<ApplicationUser>().Property(u => u.FullName).HasMaxLength(150);

        // The role side lives here because the domain cannot see ApplicationRole.
        builder.Entity<RolePermission>(b =>
        {
            b.HasIndex(rp => new { rp.RoleId, rp.PermissionId }).IsUnique();
            b.HasOne<ApplicationRole>().WithMany().HasForeignKey(rp => rp.RoleId);
            b.HasOne(rp => rp.Permission).WithMany().HasForeignKey(rp => rp.PermissionId);
        });
        builder.Entity<Permission>().HasIndex(p => p.Code).IsUnique();
        builder.Entity<ApplicationSetting>().HasIndex(s => s.Key).IsUnique();
        builder.Entity<TaxConfiguration>().HasIndex(t => t.Code).IsUnique();
        builder.Entity<DocumentSequence>().HasIndex(s => new { s.DocumentType, s.Year }).IsUnique();
        builder.Entity<ZatcaInvoice>().HasIndex(z => new { z.DocumentType, z.DocumentId }).IsUnique();

        // The response points at its submission; without this EF would add a second key column.
        builder.Entity<ZatcaSubmission>().HasOne(s => s.Response).WithOne()
            .HasForeignKey<ZatcaResponse>(r => r.ZatcaSubmissionId);

        // The column holds ciphertext (hence its length of 500); nulls are not converted.
        builder.Entity<TravelPassenger>().Property(p => p.PassportNumber)
            .HasConversion(v => encryptor.Encrypt(v!), v => encryptor.Decrypt(v));

        // Rates are fractions such as 0.1500 and the contract discount a percentage such as 7.5.
        builder.Entity<TaxConfiguration>().Property(t => t.Rate).HasPrecision(9, 4);
        builder.Entity<CustomerContract>().Property(c => c.DiscountPercent).HasPrecision(9, 4);

        // The tables whose lookups use IgnoreQueryFilters hide soft-deleted rows.
        SoftDelete<CorporateCustomer>(builder);
        SoftDelete<Vehicle>(builder);
        SoftDelete<Driver>(builder);
        SoftDelete<TaxConfiguration>(builder);
        SoftDelete<BusinessDivision>(builder);
        SoftDelete<Airline>(builder);

        foreach (var entity in builder.Model.GetEntityTypes())
        {
            if (typeof(IConcurrencyAware).IsAssignableFrom(entity.ClrType) && entity.BaseType is null)
                entity.FindProperty(nameof(IConcurrencyAware.ConcurrencyStamp))!.IsConcurrencyToken = true;

            // Decimals the configurations leave open: VAT rates take four places, quantities
            // three and amounts two.
            foreach (var property in entity.GetDeclaredProperties()
                         .Where(p => p.ClrType == typeof(decimal) || p.ClrType == typeof(decimal?)))
            {
                if (property.GetPrecision() is not null) continue;
                var (precision, scale) = property.Name switch { "VatRate" => (9, 4), "Quantity" => (18, 3), _ => (18, 2) };
                property.SetPrecision(precision);
                property.SetScale(scale);
            }

            // SQL Server refuses a table reached by two cascade paths (customer → invoice →
            // allocation and customer → payment → allocation, for example). A required link the
            // configurations leave at the default cascade therefore restricts when it points at
            // a master row; links from a document to its own lines keep cascading.
            foreach (var fk in entity.GetDeclaredForeignKeys())
            {
                if (fk.DeleteBehavior == DeleteBehavior.Cascade
                    && ((IConventionForeignKey)fk).GetDeleteBehaviorConfigurationSource() is null or ConfigurationSource.Convention
                    && RestrictedPrincipals.Contains(fk.PrincipalEntityType.ClrType))
                    fk.DeleteBehavior = DeleteBehavior.Restrict;
            }
        }
    }

    /// <summary>
    /// Master rows that documents point at: deleting one must never take documents with it.
    /// </summary>
    private static readonly HashSet<Type> RestrictedPrincipals =
    [
        typeof(Company), typeof(CorporateCustomer), typeof(BusinessDivision), typeof(TaxConfiguration),
        typeof(ServiceTransaction), typeof(ZatcaCertificate),
    ];

    private static void SoftDelete<T>(ModelBuilder builder) where T : AuditableEntity
        => builder.Entity<T>().HasQueryFilter(e => !e.IsDeleted);

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        var events = BeforeSave();
        var count = base.SaveChanges(acceptAllChangesOnSuccess);
        // The history rows are saved by a second pass, once the booking ids exist.
        return AddStatusHistory(events) ? count + SaveChanges(acceptAllChangesOnSuccess) : count;
    }

    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        var events = BeforeSave();
        var count = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        return AddStatusHistory(events)
            ? count + await SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken)
            : count;
    }

    /// <summary>
    /// Stamps added and modified rows, renews the concurrency stamp of modified rows and returns
    /// the entities that carry domain events, with their events.
    /// </summary>
    private List<(BaseEntity Entity, IDomainEvent[] Events)> BeforeSave()
    {
        var now = clock?.UtcNow ?? DateTime.UtcNow;
        var user = currentUser?.UserName ?? "system";
        var raised = new List<(BaseEntity, IDomainEvent[])>();

        foreach (var entry in ChangeTracker.Entries())
        {
            if (entry.Entity is AuditableEntity audited)
            {
                if (entry.State == EntityState.Added)
                {
                    audited.CreatedAt = now;
                    audited.CreatedBy = user;
                }
                else if (entry.State == EntityState.Modified)
                {
                    audited.UpdatedAt = now;
                    audited.UpdatedBy = user;
                }
            }

            // EF checks the original stamp in the WHERE clause and stores the new one.
            if (entry.State == EntityState.Modified && entry.Entity is IConcurrencyAware aware)
                aware.ConcurrencyStamp = Guid.NewGuid();

            if (entry.Entity is BaseEntity entity && entity.DomainEvents.Count > 0)
                raised.Add((entity, entity.DomainEvents.ToArray()));
        }
        return raised;
    }

    /// <summary>
    /// Clears the saved entities' events and queues one history row per status change; the ids
    /// are read now because new bookings only have them after the first save. Other events have
    /// no consumer and are dropped.
    /// </summary>
    private bool AddStatusHistory(List<(BaseEntity Entity, IDomainEvent[] Events)> raised)
    {
        var user = currentUser?.UserName ?? "system";
        var added = false;
        foreach (var (entity, events) in raised)
        {
            entity.ClearDomainEvents();
            foreach (var e in events.OfType<BookingStatusChangedEvent>())
            {
                ServiceStatusHistory.Add(new ServiceStatusHistory
                {
                    Division = e.Division,
                    SourceType = e.SourceType,
                    SourceId = e.SourceId(),
                    BookingReference = e.BookingReference,
                    FromStatus = e.FromStatus,
                    ToStatus = e.ToStatus,
                    Reason = e.Reason,
                    ChangedAt = e.OccurredAt,
                    ChangedBy = user,
                });
                added = true;
            }
        }
        return added;
    }
}
