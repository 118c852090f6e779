/*
 * Shared draft-then-issue lifecycle for adjustment notes. Initialize binds the note to an issued
 * invoice and copies that invoice's customer. While the note is a draft, AddLine prices each line
 * through the supplied tax calculator, numbers it in sequence and recomputes the note totals from
 * all lines. MarkIssued then records the number, user and time, and locks the note. Derived note
 * types call Initialize from their factories and MarkIssued from their Issue methods.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Domain.ValueObjects;

namespace SaudiOperationsCRM.Domain.Entities.Billing;

/// <summary>
/// Common behaviour for Credit and Debit Notes. Notes are drafted then issued with a
/// number; their lines are independent of the original invoice so corrections carry
/// their own VAT category and amounts. Every note references an issued invoice.
/// </summary>
public abstract class AdjustmentNoteBase<TLine> : AuditableEntity, IConcurrencyAware
    where TLine : AdjustmentNoteLine, new()
{
    /// <summary>
    /// Holds null until MarkIssued assigns it, so a draft is identified only by DraftReference.
    /// </summary>
    public string NoteNumber { get; protected set; } = default!;
    public string DraftReference { get; protected set; } = string.Empty;
    public int InvoiceId { get; protected set; }
    public Invoice Invoice { get; protected set; } = null!;
    public int CorporateCustomerId { get; protected set; }
    public DateOnly NoteDate { get; protected set; }
    /// <summary>
    /// Draft is the only state in which lines can be added or the note can be issued.
    /// </summary>
    public NoteStatus Status { get; protected set; }
    public string Reason { get; protected set; } = string.Empty;
    public List<TLine> Lines { get; protected set; } = [];

    public decimal TaxableAmount { get; protected set; }
    public decimal VatAmount { get; protected set; }
    public decimal TotalAmount { get; protected set; }

    public string IssuedBy { get; protected set; } = default!;
    public DateTime? IssuedAt { get; protected set; }
    /// <summary>
    /// Publicly settable, unlike the other note fields.
    /// </summary>
    public ZatcaStatus ZatcaStatus { get; set; }
    public Guid Uuid { get; protected set; } = Guid.NewGuid();
    public Guid ConcurrencyStamp { get; set; } = Guid.NewGuid();

    protected AdjustmentNoteBase() { }

    protected void Initialize(string draftReference, Invoice invoice, DateOnly date, string reason)
    {
        // This check runs before any field is assigned, so a rejected invoice leaves the note
        // untouched.
        if (!invoice.IsIssued)
        {
            throw new BusinessRuleException("Note.InvoiceNotIssued", "Credit/debit notes can only reference an issued invoice.");
        }

        DraftReference = Guard.NotEmpty(draftReference, "Reference");
        Invoice = invoice;
        InvoiceId = invoice.Id;
        CorporateCustomerId = invoice.CorporateCustomerId;
        NoteDate = date;
        Reason = Guard.NotEmpty(reason, "Reason");
    }

    public TLine AddLine(string description, decimal quantity, decimal unitPrice, TaxRate tax, PricingMode pricingMode, ITaxCalculator calculator)
    {
        if (Status != NoteStatus.Draft)
        {
            throw new BusinessRuleException("Note.Locked", "Only draft notes can be changed.");
        }

        tax.Validate();
        // The discount is always zero, so note lines carry no discount.
        var amounts = calculator.Calculate(quantity, unitPrice, 0m, tax.Rate, pricingMode);
        var line = new TLine
        {
            LineNumber = Lines.Count + 1,
            Description = Guard.NotEmpty(description, "Description"),
            Quantity = quantity,
            UnitPrice = unitPrice,
            TaxCategory = tax.Category,
            VatRate = tax.Rate,
            TaxableAmount = amounts.TaxableAmount,
            VatAmount = amounts.TaxAmount,
            LineTotal = amounts.TotalAmount,
        };
        Lines.Add(line);

        // Totals are summed again across every line rather than added to. For example, lines with
        // totals of 115 and 57.50 give a TotalAmount of 172.50.
        TaxableAmount = Lines.Sum(l => l.TaxableAmount);
        VatAmount = Lines.Sum(l => l.VatAmount);
        TotalAmount = Lines.Sum(l => l.LineTotal);

        return line;
    }

    protected void MarkIssued(string number, string user, DateTime utcNow)
    {
        if (Status != NoteStatus.Draft)
        {
            throw new InvalidStatusTransitionException(GetType().Name, Status, NoteStatus.Issued);
        }
        // An issued note must carry at least one line, so its totals come from actual lines.
        if (Lines.Count == 0)
        {
            throw new BusinessRuleException("Note.Empty", "A note must have at least one line.");
        }

        NoteNumber = number;
        IssuedBy = user;
        IssuedAt = utcNow;
        Status = NoteStatus.Issued;
    }
}

public abstract class AdjustmentNoteLine : AuditableEntity
{
    public int LineNumber { get; set; }
    public string Description { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public TaxCategoryCode TaxCategory { get; set; }
    public decimal VatRate { get; set; }
    public decimal TaxableAmount { get; set; }
    public decimal VatAmount { get; set; }
    public decimal LineTotal { get; set; }
}
