/*
 * EF Core context abstraction that exposes one DbSet per domain entity, grouped by area: CRM,
 * fleet, the four service families, shared operations, billing, ZATCA and system tables. Services
 * query these sets and stage changes on them, and nothing is written until SaveChangesAsync runs.
 * Every set is get-only, so callers can work with a set's contents but cannot replace the set
 * itself.
 */
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Domain.Entities.AutoRental;
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Entities.Chauffeur;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.HotelChauffeur;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Entities.System;
using SaudiOperationsCRM.Domain.Entities.Travel;
using SaudiOperationsCRM.Domain.Entities.Zatca;

namespace SaudiOperationsCRM.Application.Interfaces;

public interface IApplicationDbContext
{
    DbSet<Company> Companies { get; }
    DbSet<CorporateCustomer> CorporateCustomers { get; }
    DbSet<CustomerContact> CustomerContacts { get; }
    DbSet<CustomerAddress> CustomerAddresses { get; }
    DbSet<CustomerContract> CustomerContracts { get; }
    DbSet<CustomerCreditLimit> CustomerCreditLimits { get; }
    DbSet<CustomerDocument> CustomerDocuments { get; }
    DbSet<CustomerNote> CustomerNotes { get; }
    DbSet<CustomerActivity> CustomerActivities { get; }

    DbSet<VehicleCategory> VehicleCategories { get; }
    DbSet<Vehicle> Vehicles { get; }

    /// <summary>
    /// Each service family gets its own booking and charge sets, while the operations and billing
    /// sets below are not split by family.
    /// </summary>
    DbSet<RentalBooking> RentalBookings { get; }
    DbSet<RentalBookingCharge> RentalBookingCharges { get; }
    DbSet<RentalAgreement> RentalAgreements { get; }

    DbSet<Driver> Drivers { get; }

    DbSet<ChauffeurBooking> ChauffeurBookings { get; }
    DbSet<ChauffeurAssignment> ChauffeurAssignments { get; }
    DbSet<ChauffeurCharge> ChauffeurCharges { get; }

    DbSet<Airline> Airlines { get; }
    DbSet<TravelBooking> TravelBookings { get; }
    DbSet<TravelPassenger> TravelPassengers { get; }
    DbSet<FlightSegment> FlightSegments { get; }
    DbSet<TravelCharge> TravelCharges { get; }

    DbSet<Hotel> Hotels { get; }
    DbSet<HotelBooking> HotelBookings { get; }
    DbSet<HotelGuest> HotelGuests { get; }
    DbSet<HotelTransfer> HotelTransfers { get; }
    DbSet<HotelChauffeurCharge> HotelChauffeurCharges { get; }

    DbSet<BusinessDivision> BusinessDivisions { get; }
    DbSet<ServiceTransaction> ServiceTransactions { get; }
    DbSet<ServiceTransactionLine> ServiceTransactionLines { get; }
    DbSet<ServiceAssignment> ServiceAssignments { get; }
    /// <summary>
    /// The property name is singular (ServiceStatusHistory), unlike most sets here, and queries
    /// must use it as it stands.
    /// </summary>
    DbSet<ServiceStatusHistory> ServiceStatusHistory { get; }

    DbSet<BillingPeriod> BillingPeriods { get; }
    DbSet<Invoice> Invoices { get; }
    DbSet<InvoiceLine> InvoiceLines { get; }
    DbSet<InvoiceTaxBreakdown> InvoiceTaxBreakdowns { get; }
    DbSet<Payment> Payments { get; }
    DbSet<InvoicePayment> InvoicePayments { get; }
    DbSet<CreditNote> CreditNotes { get; }
    DbSet<DebitNote> DebitNotes { get; }
    /// <summary>
    /// The set is named CustomerLedgers but holds CustomerLedgerEntry rows.
    /// </summary>
    DbSet<CustomerLedgerEntry> CustomerLedgers { get; }
    DbSet<DocumentSequence> DocumentSequences { get; }
    DbSet<TaxCalculationAudit> TaxCalculationAudits { get; }

    /// <summary>
    /// Submissions and responses live in their own sets. ZatcaDocumentDto's Submissions count
    /// shows that one invoice can have several submissions.
    /// </summary>
    DbSet<ZatcaInvoice> ZatcaInvoices { get; }
    DbSet<ZatcaSubmission> ZatcaSubmissions { get; }
    DbSet<ZatcaResponse> ZatcaResponses { get; }
    DbSet<ZatcaCertificate> ZatcaCertificates { get; }
    DbSet<ZatcaAuditLog> ZatcaAuditLogs { get; }

    DbSet<Permission> Permissions { get; }
    DbSet<RolePermission> RolePermissions { get; }
    DbSet<AuditLog> AuditLogs { get; }
    DbSet<LoginHistory> LoginHistories { get; }
    DbSet<ApplicationSetting> ApplicationSettings { get; }
    DbSet<TaxConfiguration> TaxConfigurations { get; }
    DbSet<CurrencyConfiguration> CurrencyConfigurations { get; }
    DbSet<NotificationLog> NotificationLogs { get; }

    /// <summary>
    /// As with DbContext.SaveChangesAsync, this persists the pending changes from every set above
    /// together and returns the number of state entries written.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
