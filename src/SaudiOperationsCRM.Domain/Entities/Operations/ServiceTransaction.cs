/*
 * The net-revenue fact of one completed booking and its taxed lines. Create copies the booking's
 * identity, division and service details; AddLine prices one booking charge through the tax engine
 * and refreshes the totals. The billing state then runs Pending → Locked (on a draft invoice) →
 * Invoiced, and a cancelled draft releases it back to Pending.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Domain.Entities.Operations;

public class ServiceTransaction : AuditableEntity
{
    private ServiceTransaction() { }

    public string TransactionNumber { get; private set; } = string.Empty;
    public int CorporateCustomerId { get; private set; }
    public CorporateCustomer CorporateCustomer { get; private set; } = null!;
    public int BusinessDivisionId { get; private set; }
    public BusinessDivision BusinessDivision { get; private set; } = null!;
    public string ServiceType { get; private set; } = string.Empty;
    /// <summary>SourceType and SourceId identify the booking; the pair is unique.</summary>
    public string SourceType { get; private set; } = string.Empty;
    public int SourceId { get; private set; }
    public string BookingReference { get; private set; } = string.Empty;
    public string Description { get; private set; } = string.Empty;
    public DateTime ServiceDate { get; private set; }
    public DateTime? CompletedAt { get; private set; }
    /// <summary>Sum of the line quantities.</summary>
    public decimal Quantity { get; private set; }
    /// <summary>The lines' rate when they all share one, otherwise null.</summary>
    public decimal? VatRate { get; private set; }
    public decimal GrossAmount { get; private set; }
    public decimal DiscountAmount { get; private set; }
    public decimal TaxableAmount { get; private set; }
    public decimal TaxAmount { get; private set; }
    public decimal TotalAmount { get; private set; }
    public TransactionStatus Status { get; private set; }
    public BillingStatus BillingStatus { get; private set; }
    public int? InvoiceId { get; private set; }
    public string? InvoiceReference { get; private set; }
    public string? NonBillableReason { get; private set; }
    public bool IsDemoData { get; set; }
    public List<ServiceTransactionLine> Lines { get; private set; } = [];

    /// <summary>Active, not yet billed and not on any invoice.</summary>
    public bool IsEligibleForBilling =>
        Status == TransactionStatus.Active && BillingStatus == BillingStatus.Pending && InvoiceId is null;

    /// <summary>Opens the transaction of a completed (saved) booking; lines follow through AddLine.</summary>
    public static ServiceTransaction Create(string transactionNumber, BookingBase booking, BusinessDivision division)
    {
        if (booking.Status != BookingStatus.Completed)
            throw new BusinessRuleException("Transaction.BookingNotCompleted",
                $"Booking {booking.BookingNumber} is {booking.Status}; only completed bookings are billed.");
        if (division.Code != booking.Division)
            throw new BusinessRuleException("Transaction.WrongDivision",
                $"Booking {booking.BookingNumber} belongs to {booking.Division}, not {division.Code}.");

        return new ServiceTransaction
        {
            TransactionNumber = Guard.NotEmpty(transactionNumber, "Transaction number"),
            CorporateCustomerId = booking.CorporateCustomerId,
            BusinessDivisionId = division.Id,
            ServiceType = booking.ServiceType,
            SourceType = booking.SourceType,
            SourceId = booking.Id,
            BookingReference = booking.BookingNumber,
            Description = booking.ServiceDescription ?? booking.ServiceType,
            ServiceDate = booking.ServiceDate,
            CompletedAt = booking.CompletedAt,
            Status = TransactionStatus.Active,
            BillingStatus = BillingStatus.Pending,
        };
    }

    /// <summary>Prices one booking charge at the given (validated) tax rate and adds it as the next line.</summary>
    public ServiceTransactionLine AddLine(BookingChargeBase charge, TaxRate tax, PricingMode pricingMode, ITaxCalculator calculator)
    {
        if (BillingStatus != BillingStatus.Pending || InvoiceId is not null)
            throw new BusinessRuleException("Transaction.Locked", $"Transaction {TransactionNumber} is already billed.");
        tax.Validate();
        var amounts = calculator.Calculate(charge.Quantity, charge.UnitPrice, charge.DiscountAmount, tax.Rate, pricingMode);
        var line = new ServiceTransactionLine
        {
            LineNumber = Lines.Count + 1,
            ChargeType = charge.ChargeType,
            Description = charge.Description,
            Quantity = charge.Quantity,
            UnitPrice = charge.UnitPrice,
            GrossAmount = amounts.GrossAmount,
            DiscountAmount = amounts.DiscountAmount,
            TaxCategory = tax.Category,
            VatRate = tax.Rate,
            ExemptionReasonCode = tax.ExemptionReasonCode,
            ExemptionReason = tax.ExemptionReason,
            TaxConfigurationId = tax.TaxConfigurationId,
            TaxableAmount = amounts.TaxableAmount,
            TaxAmount = amounts.TaxAmount,
            TotalAmount = amounts.TotalAmount,
        };
        Lines.Add(line);

        Quantity = Lines.Sum(l => l.Quantity);
        VatRate = Lines.Select(l => l.VatRate).Distinct().Count() == 1 ? line.VatRate : null;
        GrossAmount = Lines.Sum(l => l.GrossAmount);
        DiscountAmount = Lines.Sum(l => l.DiscountAmount);
        TaxableAmount = Lines.Sum(l => l.TaxableAmount);
        TaxAmount = Lines.Sum(l => l.TaxAmount);
        TotalAmount = Lines.Sum(l => l.TotalAmount);
        return line;
    }

    /// <summary>Locks the transaction to a draft invoice (after Invoice.AddTransaction accepted it).</summary>
    public void MarkOnDraftInvoice(int invoiceId)
    {
        if (!IsEligibleForBilling)
            throw new DuplicateBillingException($"Transaction {TransactionNumber} is not eligible for billing ({Status}/{BillingStatus}).");
        InvoiceId = invoiceId;
        BillingStatus = BillingStatus.Locked;
    }

    /// <summary>The draft invoice it is locked to was issued under the given number.</summary>
    public void MarkInvoiced(int invoiceId, string invoiceNumber)
    {
        EnsureLockedTo(invoiceId, BillingStatus.Invoiced);
        BillingStatus = BillingStatus.Invoiced;
        InvoiceReference = Guard.NotEmpty(invoiceNumber, "Invoice number");
    }

    /// <summary>The draft invoice it is locked to was cancelled: back to the unbilled pool.</summary>
    public void ReleaseFromInvoice(int invoiceId)
    {
        EnsureLockedTo(invoiceId, BillingStatus.Pending);
        InvoiceId = null;
        InvoiceReference = null;
        BillingStatus = BillingStatus.Pending;
    }

    private void EnsureLockedTo(int invoiceId, BillingStatus target)
    {
        if (BillingStatus != BillingStatus.Locked || InvoiceId != invoiceId)
            throw new InvalidStatusTransitionException("ServiceTransaction", BillingStatus, target);
    }
}

/// <summary>One taxed line, copied 1:1 into an invoice line.</summary>
public class ServiceTransactionLine : AuditableEntity
{
    public int ServiceTransactionId { get; set; }
    public ServiceTransaction ServiceTransaction { get; set; } = null!;
    public int LineNumber { get; set; }
    public string ChargeType { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal GrossAmount { get; set; }
    public decimal DiscountAmount { get; set; }
    public TaxCategoryCode TaxCategory { get; set; }
    public decimal VatRate { get; set; }
    public string? ExemptionReasonCode { get; set; }
    public string? ExemptionReason { get; set; }
    public int? TaxConfigurationId { get; set; }
    public decimal TaxableAmount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
}
