/*
 * Serves the back-office customer screens by turning filters and edit requests into queries and
 * domain calls on corporate customers, with one unit of work per call. Reads use no-tracking
 * queries and project straight into DTOs. Writes follow the same path: validate the request, load
 * the tracked customer with only the collections the domain method needs, call that method, then
 * save. The detail view also totals the open service work that counts against the credit limit.
 * Documents go to file storage under a per-customer folder, and only the returned stored name is
 * recorded in the database.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Application.Features.Customers;

public sealed class CustomerService : ICustomerService
{
    /// <summary>
    /// Compared against the lower-cased extension, so "Report.PDF" is accepted as ".pdf".
    /// </summary>
    private static readonly string[] AllowedExtensions = [".pdf", ".png", ".jpg", ".jpeg", ".docx", ".xlsx"];

    /// <summary>
    /// Injected collaborators are kept for the service's lifetime and are only read after
    /// construction.
    /// </summary>
    private IApplicationDbContext db;
    private IDocumentNumberGenerator numbers;
    private ICurrentUser user;
    private IClock clock;
    private IFileStorage files;
    private IValidator<RegisterCustomerRequest> registerValidator;
    private IValidator<ContactRequest> contactValidator;
    private IValidator<AddressRequest> addressValidator;
    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes, matching the 10 MB in the error message.
    /// </summary>
    private const long MaxDocumentBytes = 10 * 1024 * 1024;
    public CustomerService(IApplicationDbContext db, IDocumentNumberGenerator numbers, ICurrentUser user, IClock clock, IFileStorage files, IValidator<RegisterCustomerRequest> registerValidator, IValidator<ContactRequest> contactValidator, IValidator<AddressRequest> addressValidator)
    {
        this.db = db;
        this.numbers = numbers;
        this.user = user;
        this.clock = clock;
        this.files = files;
        this.registerValidator = registerValidator;
        this.contactValidator = contactValidator;
        this.addressValidator = addressValidator;
    }

    /// <summary>
    /// Each filter is applied only when it is set, so an empty filter lists every customer. Paging
    /// is delegated to ToPagedAsync using the same filter object.
    /// </summary>
    public Task<PagedResult<CustomerListItemDto>> ListAsync(CustomerFilter f, CancellationToken ct = default)
    {
        var q = db.CorporateCustomers.AsNoTracking();
        if (f.Status.HasValue) q = q.Where(c => c.Status == f.Status);
        if (f.Category.HasValue) q = q.Where(c => c.Category == f.Category);
        // The search term is matched as a substring against five fields at once, so "1010" can hit
        // a CR number or a customer code.
        if (!string.IsNullOrWhiteSpace(f.Search))
            q = q.Where(c => c.NameEn.Contains(f.Search) || c.NameAr.Contains(f.Search)
                             || c.CustomerCode.Contains(f.Search) || c.CrNumber.Contains(f.Search)
                             || c.VatNumber.Contains(f.Search));
        // Ordering by English name happens before paging so each page is cut from a fixed
        // sequence.
        return q.OrderBy(c => c.NameEn)
            .Select(c => new CustomerListItemDto(c.Id, c.CustomerCode, c.NameEn, c.NameAr, c.CrNumber,
                c.VatNumber, c.Category, c.Status, c.AccountManagerName, c.PaymentTermsDays,
                c.OutstandingBalance, c.IsDemoData))
            .ToPagedAsync(f, ct);
    }

    public async Task<IReadOnlyList<LookupDto>> LookupAsync(bool activeOnly, CancellationToken ct = default)
    {
        // When activeOnly is false the condition is true for every row, so all statuses are
        // returned.
        return await db.CorporateCustomers.AsNoTracking()
            .Where(c => !activeOnly || c.Status == CustomerStatus.Active)
            .OrderBy(c => c.NameEn)
            .Select(c => new LookupDto(c.Id, c.NameEn, c.NameAr, c.CustomerCode))
            .ToListAsync(ct);
    }

    public async Task<CustomerDetailDto> GetAsync(int id, CancellationToken ct = default)
    {
        // AsSplitQuery loads the six collections in separate queries rather than one wide join of
        // every combination.
        CorporateCustomer c = await db.CorporateCustomers.AsNoTracking()
            .Include(x => x.Contacts).Include(x => x.Addresses).Include(x => x.Contracts)
            .Include(x => x.CreditLimits).Include(x => x.Notes).Include(x => x.Documents)
            .AsSplitQuery().FirstOrDefaultAsync(x => x.Id == id, ct)
            ?? throw new NotFoundException("CorporateCustomer", id);
        // Held is the total of active transactions still Pending or Locked on a draft. The nullable
        // cast makes an empty set sum to null, which becomes 0.
        decimal held = await db.ServiceTransactions
            .Where(t => t.CorporateCustomerId == id && t.Status == TransactionStatus.Active
                        && (t.BillingStatus == BillingStatus.Pending || t.BillingStatus == BillingStatus.Locked))
            .SumAsync(t => (decimal?)t.TotalAmount, ct) ?? 0m;
        // The ceiling is the limit in force on today's date in Riyadh, not the latest entry in the
        // history.
        decimal ceiling = c.CurrentCreditLimit(clock.TodayInRiyadh);
        // Example: outstanding 30,000 plus held 15,000 against a 60,000 ceiling gives 75.0. A zero
        // ceiling reports 0 instead of dividing by zero. Rounding to one decimal uses the default
        // to-even rule, so 1/3 shows as 33.3.
        decimal used = ceiling > 0 ? Math.Round((c.OutstandingBalance + held) / ceiling * 100m, 1) : 0m;
        // Contracts, credit limits and notes are listed newest first. Documents flagged as deleted
        // are left out.
        return new CustomerDetailDto(c.Id, c.CustomerCode, c.NameEn, c.NameAr, c.CrNumber, c.VatNumber,
            c.Category, c.Status, c.StatusReason, c.AccountManagerUserId, c.AccountManagerName,
            c.PaymentTermsDays, c.PricingMode, c.Email, c.Mobile, c.Website,
            c.OutstandingBalance, ceiling, held, used, c.ActivatedAt, c.IsDemoData,
            c.Contacts.Select(x => new ContactDto(x.Id, x.Name, x.JobTitle, x.Email, x.Mobile, x.IsPrimary, x.IsBilling)).ToList(),
            c.Addresses.Select(x => new AddressDto(x.Id, x.Type, x.BuildingNumber, x.Street, x.District, x.City, x.PostalCode, x.AdditionalNumber, x.ShortAddress, x.IsDefault)).ToList(),
            c.Contracts.OrderByDescending(x => x.StartDate).Select(x => new ContractDto(x.Id, x.ContractNumber, x.StartDate, x.EndDate, x.DiscountPercent, x.Terms, x.Status)).ToList(),
            c.CreditLimits.OrderByDescending(x => x.EffectiveFrom).Select(x => new CreditLimitDto(x.Id, x.Amount, x.EffectiveFrom, x.EffectiveTo, x.ApprovedBy, x.Reason)).ToList(),
            c.Notes.OrderByDescending(x => x.CreatedAt).Select(x => new NoteDto(x.Id, x.Text, x.Author, x.CreatedAt)).ToList(),
            c.Documents.Where(d => !d.IsDeleted).Select(x => new DocumentDto(x.Id, x.Category, x.FileName, x.SizeBytes, x.ExpiryDate, x.CreatedAt)).ToList());
    }

    /// <summary>
    /// ThenByDescending on Id breaks ties between entries with the same timestamp, and take caps
    /// how many are returned.
    /// </summary>
    public async Task<IReadOnlyList<ActivityDto>> GetActivityAsync(int id, int take = 100, CancellationToken ct = default)
    {
        return await db.CustomerActivities.AsNoTracking()
            .Where(a => a.CorporateCustomerId == id).OrderByDescending(a => a.OccurredAt).ThenByDescending(a => a.Id)
            .Take(take)
            .Select(a => new ActivityDto(a.OccurredAt, a.ActivityType, a.Description, a.CreatedBy))
            .ToListAsync(ct);
    }

    public async Task<int> RegisterAsync(RegisterCustomerRequest r, CancellationToken ct = default)
    {
        // Validation runs before the duplicate check and before a customer number is drawn, so
        // rejected requests never consume a number.
        await Validate(registerValidator, r, ct);
        // CR/VAT uniqueness is global — customers are shared across all divisions.
        if (await db.CorporateCustomers.IgnoreQueryFilters()
                .AnyAsync(c => c.CrNumber == r.CrNumber || c.VatNumber == r.VatNumber, ct))
            throw new BusinessRuleException("Customer.Duplicate",
                "A customer with this CR or VAT number already exists. Customers are shared " +
                "across all divisions — open the existing record instead.");

        CorporateCustomer customer = CorporateCustomer.Register(
            await numbers.NextAsync(DocumentTypes.Customer, ct),
            r.NameEn, r.NameAr, r.CrNumber, r.VatNumber, r.Category, r.PaymentTermsDays,
            r.PricingMode, r.Email, r.Mobile);
        // Only the manager's name is recorded at registration; the user id is passed as null.
        customer.AssignAccountManager(null, r.AccountManagerName);
        // An initial limit takes effect today in Riyadh, with the current user recorded as
        // approver.
        if (r.InitialCreditLimit is { } amount)
            customer.SetCreditLimit(amount, clock.TodayInRiyadh, user.UserName, "Initial credit limit");
        db.CorporateCustomers.Add(customer);
        await db.SaveChangesAsync(ct);
        // Id is read after SaveChangesAsync, once the database has assigned it.
        return customer.Id;
    }

    public async Task UpdateAsync(int id, UpdateCustomerRequest r, CancellationToken ct = default)
    {
        CorporateCustomer c = await LoadAsync(id, ct);
        c.UpdateProfile(r.NameEn, r.NameAr, r.Category, r.Email, r.Mobile, r.Website);
        // Reassignment happens only when the name differs, so saving an unchanged profile leaves
        // the manager assignment as it was.
        if (r.AccountManagerName != c.AccountManagerName)
            c.AssignAccountManager(null, r.AccountManagerName);
        await db.SaveChangesAsync(ct);
    }

    public async Task ConfigurePaymentTermsAsync(int id, PaymentTermsRequest r, CancellationToken ct = default)
    {
        CorporateCustomer c = await LoadAsync(id, ct);
        c.ConfigurePaymentTerms(r.PaymentTermsDays, r.PricingMode);
        await db.SaveChangesAsync(ct);
    }

    public async Task SetCreditLimitAsync(int id, CreditLimitRequest r, CancellationToken ct = default)
    {
        // The permission is checked before any database read, so an unauthorised caller cannot
        // even learn whether the id exists.
        if (!user.HasPermission("Customers.CreditLimit"))
            throw new ForbiddenAccessException("Customers.CreditLimit");
        // The credit limit history is loaded so the domain call works on the existing entries and
        // not on an empty collection.
        CorporateCustomer c = await db.CorporateCustomers.Include(x => x.CreditLimits)
            .FirstOrDefaultAsync(x => x.Id == id, ct) ?? throw new NotFoundException("CorporateCustomer", id);
        c.SetCreditLimit(r.Amount, r.EffectiveFrom, user.UserName, r.Reason);
        await db.SaveChangesAsync(ct);
    }

    public async Task AddContactAsync(int id, ContactRequest r, CancellationToken ct = default)
    {
        await Validate(contactValidator, r, ct);
        // Contacts are included so AddContact sees the customer's current contacts.
        CorporateCustomer c = await db.CorporateCustomers.Include(x => x.Contacts)
            .FirstOrDefaultAsync(x => x.Id == id, ct) ?? throw new NotFoundException("CorporateCustomer", id);
        c.AddContact(r.Name, r.JobTitle, r.Email, r.Mobile, r.IsPrimary, r.IsBilling);
        await db.SaveChangesAsync(ct);
    }

    public async Task AddAddressAsync(int id, AddressRequest r, CancellationToken ct = default)
    {
        await Validate(addressValidator, r, ct);
        CorporateCustomer c = await db.CorporateCustomers.Include(x => x.Addresses)
            .FirstOrDefaultAsync(x => x.Id == id, ct) ?? throw new NotFoundException("CorporateCustomer", id);
        c.AddAddress(new CustomerAddress
        {
            Type = r.Type, BuildingNumber = r.BuildingNumber, Street = r.Street, District = r.District,
            City = r.City, PostalCode = r.PostalCode, AdditionalNumber = r.AdditionalNumber,
            ShortAddress = r.ShortAddress, IsDefault = r.IsDefault,
        });
        // Address additions are written to the activity log here, alongside the address itself,
        // and both are saved together.
        c.LogActivity("AddressAdded", $"{r.Type} address added.");
        await db.SaveChangesAsync(ct);
    }

    public async Task AddContractAsync(int id, ContractRequest r, CancellationToken ct = default)
    {
        CorporateCustomer c = await LoadAsync(id, ct);
        c.AddContract(r.ContractNumber, r.StartDate, r.EndDate, r.Terms, r.DiscountPercent);
        await db.SaveChangesAsync(ct);
    }

    public async Task AddNoteAsync(int id, string text, CancellationToken ct = default)
    {
        CorporateCustomer c = await LoadAsync(id, ct);
        c.AddNote(text, user.UserName);
        await db.SaveChangesAsync(ct);
    }

    public async Task ActivateAsync(int id, CancellationToken ct = default)
    {
        // Credit limits and contacts are loaded because Activate receives the customer with those
        // collections populated. The activation time is taken in UTC.
        CorporateCustomer c = await db.CorporateCustomers.Include(x => x.CreditLimits).Include(x => x.Contacts)
            .FirstOrDefaultAsync(x => x.Id == id, ct) ?? throw new NotFoundException("CorporateCustomer", id);
        c.Activate(clock.UtcNow);
        await db.SaveChangesAsync(ct);
    }

    public async Task SuspendAsync(int id, string reason, CancellationToken ct = default)
    {
        CorporateCustomer c = await LoadAsync(id, ct);
        c.Suspend(reason);
        await db.SaveChangesAsync(ct);
    }

    public async Task<int> UploadDocumentAsync(int id, string category, string fileName, string contentType,
        Stream content, DateOnly? expiry, CancellationToken ct = default)
    {
        // Extension and size are checked before the customer is loaded, so bad files fail without
        // touching the database.
        string ext = Path.GetExtension(fileName).ToLowerInvariant();
        if (!AllowedExtensions.Contains(ext))
            throw new BusinessRuleException("Document.Type", $"File type {ext} is not allowed.");
        // The size limit is enforced only when the stream can report its length.
        if (content.CanSeek && content.Length > MaxDocumentBytes)
            throw new BusinessRuleException("Document.Size", "Documents are limited to 10 MB.");

        CorporateCustomer c = await LoadAsync(id, ct);
        // The file is written under customers/{id}, and the name the storage returns is kept for
        // later downloads.
        string stored = await files.SaveAsync(content, fileName, $"customers/{id}", ct);
        CustomerDocument doc = new()
        {
            CorporateCustomerId = id, Category = category, FileName = Path.GetFileName(fileName),
            StoredFileName = stored, ContentType = contentType, SizeBytes = content.CanSeek ? content.Length : 0,
            ExpiryDate = expiry,
        };
        // Adding through the tracked customer's collection lets a single save insert the document
        // and the activity entry together.
        c.Documents.Add(doc);
        c.LogActivity("DocumentUploaded", $"{category}: {doc.FileName}");
        await db.SaveChangesAsync(ct);
        return doc.Id;
    }

    public async Task<(Stream Stream, string FileName, string ContentType)> DownloadDocumentAsync(int customerId,
        int documentId, CancellationToken ct = default)
    {
        // Matching on both ids means a document id that belongs to another customer yields
        // NotFound.
        CustomerDocument doc = await db.CustomerDocuments.AsNoTracking()
            .FirstOrDefaultAsync(d => d.Id == documentId && d.CorporateCustomerId == customerId, ct)
            ?? throw new NotFoundException("CustomerDocument", documentId);
        // The same customers/{id} folder used at upload is needed to find the stored file. A
        // missing file raises NotFound with the display name.
        Stream stream = await files.OpenAsync(doc.StoredFileName, $"customers/{customerId}", ct)
            ?? throw new NotFoundException("File", doc.FileName);
        // The open stream is handed back to the caller together with the stored name and content
        // type.
        return (stream, doc.FileName, doc.ContentType);
    }

    /// <summary>
    /// Loads the tracked customer without any collections, for domain methods that need only its
    /// scalar fields.
    /// </summary>
    private async Task<CorporateCustomer> LoadAsync(int id, CancellationToken ct)
    {
        return await db.CorporateCustomers.FirstOrDefaultAsync(x => x.Id == id, ct)
            ?? throw new NotFoundException("CorporateCustomer", id);
    }

    /// <summary>
    /// Errors are grouped by property into arrays of messages. For example, two failed rules on
    /// Email become one "Email" entry holding both messages.
    /// </summary>
    private static async Task Validate<T>(IValidator<T> validator, T request, CancellationToken ct)
    {
        var result = await validator.ValidateAsync(request, ct);
        if (!result.IsValid)
            throw new ValidationFailedException(result.Errors.GroupBy(e => e.PropertyName)
                .ToDictionary(g => g.Key, g => g.Select(e => e.ErrorMessage).ToArray()));
    }
}
