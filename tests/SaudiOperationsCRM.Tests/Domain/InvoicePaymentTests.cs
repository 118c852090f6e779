/* Invoice and payment rules: consolidation of a transaction, approval and issue, cancellation, settlement. */
using SaudiOperationsCRM.Domain.DomainEvents;
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Services;
using SaudiOperationsCRM.Domain.ValueObjects;
using static SaudiOperationsCRM.Tests.Domain.DomainTestData;

namespace SaudiOperationsCRM.Tests.Domain;

/// <summary>
/// xUnit builds a new instance for each test, so every test gets a fresh _customer and fresh
/// invoices.
/// </summary>
public sealed class InvoicePaymentTests
{
    /// <summary>
    /// Now is 30 days after Start, later than the rental's completion at Start + 2 days.
    /// </summary>
    private static readonly DateTime Now = Start.AddDays(30);
    private readonly CorporateCustomer _customer = ActiveCustomer();
    private readonly BusinessDivision _division = new() { Id = 1, Code = DivisionCode.AutoRental, NameEn = "Auto Rental", NameAr = "تأجير" };

    /// <summary>A completed 2 × 200 rental at 15 % exclusive: taxable 400, VAT 60, total 460.</summary>
    private ServiceTransaction Transaction()
    {
        var booking = Rental(_customer);
        booking.Confirm(); booking.Start(); booking.Complete(Start.AddDays(2));
        var tx = ServiceTransaction.Create("TX-1", booking, _division);
        // At 15 % exclusive, 400 taxable gives 60 VAT and a 460 total; the Id is set only after
        // the line is added.
        tx.AddLine(booking.BillableCharges.Single(), new TaxRate(1, TaxCategoryCode.S, 0.15m), PricingMode.TaxExclusive, new TaxCalculator());
        tx.Id = 11;
        return tx;
    }

    private Invoice Draft(ServiceTransaction tx)
    {
        var invoice = Invoice.CreateDraft("DRF-1", new Company { Id = 1, NameEn = "Issuer" }, _customer,
            DateRange.Month(2026, 3), null, new DateOnly(2026, 3, 31), 0m, null, ZatcaInvoiceType.Standard);
        // After AddTransaction, MarkOnDraftInvoice(21) locks the transaction, so a second invoice
        // cannot take it.
        invoice.AddTransaction(tx, _division);
        tx.MarkOnDraftInvoice(21);
        return invoice;
    }

    private Invoice Issued()
    {
        // Submitting, approving and issuing in this order, with the approver different from the
        // submitter, is the path that reaches Issued.
        var invoice = Draft(Transaction());
        invoice.SubmitForApproval("maker", Now);
        invoice.Approve("checker", Now);
        invoice.Issue("INV-1", new DateOnly(2026, 4, 1), "checker", Now);
        return invoice;
    }

    [Fact]
    public void Transaction_is_consolidated_once_with_its_totals()
    {
        var tx = Transaction();
        var invoice = Draft(tx);

        // 400 taxable + 60 VAT = 460.
        Assert.Equal((400m, 60m, 460m), (invoice.TaxableAmount, invoice.VatAmount, invoice.GrandTotal));
        Assert.Equal(BillingStatus.Locked, tx.BillingStatus);
        Assert.Throws<DuplicateBillingException>(() => invoice.AddTransaction(tx, _division));
        // Releasing with the same invoice id 21 makes the transaction eligible for billing again.
        tx.ReleaseFromInvoice(21);
        Assert.True(tx.IsEligibleForBilling);
    }

    [Fact]
    public void Submitter_cannot_approve_and_issue_sets_due_date_and_event()
    {
        var invoice = Draft(Transaction());
        invoice.SubmitForApproval("maker", Now);
        // "MAKER" is refused for the submitter "maker", so the comparison of the two users ignores
        // case.
        Assert.Throws<BusinessRuleException>(() => invoice.Approve("MAKER", Now));
        // An invoice cannot be issued before it is approved.
        Assert.Throws<InvalidStatusTransitionException>(() => invoice.Issue("INV-1", new DateOnly(2026, 4, 1), "maker", Now));

        invoice.Approve("checker", Now);
        invoice.Issue("INV-1", new DateOnly(2026, 4, 1), "checker", Now);

        Assert.Equal(InvoiceStatus.Issued, invoice.Status);
        // 1 May is both 30 days and one month after the issue date of 1 April, so this check alone
        // does not show which rule produces the due date.
        Assert.Equal(new DateOnly(2026, 5, 1), invoice.DueDate);
        Assert.Equal(460m, Assert.Single(invoice.DomainEvents.OfType<InvoiceIssuedEvent>()).GrandTotal);
        // An issued invoice cannot be cancelled.
        Assert.Throws<BusinessRuleException>(() => invoice.Cancel("checker", "Wrong customer", Now));
    }

    [Fact]
    public void Payment_settles_partly_then_fully_and_refuses_overpayment()
    {
        var invoice = Issued();
        var payment = Payment.Record("RCP-1", _customer.Id, new DateOnly(2026, 4, 5), PaymentMethod.Cash, 500m, null, null, null);

        // 460 − 400 leaves 60 due, and the 500 payment keeps 100 unallocated.
        payment.AllocateTo(invoice, 400m, Now);
        Assert.Equal((InvoiceStatus.PartiallyPaid, 60m), (invoice.Status, invoice.BalanceDue));
        Assert.Equal(PaymentStatus.PartiallyAllocated, payment.Status);
        // 100 is still unallocated on the payment, but it is above the 60 due on the invoice.
        Assert.Throws<BusinessRuleException>(() => payment.AllocateTo(invoice, 100m, Now));   // above the balance due

        // This clears the invoice and leaves 40 of the payment unallocated.
        payment.AllocateTo(invoice, 60m, Now);
        Assert.Equal((InvoiceStatus.Paid, 0m), (invoice.Status, invoice.BalanceDue));
    }

    [Fact]
    public void Payment_needs_a_positive_amount_and_a_reference_for_bank_methods()
    {
        // A reference of only whitespace is refused for a bank transfer.
        Assert.Throws<BusinessRuleException>(() => Payment.Record("RCP-2", 7, new DateOnly(2026, 4, 5), PaymentMethod.BankTransfer, 100m, " ", null, null));
        Assert.Throws<BusinessRuleException>(() => Payment.Record("RCP-3", 7, new DateOnly(2026, 4, 5), PaymentMethod.Cash, 0m, null, null, null));
    }
}
