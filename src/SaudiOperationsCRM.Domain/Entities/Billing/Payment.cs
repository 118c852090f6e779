/*
 * Records a customer payment and spreads it over that customer's invoices. Payment.Record
 * validates and rounds the amount, then AllocateTo takes slices of the unallocated remainder,
 * applies each slice to an Invoice and keeps one InvoicePayment per slice in Allocations.
 * AllocatedAmount only grows through AllocateTo, so UnallocatedAmount and Status follow from the
 * allocations made on this instance. CustomerLedgerEntry holds a customer's debit and credit lines
 * with a stored running balance.
 */
using System;
using System.Collections.Generic;
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Domain.Entities.Billing;

public class Payment : AuditableEntity, IConcurrencyAware
{
    public string ReceiptNumber { get; private set; } = string.Empty;
    public PaymentStatus Status { get; private set; } = PaymentStatus.Recorded;

    /// <inheritdoc />
    public Guid ConcurrencyStamp { get; set; } = Guid.NewGuid();

    public List<InvoicePayment> Allocations { get; private set; } = new();

    /// <summary>
    /// Private, so instances built in code come through Record, which applies the amount and
    /// reference rules.
    /// </summary>
    private Payment()
    {
    }
    public int CorporateCustomerId { get; private set; }
    public CorporateCustomer CorporateCustomer { get; private set; } = null!;
    public DateOnly PaymentDate { get; private set; }
    public PaymentMethod Method { get; private set; }

    public decimal Amount { get; private set; }
    public decimal AllocatedAmount { get; private set; }
    public string? Reference { get; private set; }
    public string? BankName { get; private set; }
    public string? Notes { get; private set; }
    public bool IsDemoData { get; set; }

    /// <summary>
    /// Derived rather than stored: a payment of 1000 with 600 allocated leaves 400 available to
    /// later AllocateTo calls.
    /// </summary>
    public decimal UnallocatedAmount => Amount - AllocatedAmount;

    public static Payment Record(string receiptNumber, int customerId, DateOnly date,
        PaymentMethod method, decimal amount, string? reference, string? bankName, string? notes)
    {
        Guard.Positive(amount, "Payment amount");
        // The pattern groups the three methods before && applies, so a reference is required only
        // for bank transfer, card and cheque payments; other methods may leave it empty.
        if (method is PaymentMethod.BankTransfer or PaymentMethod.Card or PaymentMethod.Cheque
            && string.IsNullOrWhiteSpace(reference))
        {
            throw new BusinessRuleException("Payment.ReferenceRequired",
                $"A payment reference is required for {method} payments.");
        }

        return new Payment
        {
            ReceiptNumber = Guard.NotEmpty(receiptNumber, "Receipt number"),
            CorporateCustomerId = customerId,
            PaymentDate = date,
            Method = method,
            Amount = FinancialRounding.Round(amount),
            Reference = reference,
            BankName = bankName,
            Notes = notes,
        };
    }

    /// <summary>
    /// Allocates part of this payment to an invoice. A payment can be settled across many invoices
    /// and an invoice can be settled by many payments (partial, advance and over-payment supported).
    /// </summary>
    public InvoicePayment AllocateTo(Invoice invoice, decimal amount, DateTime utcNow)
    {
        // Rounded before any check, so the limit test, the invoice update and the stored
        // allocation all use the same value.
        amount = FinancialRounding.Round(amount);
        Guard.Positive(amount, "Allocation amount");

        // Both sides are compared by foreign-key id, so the invoice's CorporateCustomerId must be
        // populated for the check to pass.
        if (invoice.CorporateCustomerId != CorporateCustomerId)
        {
            throw new BusinessRuleException("Payment.WrongCustomer",
                "Payments can only be allocated to the same customer's invoices.");
        }
        if (amount > UnallocatedAmount)
        {
            throw new BusinessRuleException("Payment.OverAllocation",
                $"Allocation SAR {amount:N2} exceeds the unallocated amount SAR {UnallocatedAmount:N2}.");
        }

        // The invoice is updated before this payment's totals change; if ApplyPayment throws,
        // Allocations, AllocatedAmount and Status keep their previous values.
        invoice.ApplyPayment(amount);

        var allocation = new InvoicePayment { Invoice = invoice, InvoiceId = invoice.Id, Amount = amount, AllocatedAt = utcNow };
        Allocations.Add(allocation);
        AllocatedAmount += amount;
        // Example: amount 1000 with 600 already allocated; allocating 400 leaves 0 and sets
        // Allocated, while allocating 300 leaves 100 and sets PartiallyAllocated.
        Status = UnallocatedAmount == 0 ? PaymentStatus.Allocated : PaymentStatus.PartiallyAllocated;
        return allocation;
    }
}

/// <summary>
/// One allocation slice linking a payment to an invoice; the same invoice can appear in several of
/// these across different payments.
/// </summary>
public class InvoicePayment : AuditableEntity
{
    public int PaymentId { get; set; }
    public Payment Payment { get; set; } = null!;
    public int InvoiceId { get; set; }
    public Invoice Invoice { get; set; } = null!;
    public decimal Amount { get; set; }
    public DateTime AllocatedAt { get; set; }
}

/// <summary>
/// A customer ledger line projected from an invoice (debit), payment (credit) or credit note (credit).
/// The running balance is derived in execution order from these entries; it is never independent of them.
/// </summary>
public class CustomerLedgerEntry : AuditableEntity
{
    public int CorporateCustomerId { get; set; }
    public DateOnly EntryDate { get; set; }
    public LedgerEntryType EntryType { get; set; }
    public string ReferenceType { get; set; } = string.Empty;
    /// <summary>
    /// ReferenceType and ReferenceId together identify the invoice, payment or credit note the line
    /// was projected from; ReferenceNumber is that document's number.
    /// </summary>
    public int ReferenceId { get; set; }
    public string ReferenceNumber { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    public decimal RunningBalance { get; set; }
}
