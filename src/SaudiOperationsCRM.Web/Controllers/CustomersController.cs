/*
 * Customer screens require Customers.View, write actions also require Customers.Manage, and credit
 * limits require Customers.CreditLimit. Details builds one page from many services: the customer,
 * their rental, chauffeur, travel and hotel bookings, transactions, invoices, payments, activity
 * and an optional statement. Each POST calls one ICustomerService method and then passes a
 * confirmation message, an action name and the customer id to Done. The controller keeps no state
 * between requests; it only holds the injected services.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.AutoRental;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Features.Chauffeur;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.HotelChauffeur;
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Application.Features.Payments;
using SaudiOperationsCRM.Application.Features.Travel;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Web.Infrastructure;
using SaudiOperationsCRM.Web.Models;

namespace SaudiOperationsCRM.Web.Controllers;

[HasPermission("Customers.View")]
public sealed class CustomersController : AppController
{
    private readonly ICustomerService _customers;
    private readonly IRentalService _rentals;
    private readonly IChauffeurService _chauffeur;
    private readonly ITravelService _travel;
    private readonly IHotelService _hotels;
    private readonly ITransactionQueries _transactions;
    private readonly IInvoiceQueries _invoices;
    private readonly IPaymentQueries _payments;
    private readonly IClock _clock;

    public CustomersController(ICustomerService customers, IRentalService rentals, IChauffeurService chauffeur,
        ITravelService travel, IHotelService hotels, ITransactionQueries transactions, IInvoiceQueries invoices,
        IPaymentQueries payments, IClock clock)
    {
        _customers = customers;
        _rentals = rentals;
        _chauffeur = chauffeur;
        _travel = travel;
        _hotels = hotels;
        _transactions = transactions;
        _invoices = invoices;
        _payments = payments;
        _clock = clock;
    }

    public async Task<IActionResult> Index([FromQuery] CustomerFilter filter, CancellationToken ct)
    {
        var page = await _customers.ListAsync(filter, ct);
        return View(new CustomerIndexViewModel(page, filter));
    }

    public async Task<IActionResult> Details(int id, DateOnly? from, DateOnly? to, CancellationToken ct)
    {
        // The statement window defaults to the six months up to today. DateOnly.AddMonths clamps
        // to the end of the month, so starting from the 31st of a month can land on the 28th, 29th
        // or 30th.
        var today = _clock.TodayInRiyadh;
        var stFrom = from ?? today.AddMonths(-6);
        var stTo = to ?? today;
        // One filter with only CustomerId set is shared by all four booking lists.
        var filter = new BookingFilter(CustomerId: id);

        var customer = await _customers.GetAsync(id, ct);
        // The lookups are awaited one after another, not in parallel.
        var rentals = await _rentals.ListAsync(filter, ct);
        var chauffeur = await _chauffeur.ListAsync(filter, ct);
        var travel = await _travel.ListAsync(filter, ct);
        var hotels = await _hotels.ListAsync(filter, ct);
        var txns = await _transactions.ListAsync(new TransactionFilter(CustomerId: id), ct);
        var invs = await _invoices.ListAsync(new InvoiceFilter(CustomerId: id), ct);
        // A default PageRequest is used, so only the first page of payments is loaded.
        var pays = await _payments.ListAsync(id, new PageRequest(), ct);
        // The statement is fetched only when the user holds Payments.View; otherwise the view
        // receives null.
        StatementDto? statement = User.Can("Payments.View")
            ? await _payments.GetStatementAsync(id, stFrom, stTo, ct) : null;
        // The named ct argument leaves any other optional parameters of GetActivityAsync at their
        // defaults.
        var activity = await _customers.GetActivityAsync(id, ct: ct);
        return View(new CustomerDetailsViewModel(customer, rentals, chauffeur, travel, hotels, txns, invs, pays,
            statement, activity));
    }

    [HasPermission("Customers.Manage")]
    public IActionResult Create() => View(new CustomerFormModel());

    [HttpPost, HasPermission("Customers.Manage")]
    public async Task<IActionResult> Create(CustomerFormModel m, CancellationToken ct)
    {
        // The form fields are passed by position, so their order must match
        // RegisterCustomerRequest's parameters. The returned id is used to open the new customer's
        // Details.
        var id = await _customers.RegisterAsync(new RegisterCustomerRequest(
            m.NameEn, m.NameAr, m.CrNumber, m.VatNumber, m.Category, m.PaymentTermsDays, m.PricingMode,
            m.Email, m.Mobile, m.AccountManagerName, m.CreditLimit), ct);
        return Done("Customer registered. Add a primary contact and activate the account.",
            nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Customers.Manage")]
    public async Task<IActionResult> AddContact(int id, ContactRequest r, CancellationToken ct)
    {
        await _customers.AddContactAsync(id, r, ct);
        return Done("Contact added.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Customers.Manage")]
    public async Task<IActionResult> AddAddress(int id, AddressRequest r, CancellationToken ct)
    {
        await _customers.AddAddressAsync(id, r, ct);
        return Done("Address added.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Customers.Manage")]
    public async Task<IActionResult> AddContract(int id, ContractRequest r, CancellationToken ct)
    {
        await _customers.AddContractAsync(id, r, ct);
        return Done("Contract added.", nameof(Details), new { id });
    }

    /// <summary>
    /// Changing a credit limit needs its own permission rather than Customers.Manage.
    /// </summary>
    [HttpPost, HasPermission("Customers.CreditLimit")]
    public async Task<IActionResult> SetCreditLimit(int id, CreditLimitRequest r, CancellationToken ct)
    {
        await _customers.SetCreditLimitAsync(id, r, ct);
        return Done("Credit limit updated.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Customers.Manage")]
    public async Task<IActionResult> AddNote(int id, string text, CancellationToken ct)
    {
        await _customers.AddNoteAsync(id, text, ct);
        return Done("Note added.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Customers.Manage")]
    public async Task<IActionResult> Activate(int id, CancellationToken ct)
    {
        await _customers.ActivateAsync(id, ct);
        return Done("Customer activated.", nameof(Details), new { id });
    }

    [HttpPost, HasPermission("Customers.Manage")]
    public async Task<IActionResult> Suspend(int id, string reason, CancellationToken ct)
    {
        await _customers.SuspendAsync(id, reason, ct);
        return Done("Customer suspended.", nameof(Details), new { id });
    }

    /// <summary>
    /// The limit is 11 × 1024 × 1024 = 11,534,336 bytes and covers the whole request body, so the
    /// file itself must be slightly smaller once the form fields are counted.
    /// </summary>
    [HttpPost, HasPermission("Customers.Manage"), RequestSizeLimit(11 * 1024 * 1024)]
    public async Task<IActionResult> Upload(int id, string category, IFormFile file, DateOnly? expiry, CancellationToken ct)
    {
        // await using disposes the upload stream once the service call returns.
        await using var s = file.OpenReadStream();
        await _customers.UploadDocumentAsync(id, category, file.FileName, file.ContentType, s, expiry, ct);
        return Done("Document uploaded.", nameof(Details), new { id });
    }

    /// <summary>
    /// Downloads need only Customers.View. Both the customer id and the document id go to the
    /// service, which returns the stream, file name and content type.
    /// </summary>
    public async Task<IActionResult> Document(int id, int documentId, CancellationToken ct)
    {
        var (stream, name, ctype) = await _customers.DownloadDocumentAsync(id, documentId, ct);
        // Passing a name makes the response a download with that file name, and the file result
        // disposes the stream after writing it.
        return File(stream, ctype, name);
    }
}
