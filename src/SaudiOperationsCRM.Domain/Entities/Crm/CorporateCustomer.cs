/*
 * The corporate customer aggregate, shared by all four divisions. Register opens a Prospect;
 * Activate (with a contact and a credit limit on file) makes it Active, the only state that can
 * book or be invoiced, and Suspend puts it on hold. SetCreditLimit closes the open limit and appends
 * the new one; CurrentCreditLimit reads the limit in force on a date. ApplyLedgerMovement keeps the
 * outstanding balance in step with the customer ledger, and LogActivity records the timeline.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Domain.Entities.Crm;

/// <summary>
/// Holds one customer's profile, status, credit-limit history and ledger balance behind mostly
/// private setters, so changes go through methods that check their input and throw
/// BusinessRuleException or InvalidStatusTransitionException on bad values. Register fills the
/// identity fields, then reuses UpdateProfile and ConfigurePaymentTerms, so new and edited
/// customers pass the same checks. The methods here only append to the child lists.
/// BookingBase.InitializeBooking refuses any customer whose Status is not Active.
/// </summary>
public class CorporateCustomer : AuditableEntity
{
    /// <summary>
    /// With the constructor private, code outside the class creates customers only through
    /// Register, which sets Prospect status and runs the field checks.
    /// </summary>
    private CorporateCustomer() { }

    public string CustomerCode { get; private set; } = string.Empty;
    public string NameEn { get; private set; } = string.Empty;
    public string NameAr { get; private set; } = string.Empty;
    public string CrNumber { get; private set; } = string.Empty;
    public string VatNumber { get; private set; } = string.Empty;
    public CustomerCategory Category { get; private set; }
    public CustomerStatus Status { get; private set; }
    public string? StatusReason { get; private set; }
    public string? AccountManagerUserId { get; private set; }
    public string? AccountManagerName { get; private set; }
    public int PaymentTermsDays { get; private set; }
    public PricingMode PricingMode { get; private set; }
    public string? Email { get; private set; }
    public string? Mobile { get; private set; }
    public string? Website { get; private set; }
    /// <summary>Debits minus credits posted to the customer ledger.</summary>
    public decimal OutstandingBalance { get; private set; }
    public DateTime? ActivatedAt { get; private set; }
    public bool IsDemoData { get; set; }

    public List<CustomerContact> Contacts { get; private set; } = [];
    public List<CustomerAddress> Addresses { get; private set; } = [];
    public List<CustomerContract> Contracts { get; private set; } = [];
    /// <summary>
    /// Kept as history: SetCreditLimit never removes rows; it only sets EffectiveTo on open ones
    /// before appending the new limit.
    /// </summary>
    public List<CustomerCreditLimit> CreditLimits { get; private set; } = [];
    public List<CustomerNote> Notes { get; private set; } = [];
    public List<CustomerDocument> Documents { get; private set; } = [];
    public List<CustomerActivity> Activities { get; private set; } = [];

    public static CorporateCustomer Register(string customerCode, string nameEn, string nameAr, string crNumber,
        string vatNumber, CustomerCategory category, int paymentTermsDays, PricingMode pricingMode,
        string? email, string? mobile)
    {
        // Code, CR and VAT are checked in this order inside the initializer, so the first empty
        // one throws before any name or terms check runs.
        var customer = new CorporateCustomer
        {
            CustomerCode = Guard.NotEmpty(customerCode, "Customer code"),
            CrNumber = Guard.NotEmpty(crNumber, "CR number"),
            VatNumber = Guard.NotEmpty(vatNumber, "VAT number"),
            Status = CustomerStatus.Prospect,
        };
        customer.UpdateProfile(nameEn, nameAr, category, email, mobile, null);
        customer.ConfigurePaymentTerms(paymentTermsDays, pricingMode);
        return customer;
    }

    /// <summary>
    /// Replaces every profile field on each call, so null for email, mobile or website clears a
    /// stored value. Both names must be non-empty.
    /// </summary>
    public void UpdateProfile(string nameEn, string nameAr, CustomerCategory category, string? email, string? mobile, string? website)
    {
        NameEn = Guard.NotEmpty(nameEn, "Name");
        NameAr = Guard.NotEmpty(nameAr, "Arabic name");
        Category = category;
        Email = email;
        Mobile = mobile;
        Website = website;
    }

    public void ConfigurePaymentTerms(int paymentTermsDays, PricingMode pricingMode)
    {
        // Zero days passes and only a negative count is refused; the throw comes before both
        // assignments, so neither field changes.
        if (paymentTermsDays < 0)
            throw new BusinessRuleException("Customer.PaymentTerms", "Payment terms cannot be negative.");
        PaymentTermsDays = paymentTermsDays;
        PricingMode = pricingMode;
    }

    public void AssignAccountManager(string? userId, string? name)
    {
        AccountManagerUserId = userId;
        AccountManagerName = name;
    }

    /// <summary>Closes every open limit the day before the new one starts, then appends it.</summary>
    public void SetCreditLimit(decimal amount, DateOnly effectiveFrom, string approvedBy, string? reason)
    {
        // The guard sees the unrounded amount. Zero is accepted and stored as a zero limit, which
        // still counts as a limit for Activate.
        Guard.NotNegative(amount, "Credit limit");
        // Example: with an open limit from day 1, a new limit from day 10 closes the old one on
        // day 9, so the ranges meet without overlap. The new row is appended after this loop, so
        // it stays open.
        foreach (var open in CreditLimits.Where(l => l.EffectiveTo is null))
            open.EffectiveTo = effectiveFrom.AddDays(-1);
        CreditLimits.Add(new CustomerCreditLimit
        {
            Amount = FinancialRounding.Round(amount),
            EffectiveFrom = effectiveFrom,
            ApprovedBy = approvedBy,
            Reason = reason,
        });
    }

    /// <summary>The latest-starting limit in force on the date, or 0 when none is.</summary>
    public decimal CurrentCreditLimit(DateOnly asOf) =>
        CreditLimits.Where(l => l.EffectiveFrom <= asOf && (l.EffectiveTo is null || l.EffectiveTo >= asOf))
            .OrderByDescending(l => l.EffectiveFrom).Select(l => l.Amount).FirstOrDefault();

    /// <summary>
    /// The flags are stored as given and flags on existing contacts are left alone, so several
    /// contacts can be primary or billing at once.
    /// </summary>
    public CustomerContact AddContact(string name, string? jobTitle, string? email, string? mobile, bool isPrimary, bool isBilling)
    {
        var contact = new CustomerContact
        {
            Name = Guard.NotEmpty(name, "Contact name"), JobTitle = jobTitle, Email = email, Mobile = mobile,
            IsPrimary = isPrimary, IsBilling = isBilling,
        };
        Contacts.Add(contact);
        return contact;
    }

    public void AddAddress(CustomerAddress address) => Addresses.Add(address);

    public CustomerContract AddContract(string contractNumber, DateOnly startDate, DateOnly endDate, string? terms, decimal discountPercent)
    {
        // Equal start and end dates pass, giving a one-day contract, and discounts of exactly 0
        // and 100 are allowed. Every new contract starts Active.
        if (endDate < startDate)
            throw new BusinessRuleException("Contract.Dates", "Contract end date cannot be before the start date.");
        if (discountPercent is < 0m or > 100m)
            throw new BusinessRuleException("Contract.Discount", "Contract discount must be between 0 and 100 percent.");
        var contract = new CustomerContract
        {
            ContractNumber = Guard.NotEmpty(contractNumber, "Contract number"), StartDate = startDate, EndDate = endDate,
            Terms = terms, DiscountPercent = discountPercent, Status = ContractStatus.Active,
        };
        Contracts.Add(contract);
        return contract;
    }

    public void AddNote(string text, string author) =>
        Notes.Add(new CustomerNote { Text = Guard.NotEmpty(text, "Note"), Author = author });

    /// <summary>Needs the Contacts and CreditLimits collections loaded: both must hold an entry.</summary>
    public void Activate(DateTime utcNow)
    {
        // Only an already Active customer is refused, so both a Prospect and a Suspended customer
        // can be activated here.
        if (Status == CustomerStatus.Active)
            throw new InvalidStatusTransitionException("CorporateCustomer", Status, CustomerStatus.Active);
        if (Contacts.Count == 0)
            throw new BusinessRuleException("Customer.NoContact", "Add a contact before activating the customer.");
        // Counts rows, not the limit in force, so a closed or zero limit satisfies this check.
        if (CreditLimits.Count == 0)
            throw new BusinessRuleException("Customer.NoCreditLimit", "Set a credit limit before activating the customer.");
        Status = CustomerStatus.Active;
        // Clearing the reason drops the text Suspend stored. ActivatedAt is overwritten on every
        // reactivation, so it holds the latest one.
        StatusReason = null;
        ActivatedAt = utcNow;
    }

    public void Suspend(string reason)
    {
        if (Status != CustomerStatus.Active)
            throw new InvalidStatusTransitionException("CorporateCustomer", Status, CustomerStatus.Suspended);
        // The reason is checked before Status changes, so an empty reason leaves the customer
        // Active.
        StatusReason = Guard.NotEmpty(reason, "Reason");
        Status = CustomerStatus.Suspended;
    }

    /// <summary>
    /// Stamps OccurredAt from the system clock, not from a passed-in time as Activate does. The
    /// description is not checked.
    /// </summary>
    public void LogActivity(string activityType, string description) =>
        Activities.Add(new CustomerActivity
        {
            OccurredAt = DateTime.UtcNow, ActivityType = Guard.NotEmpty(activityType, "Activity type"), Description = description,
        });

    /// <summary>Adds debit minus credit to the outstanding balance and returns the new balance.</summary>
    public decimal ApplyLedgerMovement(decimal debit, decimal credit)
    {
        // No sign check or rounding is applied. A debit of 1000 and then a credit of 400 give 600,
        // and credits above debits take the balance below zero.
        OutstandingBalance += debit - credit;
        return OutstandingBalance;
    }
}
