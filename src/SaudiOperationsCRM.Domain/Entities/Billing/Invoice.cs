/*
 * Models a consolidated customer invoice as an aggregate that owns its lines, VAT summary and
 * settlement figures, and changes them only through methods that check the current status.
 * CreateDraft snapshots customer data and terms. While the invoice is a draft, AddTransaction
 * copies transaction lines in and reruns RecalculateTotals, so totals and the tax breakdown always
 * match the active lines. The workflow then runs SubmitForApproval, then Approve or Reject (which
 * returns to Draft), then Issue, which fixes the number and due date; Cancel works only before
 * issue. After issue, payments and credit or debit notes move the settlement accumulators, and
 * RefreshSettlementStatus rederives BalanceDue and the paid status.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.DomainEvents;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Domain.Entities.Billing;

/// <summary>
/// A consolidated invoice for one company and corporate customer over a period.
/// Carries ZATCA fields and a lifecycle: Draft → PendingApproval → Approved →
/// Issued / Cancelled. Issued invoices cannot be cancelled.
/// </summary>
public class Invoice : AuditableEntity, IConcurrencyAware
{
    private Invoice() { } // EF Core

    /// <summary>
    /// DraftReference identifies the invoice before issue. InvoiceNumber stays null until Issue
    /// assigns it, which is why the payment error message falls back to DraftReference.
    /// </summary>
    public string DraftReference { get; private set; } = string.Empty;
    public string? InvoiceNumber { get; private set; }
    /// <summary>
    /// Generated once in CreateDraft and carried in InvoiceIssuedEvent, so it stays the same
    /// through the whole lifecycle.
    /// </summary>
    public Guid Uuid { get; private set; }
    public int CompanyId { get; private set; }
    public Company Company { get; private set; } = default!;
    public int CorporateCustomerId { get; private set; }
    public CorporateCustomer CorporateCustomer { get; private set; } = default!;
    public int? BillingPeriodId { get; private set; }
    public BillingPeriod? BillingPeriod { get; private set; }
    public DateOnly PeriodStart { get; private set; }
    public DateOnly PeriodEnd { get; private set; }
    public DateOnly InvoiceDate { get; private set; }
    public DateOnly? DueDate { get; private set; }
    /// <summary>
    /// Copied from the customer when the draft is created. Issue adds it to the issue date to get
    /// DueDate, so a later change to the customer's terms does not affect this invoice.
    /// </summary>
    public int PaymentTermsDays { get; private set; }
    public string CurrencyCode { get; private set; } = "SAR";
    public PricingMode PricingMode { get; private set; }
    public InvoiceStatus Status { get; private set; }

    /// <summary>
    /// Customer names, VAT and CR numbers are snapshotted in CreateDraft, so the invoice keeps the
    /// values it was drafted with even if the customer record changes afterwards.
    /// </summary>
    public string CustomerNameEn { get; private set; } = string.Empty;
    public string CustomerNameAr { get; private set; } = string.Empty;
    public string CustomerVatNumber { get; private set; } = string.Empty;
    public string CustomerCrNumber { get; private set; } = string.Empty;
    public string? CustomerAddress { get; private set; }

    /// <summary>
    /// Written only by RecalculateTotals, as sums over active lines. GrandTotal is the sum of each
    /// line's own LineTotal; it is not recomputed here from taxable amount plus VAT.
    /// </summary>
    public decimal SubtotalAmount { get; private set; }
    public decimal DiscountAmount { get; private set; }
    public decimal TaxableAmount { get; private set; }
    public decimal VatAmount { get; private set; }
    public decimal GrandTotal { get; private set; }
    /// <summary>
    /// Stored from CreateDraft but never used in BalanceDue or in any status rule.
    /// </summary>
    public decimal PreviousBalance { get; private set; }
    /// <summary>
    /// Settlement accumulators. Only ApplyPayment, ApplyCreditNote and ApplyDebitNote change them,
    /// and each change is followed by a recomputation of BalanceDue.
    /// </summary>
    public decimal AmountPaid { get; private set; }
    public decimal CreditedAmount { get; private set; }
    public decimal DebitedAmount { get; private set; }
    /// <summary>GrandTotal + DebitedAmount − CreditedAmount − AmountPaid.</summary>
    public decimal BalanceDue { get; private set; }

    public ZatcaInvoiceType ZatcaInvoiceType { get; private set; } = ZatcaInvoiceType.Standard;

    // Approval / issue / cancel trail (segregation of duties)
    public string? SubmittedBy { get; private set; }
    public DateTime? SubmittedAt { get; private set; }
    public string? ApprovedBy { get; private set; }
    public DateTime? ApprovedAt { get; private set; }
    public string? IssuedBy { get; private set; }
    public DateTime? IssuedAt { get; private set; }
    public string? CancelledBy { get; private set; }
    public DateTime? CancelledAt { get; private set; }
    public string? CancellationReason { get; private set; }
    public string? RejectionReason { get; private set; }
    public string? Notes { get; set; }
    public ZatcaStatus ZatcaStatus { get; private set; }
    public string? ZatcaStatusMessage { get; private set; }
    public DateTime? EmailedAt { get; private set; }
    public bool IsDemoData { get; set; }
    public Guid ConcurrencyStamp { get; set; } = Guid.NewGuid();

    public List<InvoiceLine> Lines { get; private set; } = new();
    public List<InvoiceTaxBreakdown> TaxBreakdowns { get; private set; } = new();
    public List<InvoicePayment> Payments { get; private set; } = new();

    /// <summary>
    /// True for every status reached by issuing, so Cancel refuses all of them and credit or debit
    /// notes accept all of them. Draft, PendingApproval, Approved and Cancelled give false.
    /// </summary>
    public bool IsIssued =>
        Status is InvoiceStatus.Issued or InvoiceStatus.PartiallyPaid or InvoiceStatus.Paid or InvoiceStatus.Overdue;

    /// <summary>Create a Draft bound to a customer and billing period (multi-company aware).</summary>
    public static Invoice CreateDraft(string draftReference, Company company, CorporateCustomer customer,
        DateRange period, int? billingPeriodId, DateOnly invoiceDate, decimal previousBalance,
        string? customerAddress, ZatcaInvoiceType zatcaType)
    {
        // The period is validated and the customer must be Active before anything is built, so no
        // invoice object exists for an inactive customer.
        period.Validate();
        if (customer.Status != CustomerStatus.Active)
            throw new BusinessRuleException("Billing.CustomerNotActive", $"Customer {customer.NameEn} is not active.");

        return new Invoice
        {
            DraftReference = Guard.NotEmpty(draftReference, "Draft reference"),
            Uuid = Guid.NewGuid(),
            CompanyId = company.Id,
            Company = company,
            CorporateCustomerId = customer.Id,
            CorporateCustomer = customer,
            BillingPeriodId = billingPeriodId,
            PeriodStart = period.Start,
            PeriodEnd = period.End,
            InvoiceDate = invoiceDate,
            PaymentTermsDays = customer.PaymentTermsDays,
            PricingMode = customer.PricingMode,
            CustomerNameEn = customer.NameEn,
            CustomerNameAr = customer.NameAr,
            CustomerVatNumber = customer.VatNumber,
            CustomerCrNumber = customer.CrNumber,
            CustomerAddress = customerAddress,
            PreviousBalance = previousBalance,
            ZatcaInvoiceType = zatcaType,
        };
    }

    /// <summary>
    /// Add an eligible operational transaction, copying each of its lines.
    /// A transaction already on this invoice or not eligible for billing is rejected.
    /// </summary>
    public void AddTransaction(ServiceTransaction transaction, BusinessDivision division)
    {
        // The checks run in order: draft lock, customer, period, duplicate, eligibility. No line
        // is added until all of them pass, so a failed call leaves Lines untouched.
        EnsureDraft();
        if (transaction.CorporateCustomerId != CorporateCustomerId)
            throw new BusinessRuleException("Billing.WrongCustomer",
                $"Transaction {transaction.TransactionNumber} belongs to another customer.");

        // The time of day is dropped from ServiceDate before the period check and before the date
        // is copied onto each line.
        var serviceDate = DateOnly.FromDateTime(transaction.ServiceDate);
        var period = new DateRange(PeriodStart, PeriodEnd);
        if (!period.Contains(serviceDate))
            throw new BusinessRuleException("Billing.OutsidePeriod",
                $"Transaction {transaction.TransactionNumber} is outside the billing period.");

        // Only active lines count here, so a transaction whose lines on this invoice were
        // deactivated does not trigger the duplicate error.
        if (Lines.Any(l => l.IsActive && l.ServiceTransactionId == transaction.Id))
            throw new DuplicateBillingException($"Transaction {transaction.TransactionNumber} is already on this invoice.");

        // Eligibility is the transaction's own rule. The message carries its Status and
        // BillingStatus to explain the refusal.
        if (!transaction.IsEligibleForBilling)
            throw new DuplicateBillingException(
                $"Transaction {transaction.TransactionNumber} is not eligible for billing ({transaction.Status}/{transaction.BillingStatus}).");

        // Lines are copied in their LineNumber order, and numbering continues from Lines.Count.
        // For example, a three-line transaction added to an invoice that already has two lines
        // gets numbers 3, 4 and 5. The count includes inactive lines.
        foreach (var l in transaction.Lines.OrderBy(l => l.LineNumber))
        {
            // Amounts are copied exactly as the transaction line computed them, never
            // recalculated. TaxAmount becomes VatAmount and TotalAmount becomes LineTotal, and the
            // description joins the line text and the transaction text.
            Lines.Add(new InvoiceLine
            {
                LineNumber = Lines.Count + 1,
                ServiceTransactionId = transaction.Id,
                ServiceTransactionLineId = l.Id,
                BusinessDivisionId = division.Id,
                DivisionCode = division.Code,
                DivisionName = division.NameEn,
                DivisionNameAr = division.NameAr,
                BookingReference = transaction.BookingReference,
                TransactionNumber = transaction.TransactionNumber,
                ServiceDate = serviceDate,
                Description = $"{l.Description} – {transaction.Description}",
                Quantity = l.Quantity,
                UnitPrice = l.UnitPrice,
                GrossAmount = l.GrossAmount,
                DiscountAmount = l.DiscountAmount,
                TaxCategory = l.TaxCategory,
                VatRate = l.VatRate,
                ExemptionReasonCode = l.ExemptionReasonCode,
                ExemptionReason = l.ExemptionReason,
                TaxableAmount = l.TaxableAmount,
                VatAmount = l.TaxAmount,
                LineTotal = l.TotalAmount,
                IsActive = true,
            });
        }
        // Runs once, after the whole transaction is copied, so a successful call never leaves
        // lines that are missing from the totals.
        RecalculateTotals();
    }

    /// <summary>
    /// Rebuilds every line-derived figure from active lines only. BalanceDue also subtracts the
    /// settlement accumulators, so calling this after payments keeps them counted. For example, two
    /// 15% lines with taxable amounts 100 and 200 (VAT 15 and 30), plus one exempt line of 50, give
    /// a grand total of 395 and two breakdown rows: 300/45 and 50/0.
    /// </summary>
    public void RecalculateTotals()
    {
        var active = Lines.Where(l => l.IsActive).ToList();
        SubtotalAmount = active.Sum(l => l.GrossAmount);
        DiscountAmount = active.Sum(l => l.DiscountAmount);
        TaxableAmount = active.Sum(l => l.TaxableAmount);
        VatAmount = active.Sum(l => l.VatAmount);
        GrandTotal = active.Sum(l => l.LineTotal);
        BalanceDue = GrandTotal + DebitedAmount - CreditedAmount - AmountPaid;

        // The list is cleared first so groups from removed or deactivated lines do not survive.
        // The grouping key has four fields, so one category with two different exemption reasons
        // yields two rows.
        TaxBreakdowns.Clear();
        foreach (var grp in active.GroupBy(l => new { l.TaxCategory, l.VatRate, l.ExemptionReasonCode, l.ExemptionReason }))
        {
            TaxBreakdowns.Add(new InvoiceTaxBreakdown
            {
                TaxCategory = grp.Key.TaxCategory,
                VatRate = grp.Key.VatRate,
                ExemptionReasonCode = grp.Key.ExemptionReasonCode,
                ExemptionReason = grp.Key.ExemptionReason,
                TaxableAmount = grp.Sum(l => l.TaxableAmount),
                VatAmount = grp.Sum(l => l.VatAmount),
            });
        }
    }

    /// <summary>Division breakdown of the active lines (read-only).</summary>
    public IReadOnlyList<(DivisionCode Code, string Name, decimal Taxable, decimal Vat, decimal Total)>
        DivisionSubtotals() =>
        Lines.Where(l => l.IsActive)
            .GroupBy(l => new { l.DivisionCode, l.DivisionName })
            .OrderBy(g => g.Key.DivisionCode)
            .Select(g => (g.Key.DivisionCode, g.Key.DivisionName,
                g.Sum(l => l.TaxableAmount), g.Sum(l => l.VatAmount), g.Sum(l => l.LineTotal)))
            .ToList();

    /// <summary>
    /// Only a Draft can be submitted, and it needs at least one active line. Any reason left by an
    /// earlier rejection is cleared.
    /// </summary>
    public void SubmitForApproval(string user, DateTime utcNow)
    {
        EnsureStatus(InvoiceStatus.PendingApproval, InvoiceStatus.Draft);
        if (!Lines.Any(l => l.IsActive))
            throw new BusinessRuleException("Invoice.Empty", "An invoice must have at least one line.");
        Status = InvoiceStatus.PendingApproval;
        SubmittedBy = user;
        SubmittedAt = utcNow;
        RejectionReason = null;
    }

    public void Approve(string user, DateTime utcNow, bool enforceSegregationOfDuties = true)
    {
        EnsureStatus(InvoiceStatus.Approved, InvoiceStatus.PendingApproval);
        // The comparison ignores case, so user names that differ only in letter case count as the
        // same person. Passing false for enforceSegregationOfDuties skips this check.
        if (enforceSegregationOfDuties && string.Equals(SubmittedBy, user, StringComparison.OrdinalIgnoreCase))
            throw new BusinessRuleException("Invoice.SelfApproval", "The submitter cannot approve their own invoice.");
        Status = InvoiceStatus.Approved;
        ApprovedBy = user;
        ApprovedAt = utcNow;
    }

    /// <summary>
    /// Returns the invoice to Draft so its lines can be edited again. The reason is stored with the
    /// rejecting user appended in parentheses, and SubmittedBy stays until the next submission
    /// overwrites it.
    /// </summary>
    public void Reject(string user, string reason)
    {
        EnsureStatus(InvoiceStatus.Draft, InvoiceStatus.PendingApproval);
        Status = InvoiceStatus.Draft;
        RejectionReason = $"{Guard.NotEmpty(reason, "Reason")} ({user})";
    }

    /// <summary>Issue: assign the final number and due date.</summary>
    public void Issue(string invoiceNumber, DateOnly issueDate, string user, DateTime utcNow)
    {
        // Only an Approved invoice can be issued. The issue date replaces the draft's InvoiceDate,
        // and DueDate is that date plus PaymentTermsDays; for example, 30 terms days put it 30
        // days after issue.
        EnsureStatus(InvoiceStatus.Issued, InvoiceStatus.Approved);
        InvoiceNumber = Guard.NotEmpty(invoiceNumber, "Invoice number");
        InvoiceDate = issueDate;
        DueDate = issueDate.AddDays(PaymentTermsDays);
        IssuedBy = user;
        IssuedAt = utcNow;
        Status = InvoiceStatus.Issued;
        // Resetting to GrandTotal matches the full formula because payments and notes are accepted
        // only after issue, so their accumulators are still zero at this point.
        BalanceDue = GrandTotal;
        // Raised last, once the number, dates and status are all set.
        Raise(new InvoiceIssuedEvent(Uuid, invoiceNumber, GrandTotal));
    }

    public void Cancel(string user, string reason, DateTime utcNow)
    {
        // The issued check comes first so issued invoices get the credit-note message. Cancelled
        // invoices then fail in EnsureStatus with a transition error.
        if (IsIssued)
            throw new BusinessRuleException("Invoice.IssuedCannotCancel", "An issued invoice cannot be cancelled or modified; issue a credit note instead.");
        EnsureStatus(InvoiceStatus.Cancelled, InvoiceStatus.Draft, InvoiceStatus.PendingApproval, InvoiceStatus.Approved);
        Status = InvoiceStatus.Cancelled;
        CancelledBy = user;
        CancelledAt = utcNow;
        CancellationReason = Guard.NotEmpty(reason, "Reason");
        // Deactivating every line takes them out of the totals queries and the duplicate check.
        // RecalculateTotals is not called, so the stored totals keep their values from before
        // cancellation.
        foreach (var l in Lines) l.IsActive = false;
    }

    // ---- Settlement ----

    public void ApplyPayment(decimal amount)
    {
        // The amount must be positive, and only Issued, PartiallyPaid or Overdue invoices accept
        // payments. Paying exactly the balance is allowed. For example, with a balance of 1150,
        // paying 1000 leaves 150 and PartiallyPaid; paying 150 more brings it to 0 and Paid.
        Guard.Positive(amount, "Payment amount");
        if (Status is not (InvoiceStatus.Issued or InvoiceStatus.PartiallyPaid or InvoiceStatus.Overdue))
            throw new BusinessRuleException("Invoice.NotPayable",
                $"Invoice {InvoiceNumber ?? DraftReference} is {Status} and cannot receive payments.");
        if (amount > BalanceDue)
            throw new BusinessRuleException("Invoice.Overpayment",
                $"Allocation SAR {amount:N2} exceeds the balance due SAR {BalanceDue:N2}.");
        AmountPaid += amount;
        RefreshSettlementStatus();
    }

    public void ApplyCreditNote(decimal amount)
    {
        EnsureIssued();
        // The creditable amount ignores payments. For example, GrandTotal 1000 with no debits and
        // 300 already credited allows at most 700 more.
        if (amount > GrandTotal + DebitedAmount - CreditedAmount)
            throw new BusinessRuleException("CreditNote.Exceeds", "Credit note total exceeds the invoice's remaining creditable amount.");
        CreditedAmount += amount;
        RefreshSettlementStatus();
    }

    public void ApplyDebitNote(decimal amount)
    {
        // A debit note has no upper limit here. On a Paid invoice with payments, it makes
        // BalanceDue positive again, and RefreshSettlementStatus then sets PartiallyPaid.
        EnsureIssued();
        DebitedAmount += amount;
        RefreshSettlementStatus();
    }

    public void MarkOverdueIfDue(DateOnly today)
    {
        // Only Issued or PartiallyPaid move to Overdue. A null DueDate makes the lifted comparison
        // false, and the or-pattern binds before the && operator.
        if (Status is InvoiceStatus.Issued or InvoiceStatus.PartiallyPaid && DueDate < today && BalanceDue > 0)
            Status = InvoiceStatus.Overdue;
    }

    public void SetZatcaStatus(ZatcaStatus status, string? message)
    {
        // No status check applies, so this can be recorded in any lifecycle state.
        ZatcaStatus = status;
        ZatcaStatusMessage = message;
    }

    public void MarkEmailed(DateTime utcNow) => EmailedAt = utcNow;

    /// <summary>
    /// A balance of zero or below means Paid. Otherwise, if anything was paid or credited, the
    /// status becomes PartiallyPaid, except that Overdue is kept. With nothing paid or credited the
    /// status is left unchanged, so a debit note on an unpaid Issued invoice leaves it Issued.
    /// </summary>
    private void RefreshSettlementStatus()
    {
        BalanceDue = GrandTotal + DebitedAmount - CreditedAmount - AmountPaid;
        if (BalanceDue <= 0) Status = InvoiceStatus.Paid;
        else if (AmountPaid > 0 || CreditedAmount > 0)
            Status = Status == InvoiceStatus.Overdue ? InvoiceStatus.Overdue : InvoiceStatus.PartiallyPaid;
    }

    private void EnsureIssued()
    {
        if (!IsIssued) throw new BusinessRuleException("Invoice.NotIssued", "Only issued invoices can be adjusted with credit or debit notes.");
    }

    private void EnsureDraft()
    {
        if (Status != InvoiceStatus.Draft)
            throw new BusinessRuleException("Invoice.Locked", $"Invoice is {Status}; only drafts can be modified.");
    }

    private void EnsureStatus(InvoiceStatus target, params InvoiceStatus[] allowed)
    {
        // The target status is used only in the exception; allowed lists the states the move may
        // start from.
        if (!allowed.Contains(Status))
            throw new InvalidStatusTransitionException("Invoice", Status, target);
    }
}
