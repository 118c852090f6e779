/*
 * Brings a database to a usable starting state and, when asked, fills it with a fictional dataset.
 * SeedAsync always runs its stages in a fixed order: permissions and roles, then tax, currency,
 * division, setting and airline reference rows, then Identity users, and last the demo dataset.
 * Each stage reads what an earlier one stored: role names for users, the standard tax id for
 * divisions, and user logins for the demo run-as scopes. The reference stages add only what is
 * missing, so running them again changes nothing. The demo stage creates customers, fleet, drivers
 * and hotels, then runs six months of bookings through the division services. It bills each month
 * through dispatcher commands, back-dates and partly pays the invoices, and finally flags every
 * row in the main tables as demo data.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.AutoRental;
using SaudiOperationsCRM.Application.Features.Chauffeur;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Features.Fleet;
using SaudiOperationsCRM.Application.Features.HotelChauffeur;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Features.Operations;
using SaudiOperationsCRM.Application.Features.Payments;
using SaudiOperationsCRM.Application.Features.Travel;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.Billing;
using SaudiOperationsCRM.Domain.Entities.Crm;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Entities.System;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Infrastructure.Identity;
using SaudiOperationsCRM.Infrastructure.Services;
using SaudiOperationsCRM.Infrastructure.ZATCA;

namespace SaudiOperationsCRM.Infrastructure.Persistence.Seed;

/// <summary>
/// Seeds fictional demonstration data for every module of Saudi Operations CRM.
///
/// All seeded records are deterministic, fictitious and clearly marked
/// (<c>IsDemoData = true</c> and a <c>[DEMO]</c> prefix). Nothing is randomly
/// generated and no real customer, employee or personal data is ever inserted.
///
/// Idempotent: safe to run on every startup. Users, roles and settings are only
/// created when missing; the demo dataset itself is only created on an empty database.
/// </summary>
public sealed class DatabaseSeeder
{
    private readonly ApplicationDbContext _db;
    private readonly UserManager<ApplicationUser> _users;
    private readonly RoleManager<ApplicationRole> _roles;
    private readonly IOptions<SeedOptions> _options;
    private readonly IClock _clock;
    private readonly ILogger<DatabaseSeeder> _logger;
    /// <summary>
    /// Demo records are created through these division services and the command dispatcher, not by
    /// inserting rows, so they pass the same checks and side effects those layers apply to normal
    /// use.
    /// </summary>
    private readonly ICustomerService _customers;
    private readonly IFleetService _fleet;
    private readonly IRentalService _rentals;
    private readonly IChauffeurService _chauffeur;
    private readonly ITravelService _travel;
    private readonly IHotelService _hotels;
    private readonly IDispatcher _dispatcher;

    private const string Demo = "[DEMO]";
    private const int HistoryMonths = 6;

    public DatabaseSeeder(
        ApplicationDbContext db,
        UserManager<ApplicationUser> users,
        RoleManager<ApplicationRole> roles,
        IOptions<SeedOptions> options,
        IClock clock,
        ILogger<DatabaseSeeder> logger,
        ICustomerService customers,
        IFleetService fleet,
        IRentalService rentals,
        IChauffeurService chauffeur,
        ITravelService travel,
        IHotelService hotels,
        IDispatcher dispatcher,
        IInvoiceQueries invoiceQueries)
    {
        _db = db;
        _users = users;
        _roles = roles;
        _options = options;
        _clock = clock;
        _logger = logger;
        _customers = customers;
        _fleet = fleet;
        _rentals = rentals;
        _chauffeur = chauffeur;
        _travel = travel;
        _hotels = hotels;
        _dispatcher = dispatcher;
    }

    /// <summary>
    /// Shorthand for the bound Seed options. It reads IOptions.Value on every access instead of
    /// caching it in a field.
    /// </summary>
    private SeedOptions O => _options.Value;

    /// <summary>
    /// The order matters. Users are added to roles by name, so roles must exist first. Divisions
    /// need the standard VAT row's id. The demo stage impersonates seeded logins through
    /// BackgroundUserContext.RunAs, so users must exist before it runs.
    /// </summary>
    public async Task SeedAsync(CancellationToken ct = default)
    {
        await SeedPermissionsAndRolesAsync(ct);
        await SeedReferenceDataAsync(ct);
        await SeedUsersAsync(ct);

        // Demo data is seeded only when the option is on and the customer table is completely
        // empty, rows hidden by query filters included. Any database that already has a customer,
        // demo or real, is never given demo data, and a second start after a demo seed skips this
        // step.
        var seedDemo = O.DemoData && !await _db.CorporateCustomers.IgnoreQueryFilters().AnyAsync(ct);
        if (seedDemo)
        {
            await SeedDemoDataAsync(ct);
        }
    }

    // ------------------------------------------------------------------
    //  Permissions, roles, reference data, users
    // ------------------------------------------------------------------

    private async Task SeedPermissionsAndRolesAsync(CancellationToken ct)
    {
        // Only permission codes from Permissions.All that are not yet stored are inserted.
        // Existing rows keep their module and description.
        var existing = await _db.Permissions.Select(p => p.Code).ToListAsync(ct);
        foreach (var code in Permissions.All.Except(existing))
        {
            // The module is the text before the first dot and the description is the code with
            // dots turned into spaces. A code shaped like X.Y gets module X and description "X Y".
            _db.Permissions.Add(new Permission
            {
                Code = code,
                Module = code.Split('.')[0],
                Description = code.Replace('.', ' '),
            });
        }
        // Saved before the lookup below so that newly inserted permissions already have database
        // ids.
        await _db.SaveChangesAsync(ct);

        // Maps code to id over the whole permission table. Every code listed in
        // Roles.DefaultPermissions must be in Permissions.All, or the dictionary indexer below
        // throws KeyNotFoundException.
        var permissionIds = await _db.Permissions.ToDictionaryAsync(p => p.Code, p => p.Id, ct);

        foreach (var (roleName, perms) in Roles.DefaultPermissions)
        {
            // A role that already exists is skipped completely. Its permission links are not
            // compared or extended here; only Super Admin gets topped up further down.
            if (await _roles.FindByNameAsync(roleName) is not null)
            {
                continue;
            }

            var role = new ApplicationRole(roleName) { Description = roleName + " (system role)" };
            // RoleManager stores the role before role.Id is read for the link rows. A failed
            // Identity result is turned into an exception that stops the whole seed.
            EnsureSucceeded(await _roles.CreateAsync(role), "create role " + roleName);

            foreach (var code in perms)
            {
                _db.RolePermissions.Add(new RolePermission { RoleId = role.Id, PermissionId = permissionIds[code] });
            }
        }
        // The role-permission links for all newly created roles are saved in one batch.
        await _db.SaveChangesAsync(ct);

        // Super Admin always holds the full authoritative permission set.
        var superAdmin = await _roles.FindByNameAsync(Roles.SuperAdmin)
            ?? throw new InvalidOperationException("Super Admin role missing.");
        // Compares the full permission table with Super Admin's current grants and inserts only
        // the difference. With 40 permissions and 38 granted, two rows are added. Because of this,
        // permission codes added in later releases reach Super Admin even though the role already
        // exists.
        var granted = await _db.RolePermissions.Where(r => r.RoleId == superAdmin.Id)
            .Select(r => r.PermissionId).ToListAsync(ct);
        foreach (var pid in permissionIds.Values.Except(granted))
        {
            _db.RolePermissions.Add(new RolePermission { RoleId = superAdmin.Id, PermissionId = pid });
        }
        await _db.SaveChangesAsync(ct);
    }

    private async Task SeedReferenceDataAsync(CancellationToken ct)
    {
        // The three tax rows are inserted only when the table holds no rows at all, filtered ones
        // included. One row is standard rated at 0.15 and marked as default; the other two have a
        // rate of zero and carry exemption reason codes.
        if (!await _db.TaxConfigurations.IgnoreQueryFilters().AnyAsync(ct))
        {
            var from = new DateOnly(2020, 7, 1);
            _db.TaxConfigurations.AddRange(
                new TaxConfiguration { Code = "VAT-S-15", NameEn = "Standard rated 15%", NameAr = "خاضع للنسبة الأساسية 15%",
                    Category = TaxCategoryCode.S, Rate = 0.15m, EffectiveFrom = from, IsDefault = true },
                new TaxConfiguration { Code = "VAT-Z-INTL", NameEn = "Zero rated – international passenger transport", NameAr = "خاضع للنسبة الصفرية – النقل الدولي للركاب",
                    Category = TaxCategoryCode.Z, Rate = 0m, ExemptionReasonCode = "VATEX-SA-33", ExemptionReason = "International transport of passengers", EffectiveFrom = from },
                new TaxConfiguration { Code = "VAT-O", NameEn = "Out of scope", NameAr = "خارج نطاق الضريبة",
                    Category = TaxCategoryCode.O, Rate = 0m, ExemptionReasonCode = "VATEX-SA-OOS", ExemptionReason = "Not subject to VAT", EffectiveFrom = from });
            // Saved straight away so that the VAT-S-15 row has an id before the divisions
            // reference it.
            await _db.SaveChangesAsync(ct);
        }

        // FirstAsync throws when no row has code VAT-S-15. That happens if the table was filled by
        // other means without this code.
        var standardVat = await _db.TaxConfigurations.FirstAsync(t => t.Code == "VAT-S-15", ct);

        // The SAR base currency is added only when no currency row exists. Like the rows below, it
        // waits for the single save at the end of this method.
        if (!await _db.CurrencyConfigurations.AnyAsync(ct))
        {
            _db.CurrencyConfigurations.Add(new CurrencyConfiguration { Code = "SAR", Symbol = "ر.س", NameEn = "Saudi Riyal", NameAr = "ريال سعودي", DecimalPlaces = 2, IsBaseCurrency = true });
        }

        // The four divisions are seeded together. Each defaults to the standard 15% configuration,
        // and SortOrder fixes their display order from 1 to 4.
        if (!await _db.BusinessDivisions.IgnoreQueryFilters().AnyAsync(ct))
        {
            _db.BusinessDivisions.AddRange(
                new BusinessDivision { Code = DivisionCode.AutoRental, NameEn = "Auto Rental", NameAr = "تأجير السيارات", Prefix = "RNT", DefaultTaxConfigurationId = standardVat.Id, SortOrder = 1 },
                new BusinessDivision { Code = DivisionCode.Chauffeur, NameEn = "Chauffeur Services", NameAr = "خدمات السائقين", Prefix = "CHF", DefaultTaxConfigurationId = standardVat.Id, SortOrder = 2 },
                new BusinessDivision { Code = DivisionCode.Travel, NameEn = "Travel Agency", NameAr = "وكالة السفر", Prefix = "TRV", DefaultTaxConfigurationId = standardVat.Id, SortOrder = 3 },
                new BusinessDivision { Code = DivisionCode.HotelChauffeur, NameEn = "Hotel Chauffeur", NameAr = "سائقي الفنادق", Prefix = "HTL", DefaultTaxConfigurationId = standardVat.Id, SortOrder = 4 });
        }

        // Each tuple gives group, key, value and description. All values are stored as strings,
        // including numbers and booleans such as "30" and "false".
        var settings = new (string Group, string Key, string Value, string Description)[]
        {
            ("Localization", "TimeZone", "Asia/Riyadh", "Business time zone"),
            ("Localization", "DateFormat", "dd/MM/yyyy", "Display date format"),
            ("Localization", "DefaultLanguage", "en", "Default UI language (en/ar)"),
            ("Billing", "DefaultPaymentTermsDays", "30", "Default payment terms for new customers"),
            ("Billing", "InvoiceFooterEn", "Thank you for your business.", "Invoice footer (English)"),
            ("Billing", "InvoiceFooterAr", "شكراً لتعاملكم معنا", "Invoice footer (Arabic)"),
            ("Operations", "HotelTransferWindowHours", "2", "Driver/vehicle block per hotel transfer (hours)"),
            ("Zatca", "AllowIssuanceWithoutClearance", "false", "true = issue standard (B2B) tax invoices while the ZATCA integration is disabled. They are marked 'Not submitted to ZATCA'. You are responsible for meeting ZATCA e-invoicing requirements."),
        };
        // Only keys that are not yet stored are added, so values an administrator has changed
        // survive restarts. The match uses the key alone, not the group.
        var keys = await _db.ApplicationSettings.Select(s => s.Key).ToListAsync(ct);
        foreach (var (group, key, value, description) in settings.Where(s => !keys.Contains(s.Key)))
        {
            _db.ApplicationSettings.Add(new ApplicationSetting { Group = group, Key = key, Value = value, Description = description });
        }

        // The five airlines are seeded only into an empty table. The demo travel code orders
        // airlines by Id and uses positions 0 to 2 for domestic flights and 3 to 4 for
        // international ones, so at least five must exist.
        if (!await _db.Airlines.IgnoreQueryFilters().AnyAsync(ct))
        {
            _db.Airlines.AddRange(
                new Domain.Entities.Travel.Airline { IataCode = "SV", NameEn = "Saudia", NameAr = "السعودية", CountryCode = "SA" },
                new Domain.Entities.Travel.Airline { IataCode = "XY", NameEn = "flynas", NameAr = "طيران ناس", CountryCode = "SA" },
                new Domain.Entities.Travel.Airline { IataCode = "F3", NameEn = "flyadeal", NameAr = "طيران أديل", CountryCode = "SA" },
                new Domain.Entities.Travel.Airline { IataCode = "EK", NameEn = "Emirates", NameAr = "طيران الإمارات", CountryCode = "AE" },
                new Domain.Entities.Travel.Airline { IataCode = "QR", NameEn = "Qatar Airways", NameAr = "الخطوط الجوية القطرية", CountryCode = "QA" });
        }

        // One save commits the currency, divisions, settings and airlines queued above.
        await _db.SaveChangesAsync(ct);
    }

    private async Task SeedUsersAsync(CancellationToken ct)
    {
        // If any user exists at all, no account is created. Later runs never add missing logins to
        // a populated user table.
        if (await _users.Users.AnyAsync(ct)) return;

        // Without a configured default password no account is created and the method only logs a
        // warning. If DemoData is on, the demo stage still runs later under logins that were never
        // created.
        if (string.IsNullOrWhiteSpace(O.DefaultPassword))
        {
            _logger.LogWarning("No users exist and Seed:DefaultPassword is not configured; skipping user seeding. "
                + "Set it with 'dotnet user-secrets set \"Seed:DefaultPassword\" \"<strong password>\"' and restart.");
            return;
        }

        // Login name → (full name, role)
        var accounts = new List<(string Login, string Name, string Role)>
        {
            ("admin", "System Administrator", Roles.SuperAdmin),
            ("ops.manager", "Operations Manager (Demo)", Roles.OperationsManager),
            ("rental.manager", "Auto Rental Manager (Demo)", Roles.AutoRentalManager),
            ("chauffeur.manager", "Chauffeur Manager (Demo)", Roles.ChauffeurManager),
            ("travel.manager", "Travel Manager (Demo)", Roles.TravelManager),
            ("hotel.manager", "Hotel Manager (Demo)", Roles.HotelManager),
            ("finance.manager", "Finance Manager (Demo)", Roles.FinanceManager),
            ("accountant", "Accountant (Demo)", Roles.Accountant),
            ("support", "Customer Support (Demo)", Roles.CustomerSupport),
            ("viewer", "Read Only User (Demo)", Roles.ReadOnlyUser),
        };

        // An explicit, non-generic admin login replaces the generic demo admin.
        if (!string.IsNullOrWhiteSpace(O.AdminEmail))
        {
            // AdminEmail replaces only the first tuple. Because the value contains '@', the email
            // step below uses it unchanged instead of appending the domain.
            accounts[0] = (O.AdminEmail.Trim(), "System Administrator", Roles.SuperAdmin);
            if (!O.DemoData)
            {
                // With a custom admin and no demo data, every entry after the admin is removed, so
                // exactly one account is created.
                accounts.RemoveRange(1, accounts.Count - 1);
            }
        }

        // These extra logins only exist when demo data is on. Several are used later as acting
        // users for invoices and payments, so the demo stage depends on this list.
        if (O.DemoData)
        {
            accounts.AddRange(new[]
            {
                ("layla.harbi", "Layla Al-Harbi (Demo)", Roles.OperationsManager),
                ("fahad.qahtani", "Fahad Al-Qahtani (Demo)", Roles.OperationsManager),
                ("majed.otaibi", "Majed Al-Otaibi (Demo)", Roles.AutoRentalManager),
                ("reem.dosari", "Reem Al-Dosari (Demo)", Roles.AutoRentalManager),
                ("saud.shehri", "Saud Al-Shehri (Demo)", Roles.ChauffeurManager),
                ("hanan.ghamdi", "Hanan Al-Ghamdi (Demo)", Roles.ChauffeurManager),
                ("noura.zahrani", "Noura Al-Zahrani (Demo)", Roles.TravelManager),
                ("abdullah.mutairi", "Abdullah Al-Mutairi (Demo)", Roles.TravelManager),
                ("lama.subaie", "Lama Al-Subaie (Demo)", Roles.HotelManager),
                ("turki.anazi", "Turki Al-Anazi (Demo)", Roles.HotelManager),
                ("waleed.shamrani", "Waleed Al-Shamrani (Demo)", Roles.FinanceManager),
                ("dana.juhani", "Dana Al-Juhani (Demo)", Roles.Accountant),
                ("ibrahim.malki", "Ibrahim Al-Malki (Demo)", Roles.Accountant),
                ("ruba.rashidi", "Ruba Al-Rashidi (Demo)", Roles.Accountant),
                ("yasser.harthi", "Yasser Al-Harthi (Demo)", Roles.CustomerSupport),
                ("ghada.sulami", "Ghada Al-Sulami (Demo)", Roles.CustomerSupport),
                ("hamad.ruwaili", "Hamad Al-Ruwaili (Demo)", Roles.CustomerSupport),
                ("amal.balawi", "Amal Al-Balawi (Demo)", Roles.ReadOnlyUser),
                ("auditor", "External Auditor (Demo)", Roles.ReadOnlyUser),
            });
        }

        foreach (var (login, name, role) in accounts)
        {
            // A login such as "viewer" becomes "viewer@" followed by Seed:UserEmailDomain. A login
            // that already has '@' is used as it is.
            var email = login.Contains('@') ? login : $"{login}@{O.UserEmailDomain}";
            var user = new ApplicationUser
            {
                UserName = email,
                Email = email,
                EmailConfirmed = true,
                FullName = name,
                LockoutEnabled = true,
            };
            // Every account is created with the same configured password and confirmed email. Any
            // Identity failure, such as the password policy, throws and ends seeding at that
            // account.
            EnsureSucceeded(await _users.CreateAsync(user, O.DefaultPassword), "create user " + email);
            EnsureSucceeded(await _users.AddToRoleAsync(user, role), "add " + email + " to " + role);
        }

        // Logs the number of accounts in the list, which is also the number created, because any
        // failure would have thrown first.
        _logger.LogInformation("Seeded {Count} users (domain {Domain}); password taken from Seed:DefaultPassword.",
            accounts.Count, O.UserEmailDomain);
    }

    /// <summary>
    /// Builds the email for a demo login the same way the user loop does for logins without '@'.
    /// The demo stage uses it to pick identities for RunAs.
    /// </summary>
    private string As(string login) => login + "@" + O.UserEmailDomain;

    // ------------------------------------------------------------------
    //  Demo data
    // ------------------------------------------------------------------

    private async Task SeedDemoDataAsync(CancellationToken ct)
    {
        // Logged at warning level so the demo run stands out in startup logs.
        _logger.LogWarning("Seeding FICTIONAL demonstration data (Seed:DemoData=true). Never enable this in production.");

        // Both disposable scopes last until SeedDemoDataAsync returns. Services called below act
        // as the operations manager login unless a nested RunAs replaces it for a block.
        using var _ = BackgroundUserContext.RunAs(As("ops.manager"));
        using var __ = ZatcaSettings.AllowForDemoData();

        // The issuing company is created only when none exists. It is flagged as demo data here
        // because MarkDemoAsync does not update the company table.
        if (!await _db.Companies.AnyAsync(ct))
        {
            _db.Companies.Add(new Company
            {
                NameEn = "[DEMO] Riyadh Unified Mobility & Travel Co.",
                NameAr = "شركة الرياض الموحدة للتنقل والسفر (تجريبي)",
                CrNumber = "1010999001",
                // Fictional issuer – the document is not submitted to ZATCA while integration is disabled.
                VatNumber = "399999999900003",
                BuildingNumber = "1234",
                Street = "Demo Business Avenue",
                District = "Al Olaya",
                City = "Riyadh",
                PostalCode = "12211",
                AdditionalNumber = "5678",
                Phone = "+966110000000",
                Email = "billing@demo.saudiops.local",
                BankName = "Demo Bank (fictional)",
                Iban = "SA0000000000000000000000",
                IsDefault = true,
                IsDemoData = true,
            });
            await _db.SaveChangesAsync(ct);
        }

        // The clock gives today's date in Riyadh time, and every history and upcoming date below
        // is derived from it.
        var today = _clock.TodayInRiyadh;
        // Six trailing months so monthly period-to-date reporting always has a full history.
        var thisMonth = new DateOnly(today.Year, today.Month, 1);
        // thisMonth is the first day of the current month and historyStart is the first day six
        // months earlier. If today falls in month 8, history runs from the start of month 2 to the
        // end of month 7.
        var historyStart = thisMonth.AddMonths(-HistoryMonths);

        // ------------------------------------------------------------- customers
        var allCustomerIds = new List<int>();
        // activeIds holds customers that got a contract and activation, suspended included.
        // Bookings, invoices and payments all index into this list by position.
        var activeIds = new List<int>();
        var hospitalityIds = new List<int>();
        // Remembers the customer to suspend. Suspension happens only at the very end so the
        // customer can first receive bookings and invoices like the others.
        int? suspendedId = null;
        for (var i = 0; i < DemoCustomers.Length; i++)
        {
            var customer = DemoCustomers[i];
            // Identifiers are derived from the index i. For i = 0 the CR is "1010999010", and the
            // VAT is "3" plus the 13-digit "9999999900100" plus "3", 15 characters in all. Each
            // customer gets distinct values.
            var id = await _customers.RegisterAsync(new RegisterCustomerRequest(
                customer.NameEn, customer.NameAr,
                CrNumber: $"10109990{10 + i:D2}",
                VatNumber: $"3{9_999_999_900_100L + i:D13}3",
                Category: customer.Category,
                PaymentTermsDays: customer.Terms, PricingMode: customer.Pricing,
                Email: $"accounts@customer{i + 1}.demo.local", Mobile: $"+9665000001{i:D2}",
                AccountManagerName: customer.Manager, InitialCreditLimit: customer.Limit), ct);

            // The main contact is passed true for both trailing flags. The extra desk contact
            // below uses false, true.
            await _customers.AddContactAsync(id, new ContactRequest(customer.Contact, customer.Title,
                $"contact@customer{i + 1}.demo.local", $"+9665000002{i:D2}", true, true), ct);
            // Customers 0, 3, 6, 9, 12 and 15 also get an accounts payable desk contact.
            if (i % 3 == 0)
            {
                await _customers.AddContactAsync(id, new ContactRequest($"Accounts Payable Desk {i + 1} (demo)", "Accounts Payable",
                    $"ap@customer{i + 1}.demo.local", $"+9665000005{i:D2}", false, true), ct);
            }

            // Address figures grow with i. Customer 2 gets building "2102", postal code "13502"
            // and additional number "7002".
            await _customers.AddAddressAsync(id, new AddressRequest(AddressType.Shipping, $"{2100 + i}",
                "King Fahd Road (demo)", customer.District, "Riyadh", $"{13500 + i}", $"{7000 + i}", null, true), ct);
            await _customers.AddNoteAsync(id, "Fictional demonstration customer – not a real company.", ct);

            // Prospects get no contract and are never activated, so they stay out of activeIds and
            // take part only in the final customer count.
            if (customer.State == DemoState.Prospect)
            {
                await _customers.AddNoteAsync(id, "Prospect (demo): proposal sent, awaiting signed master services agreement.", ct);
                allCustomerIds.Add(id);
            }
            else
            {
                // The contract starts 0 to 3 months before historyStart and ends on the last day
                // of a month 12 to 23 months after thisMonth. The decimal term is 7.5 when i is a
                // multiple of 3, else 5 when i is even, else 0, so i = 4 gives 5.
                await _customers.AddContractAsync(id, new ContractRequest(
                    $"CTR-DEMO-{i + 1:D3}", historyStart.AddMonths(-(i % 4)), thisMonth.AddMonths(12 + i % 12).AddDays(-1),
                    i % 3 == 0 ? 7.5m : i % 2 == 0 ? 5m : decimal.Zero,
                    "Fictional master services agreement covering all four divisions."), ct);
                // Activation follows the contract. With the current table, positions 0 to 13 are
                // active and match their index in DemoCustomers; the last of them is the suspended
                // customer.
                await _customers.ActivateAsync(id, ct);
                allCustomerIds.Add(id);
                activeIds.Add(id);
                // Only active hotel-category customers are collected. The hotel loop below needs
                // at least one, because it takes the index modulo this count.
                if (customer.Category == CustomerCategory.Hotel) hospitalityIds.Add(id);
                // If several entries were marked Suspended, only the last would be kept.
                if (customer.State == DemoState.Suspended) suspendedId = id;
            }
        }

        // ------------------------------------------------------------- fleet
        var economy = await _fleet.CreateCategoryAsync(new VehicleCategoryRequest("Economy Sedan", "سيدان اقتصادية", 180, 1100, 3900, 5), ct);
        // Six vehicle categories are created, and their ids are placed into the model table below.
        var compact = await _fleet.CreateCategoryAsync(new VehicleCategoryRequest("Compact SUV", "سيارة رياضية مدمجة", 260, 1650, 5900, 5), ct);
        var suv = await _fleet.CreateCategoryAsync(new VehicleCategoryRequest("Family SUV", "سيارة عائلية", 350, 2200, 7800, 7), ct);
        var luxury = await _fleet.CreateCategoryAsync(new VehicleCategoryRequest("Executive Sedan", "سيدان تنفيذية", 650, 4200, 15000, 4), ct);
        var luxurySuv = await _fleet.CreateCategoryAsync(new VehicleCategoryRequest("Luxury SUV", "سيارة رياضية فاخرة", 900, 5800, 21000, 6), ct);
        var van = await _fleet.CreateCategoryAsync(new VehicleCategoryRequest("Passenger Van", "حافلة ركاب", 550, 3500, 12500, 12), ct);

        // Each tuple gives make, model, category id, a flag and colour. The flag decides which
        // list the vehicle joins: the 14 unflagged entries feed rentals, and the 12 flagged ones
        // feed chauffeur and hotel work.
        var models = new[]
        {
            ("Toyota", "Camry", economy, false, "White"), ("Hyundai", "Elantra", economy, false, "Silver"),
            ("Nissan", "Altima", economy, false, "Grey"), ("Kia", "K5", economy, false, "White"),
            ("Hyundai", "Tucson", compact, false, "Blue"), ("Toyota", "RAV4", compact, false, "White"),
            ("Mazda", "CX-5", compact, false, "Red"),
            ("Nissan", "Patrol", suv, false, "Black"), ("Toyota", "Land Cruiser", suv, false, "White"),
            ("Chevrolet", "Tahoe", suv, false, "Silver"), ("Ford", "Expedition", suv, false, "Black"),
            ("Kia", "Carnival", van, false, "Grey"), ("Hyundai", "Staria", van, false, "White"), ("Toyota", "Hiace", van, false, "White"),
            ("Mercedes-Benz", "E-Class", luxury, true, "Black"), ("Lexus", "ES 350", luxury, true, "Black"),
            ("Genesis", "G80", luxury, true, "White"), ("BMW", "5 Series", luxury, true, "Black"), ("Mercedes-Benz", "S-Class", luxury, true, "Black"),
            ("GMC", "Yukon", suv, true, "Black"), ("Cadillac", "Escalade", luxurySuv, true, "Black"),
            ("Lexus", "LX 600", luxurySuv, true, "Pearl"), ("Mercedes-Benz", "V-Class", van, true, "Black"),
            ("Mercedes-Benz", "Sprinter", van, true, "Silver"), ("GMC", "Yukon XL", suv, true, "White"),
            ("Range Rover", "Vogue", luxurySuv, true, "Black"),
        };

        var rentalVehicles = new List<int>();
        var fleetVehicles = new List<int>();
        for (var i = 0; i < models.Length; i++)
        {
            var m = models[i];
            // Figures rotate with i. Vehicle i = 5 gets plate "DMO 1006", a date 9 months after
            // today, model year today.Year − 1 and a mileage figure of 8000 + 5 × 3517 = 25585.
            var vid = await _fleet.CreateVehicleAsync(new VehicleRequest($"DMO {1001 + i}", $"د م و {1001 + i}",
                $"REG-DEMO-{i + 1:D4}", today.AddMonths(4 + i % 14), m.Item1, m.Item2, today.Year - i % 4, m.Item5, m.Item3,
                null, null, null, 8000 + i * 3517, m.Item4), ct);
            (m.Item4 ? fleetVehicles : rentalVehicles).Add(vid);
        }

        // The first eight flagged vehicles serve chauffeur bookings and the remaining four serve
        // hotel transfers. The list order above therefore decides which vehicle serves which
        // division.
        var chauffeurVehicles = fleetVehicles.Take(8).ToList();
        var hotelVehicles = fleetVehicles.Skip(8).ToList();

        // Twenty fictional drivers, each given as English name, Arabic name and a country code.
        var driverNames = new[]
        {
            ("Ahmed Demo-Driver", "أحمد (تجريبي)", "SA"), ("Mohammed Sample", "محمد (تجريبي)", "SA"), ("Rashid Example", "راشد (تجريبي)", "SA"),
            ("Imran Testdriver", "عمران (تجريبي)", "PK"), ("Joseph Placeholder", "جوزيف (تجريبي)", "PH"), ("Sami Fictional", "سامي (تجريبي)", "EG"),
            ("Anil Demo", "أنيل (تجريبي)", "IN"), ("Yousef Sample", "يوسف (تجريبي)", "JO"), ("Tariq Example", "طارق (تجريبي)", "SA"),
            ("Bilal Testname", "بلال (تجريبي)", "SD"), ("Nasser Demo", "ناصر (تجريبي)", "SA"), ("Kareem Sample", "كريم (تجريبي)", "EG"),
            ("Rafael Placeholder", "رافائيل (تجريبي)", "PH"), ("Zubair Example", "زبير (تجريبي)", "PK"), ("Faris Fictional", "فارس (تجريبي)", "SA"),
            ("Suresh Demo", "سوريش (تجريبي)", "IN"), ("Hamza Testname", "حمزة (تجريبي)", "JO"), ("Mustafa Sample", "مصطفى (تجريبي)", "SD"),
            ("Ali Example", "علي (تجريبي)", "SA"), ("Daniel Placeholder", "دانيال (تجريبي)", "KE"),
        };
        var driverIds = new List<int>();
        for (var i = 0; i < driverNames.Length; i++)
        {
            var d = driverNames[i];
            // Driver codes and licence numbers are zero-padded from i+1. The trailing date moves
            // forward one month per driver, and the language list cycles through three variants by
            // i % 3.
            driverIds.Add(await _fleet.CreateDriverAsync(new DriverRequest($"DRV-DEMO-{i + 1:D3}", d.Item1, d.Item2,
                $"+9665000003{i:D2}", null, d.Item3, $"LIC-DEMO-{i + 1:D5}", "Private", today.AddYears(1).AddMonths(i),
                i % 3 == 0 ? "Arabic, English" : i % 3 == 1 ? "English, Urdu" : "Arabic, English, Tagalog"), ct));
        }
        // Drivers 1 to 12 serve chauffeur bookings and drivers 13 to 20 serve hotel transfers. The
        // two groups never share a driver.
        var chauffeurDrivers = driverIds.Take(12).ToList();
        var hotelDrivers = driverIds.Skip(12).ToList();

        // ------------------------------------------------------------- hotels
        var hotelIds = new List<int>();
        // Each hotel spec gives English name, Arabic name, district and a star-like number passed
        // as the last plain field of the request.
        var hotelSpecs = new[]
        {
            ("[DEMO] Palm Court Suites Riyadh", "أجنحة بالم كورت الرياض (تجريبي)", "Al Olaya", 5),
            ("[DEMO] Granite Tower Hotel", "فندق برج الجرانيت (تجريبي)", "King Abdullah Financial District", 5),
            ("[DEMO] Oasis Gate Residences", "مساكن بوابة الواحة (تجريبي)", "Al Nakheel", 4),
            ("[DEMO] Diriyah Heritage Inn", "نزل الدرعية التراثي (تجريبي)", "Diriyah", 4),
            ("[DEMO] Airport Business Hotel", "فندق المطار للأعمال (تجريبي)", "Al Qirawan", 4),
            ("[DEMO] Wadi Hanifa Lodge", "نزل وادي حنيفة (تجريبي)", "Irqah", 3),
        };
        for (var i = 0; i < hotelSpecs.Length; i++)
        {
            // Hotels are linked to hotel-category customers in rotation. With two such customers,
            // hotels 0, 2 and 4 go to the first and 1, 3 and 5 to the second.
            hotelIds.Add(await _hotels.CreateHotelAsync(new HotelRequest(hotelSpecs[i].Item1, hotelSpecs[i].Item2, "Riyadh",
                hotelSpecs[i].Item3, "Fictional address", "Front Office (demo)", $"+9661100000{10 + i}",
                $"frontoffice@hotel{i + 1}.demo.local", hotelSpecs[i].Item4, hospitalityIds[i % hospitalityIds.Count]), ct));
        }

        // Airline ids are listed in Id order, which the travel generators index by position.
        var airlines = await _db.Airlines.OrderBy(a => a.Id).Select(a => a.Id).ToListAsync(ct);
        // Both tax ids are looked up by code. This id is the int key, unlike the entity loaded
        // earlier in SeedReferenceDataAsync.
        var zeroRatedIntl = await _db.TaxConfigurations.Where(t => t.Code == "VAT-Z-INTL").Select(t => t.Id).FirstAsync(ct);
        var standardVat = await _db.TaxConfigurations.Where(t => t.Code == "VAT-S-15").Select(t => t.Id).FirstAsync(ct);

        // ------------------------------------------------------------- history: completed activity (6 months)
        var perDivision = Math.Clamp(O.DemoBookingsPerDivision, 12, 500);
        // perDivision is clamped to the range 12 to 500. Subtracting 4 days keeps the latest
        // generated activity inside the history: chauffeur service starts 1 day later and a return
        // flight leaves 4 days after its base day, so nothing reaches thisMonth.
        var totalDays = (thisMonth.DayNumber - historyStart.DayNumber - 4);
        for (var i = 0; i < perDivision; i++)
        {
            // Integer division spreads the base days evenly. With totalDays = 177 and perDivision
            // = 12, booking 1 falls 14 days after historyStart and booking 11 falls 162 days after
            // it.
            var day = historyStart.AddDays(i * totalDays / perDivision);

            // Each iteration creates one booking in every division for the same customer.
            // Customers, vehicles, drivers and hotels are each picked by cycling through their
            // lists with the modulo of their own length.
            await CompletedRentalAsync(i, activeIds[i % activeIds.Count], rentalVehicles[i % rentalVehicles.Count], day, ct);
            await CompletedChauffeurAsync(i, activeIds[i % activeIds.Count], chauffeurDrivers[i % chauffeurDrivers.Count],
                chauffeurVehicles[i % chauffeurVehicles.Count], day, ct);
            await CompletedTravelAsync(i, activeIds[i % activeIds.Count], airlines, zeroRatedIntl, day, ct);
            await CompletedHotelAsync(i, activeIds[i % activeIds.Count], hotelIds[i % hotelIds.Count],
                hotelDrivers[i % hotelDrivers.Count], hotelVehicles[i % hotelVehicles.Count], day, ct);
        }

        // ------------------------------------------------------------- live bookings
        await UpcomingBookingsAsync(activeIds, rentalVehicles, chauffeurVehicles, chauffeurDrivers,
            hotelVehicles, hotelDrivers, hotelIds, airlines, today, ct);

        // ------------------------------------------------------------- invoices & collections
        var issued = 0;
        // One billing run per history month. Index 0 is historyStart's month and index 5 is the
        // month just before the current one.
        for (var i = 0; i < HistoryMonths; i++)
        {
            var start = historyStart.AddMonths(i);
            var end = start.AddMonths(1).AddDays(-1);
            // Only the final history month is billed partly, to leave receivables in several
            // workflow states.
            var latest = i == 5;

            for (var position = 0; position < activeIds.Count; position++)
            {
                var customerId = activeIds[position];
                // The latest month is left half-processed to showcase AR aging:
                // some customers unbilled, some draft, submitted or approved, some issued.
                var stage = latest ? position switch { <= 2 => 1, <= 4 => 2, <= 6 => 3, <= 8 => 4, _ => 0 } : 4;
                // Stage is the number of workflow steps applied. In the latest month, positions 0
                // to 2 stop at draft (1), 3 to 4 at submitted (2), 5 to 6 at approved (3), 7 to 8
                // reach issued (4), and 9 or higher are not billed (0). Earlier months always
                // reach 4.
                if (stage == 0) continue;

                try
                {
                    InvoiceDetailDto draft;
                    // Drafting and submission alternate between two accountant logins by even and
                    // odd position, so invoices show different preparers.
                    using (BackgroundUserContext.RunAs(As(position % 2 == 0 ? "accountant" : "dana.juhani")))
                    {
                        draft = await _dispatcher.SendAsync(new GenerateConsolidatedInvoiceCommand(customerId, start, end,
                            null, null, "Fictional demonstration invoice."), ct);
                        // The command is sent only from stage 2 upward, so stage-1 invoices stay
                        // as drafts.
                        if (stage >= 2) await _dispatcher.SendAsync(new SubmitInvoiceCommand(draft.Summary.Id), ct);
                    }
                    // Leaving here ends the generate and submit block before any finance user
                    // scope is opened.
                    if (stage < 3) continue;

                    // Approval and issue run under a finance identity: positions 0, 3, 6, 9 and 12
                    // use the second finance login and the rest use finance.manager.
                    using (BackgroundUserContext.RunAs(As(position % 3 == 0 ? "waleed.shamrani" : "finance.manager")))
                    {
                        await _dispatcher.SendAsync(new ApproveInvoiceCommand(draft.Summary.Id), ct);
                        // Leaving the loop body here also disposes the RunAs scope, which restores
                        // the outer operations manager identity.
                        if (stage < 4) continue;

                        // The issued counter is incremented only after the issue command succeeds,
                        // so the final log counts issued invoices, not drafts.
                        var summary = await _dispatcher.SendAsync(new IssueInvoiceCommand(draft.Summary.Id), ct);
                        issued++;
                        // Month-end billing run: invoice dated a few days after the period closes.
                        var invoiceDate = end.AddDays(1 + position % 4);
                        if (invoiceDate > today) invoiceDate = today;
                        // Back-dating runs after issue because issue stamps the current time. The
                        // invoice date lands 1 to 4 days after the period end, capped at today:
                        // position 5 gives end plus 2 days.
                        await BackdateInvoiceAsync(draft.Summary.Id, invoiceDate, ct);
                        // The grand total returned by the issue command drives the paid amount.
                        // The month index and position together choose how much is collected.
                        await PayDemoInvoiceAsync(draft.Summary.Id, customerId, position, i, summary.GrandTotal, invoiceDate, today, ct);
                    }
                }
                catch (BusinessRuleException ex)
                {
                    // A business rule failure for one customer-month is logged at information
                    // level, and the loop continues with the next customer.
                    _logger.LogInformation("Demo invoice for customer {Customer} {Start:yyyy-MM} skipped: {Reason}",
                        customerId, start, ex.Message);
                }
            }
        }

        // Credit and debit notes need issued invoices, so this step runs after the billing loop.
        await ExtrasAsync(activeIds, standardVat, today, ct);

        using (BackgroundUserContext.RunAs(As("finance.manager")))
        {
            // Runs after back-dating, so due dates moved into the past are the ones marked
            // overdue.
            await _dispatcher.SendAsync(new MarkOverdueInvoicesCommand(), ct);
        }

        if (suspendedId.HasValue)
        {
            // Suspension comes last so the suspended customer still received bookings and invoices
            // above. Its notes explain the hold.
            await _customers.SuspendAsync(suspendedId.Value, "Credit hold (demo): invoices overdue beyond agreed terms.", ct);
        }

        // Status changes run after all bookings, so the targeted vehicles and drivers were already
        // used in history. Each change goes through TryAsync, so a refusal is only logged.
        // rentalVehicles[^1] is on live rent and [^2] goes to maintenance.
        await TryAsync(() => _fleet.SetVehicleStatusAsync(rentalVehicles[^2], VehicleStatus.Maintenance, ct));
        await TryAsync(() => _fleet.SetVehicleStatusAsync(fleetVehicles[7], VehicleStatus.Maintenance, ct));
        await TryAsync(() => _fleet.SetDriverStatusAsync(chauffeurDrivers[^1], DriverStatus.OnLeave, ct));
        await TryAsync(() => _fleet.SetDriverStatusAsync(hotelDrivers[^1], DriverStatus.Inactive, ct));

        // Must run after every other demo step, because it flags whole tables at the moment it
        // runs.
        await MarkDemoAsync(ct);

        // The booking figure is perDivision × 4, counting created history bookings, cancelled ones
        // included.
        _logger.LogInformation("Demo data seeded: {Customers} customers, {Bookings} completed bookings, {Issued} invoices issued.",
            allCustomerIds.Count, perDivision * 4, issued);
    }

    // ------------------------------------------------------------------
    //  Activity generators
    // ------------------------------------------------------------------

    /// <summary>
    /// Invoices are issued "today" by the service layer; back-date them to the month-end
    /// billing run so receivables carry realistic ages.
    /// </summary>
    private async Task BackdateInvoiceAsync(int invoiceId, DateOnly invoiceDate, CancellationToken ct)
    {
        // The invoice's own payment terms are read so that the due date moves by the same number
        // of days as the invoice date.
        var terms = await _db.Invoices.Where(i => i.Id == invoiceId).Select(i => i.PaymentTermsDays).FirstAsync(ct);
        // The issue timestamp is 07:00 on the new invoice date. Submission is set 26 hours earlier
        // and approval 3 hours earlier, which keeps submitted, approved and issued in order.
        var at = invoiceDate.ToDateTime(new TimeOnly(7, 0));
        await _db.Invoices.Where(i => i.Id == invoiceId).ExecuteUpdateAsync(s => s
            .SetProperty(i => i.InvoiceDate, invoiceDate)
            .SetProperty(i => i.DueDate, invoiceDate.AddDays(terms))
            .SetProperty(i => i.SubmittedAt, at.AddHours(-26))
            .SetProperty(i => i.ApprovedAt, at.AddHours(-3))
            .SetProperty(i => i.IssuedAt, at), ct);
        // Ledger entries that reference this invoice are re-dated too, so account statements and
        // ageing agree with the invoice date.
        await _db.CustomerLedgers.Where(l => l.ReferenceType == nameof(Invoice) && l.ReferenceId == invoiceId)
            .ExecuteUpdateAsync(s => s.SetProperty(l => l.EntryDate, invoiceDate), ct);
        // ExecuteUpdateAsync writes straight to the database and leaves tracked entities stale, so
        // the change tracker is cleared before the next command loads invoices.
        _db.ChangeTracker.Clear();
    }

    private async Task PayDemoInvoiceAsync(int invoiceId, int customerId, int position, int monthIndex,
        decimal total, DateOnly invoiceDate, DateOnly today, CancellationToken ct)
    {
        // Age counts months back from the latest: monthIndex 5 gives age 0 and monthIndex 0 gives
        // age 5.
        var age = 5 - monthIndex;
        // Arms are tested in order. Position 5 at age 3 pays 60%, so a total of 11500.00 gives
        // 6900.00. At age 2, position % 4 chooses full, half or nothing. At age 1, position % 5
        // chooses full, 30% or nothing. At age 0 only position 7 pays 25%.
        var part = age switch
        {
            >= 3 when position == 9 && age == 4 => (decimal?)null,              // never collected
            3 when position == 5 => Math.Round(total * 0.6m, 2),                // part-paid
            3 when position == 13 => null,
            >= 3 => total,
            2 => position % 4 switch { 0 or 3 => total, 1 => Math.Round(total * 0.5m, 2), _ => (decimal?)null },
            1 => position % 5 switch { 0 => total, 2 => Math.Round(total * 0.3m, 2), _ => (decimal?)null },
            _ when position == 7 => Math.Round(total * 0.25m, 2),               // current month, part received
            _ => null,
        };
        // One customer's recent invoices stay unpaid.
        if (position is 13 && age <= 3) part = null;
        // Unpaid cases and zero totals return without recording anything.
        if (part is null or <= 0) return;

        // The payment is dated 8 to 37 days after the invoice, offset by (position × 7) % 30;
        // position 5 gives 8 + 5 = 13 days. Dates that would fall after today are capped at today.
        var payDate = invoiceDate.AddDays(8 + position * 7 % 30);
        if (payDate > today) payDate = today;
        // Rotates through enum values 1 to 4 by position plus month. A bank name is passed only
        // for the two transfer-style methods.
        var method = (PaymentMethod)(1 + (position + monthIndex) % 4);

        using var _ = BackgroundUserContext.RunAs(As(position % 2 == 0 ? "accountant" : "ruba.rashidi"));
        // The payment carries one allocation for its full amount against this invoice. The
        // reference is built from the zero-padded invoice id.
        await _dispatcher.SendAsync(new RecordPaymentCommand(customerId, payDate, method, part.Value,
            $"DEMO-PAY-{invoiceId:D5}", method is PaymentMethod.BankTransfer or PaymentMethod.Sadad ? "Demo Bank (fictional)" : null,
            "Fictional demonstration payment.",
            new[] { new AllocationInput(invoiceId, part.Value) }, false), ct);
        // Clears tracked entities so the next customer-month starts without stale state from this
        // payment.
        _db.ChangeTracker.Clear();
    }


    private async Task ExtrasAsync(List<int> activeIds, int standardVat, DateOnly today, CancellationToken ct)
    {
        // Takes the 12 most recent issued invoices, recognised by having an invoice number. Only
        // positions 1 and 2 are used below.
        var issuedInvoices = await _db.Invoices.Where(i => i.InvoiceNumber != null)
            .OrderByDescending(i => i.InvoiceDate)
            .Select(i => new { i.Id, i.CorporateCustomerId })
            .Take(12)
            .ToListAsync(ct);

        using (BackgroundUserContext.RunAs(As("finance.manager")))
        {
            // At least three issued invoices are needed. The credit note goes on the second most
            // recent and the debit note on the third, both using the standard-rate tax id.
            if (issuedInvoices.Count > 2)
            {
                await TryAsync(() => _dispatcher.SendAsync(new IssueCreditNoteCommand(issuedInvoices[1].Id, "Rate correction agreed with customer (demo).",
                    new[] { new NoteLineInput("Chauffeur hours rate correction (demo)", 4, 125, standardVat) }), ct));
                await TryAsync(() => _dispatcher.SendAsync(new IssueDebitNoteCommand(issuedInvoices[2].Id, "Late vehicle return surcharge (demo).",
                    new[] { new NoteLineInput("Additional rental day (demo)", 1, 350, standardVat) }), ct));
            }

            // Posts a manual credit of 750 to the ledger of the customer at position 2,
            // independent of any invoice.
            await TryAsync(() => _dispatcher.SendAsync(new PostLedgerAdjustmentCommand(activeIds[2],
                IsCredit: true, Amount: 750, Reason: "Goodwill credit for delayed pickup (demo)."), ct));
        }

        using (BackgroundUserContext.RunAs(As("accountant")))
        {
            // An advance of 25000 for the customer at position 1, dated two days ago. Its
            // allocation list is null, so no invoice is settled by it.
            await TryAsync(() => _dispatcher.SendAsync(new RecordPaymentCommand(activeIds[1], today.AddDays(-2),
                PaymentMethod.BankTransfer, 25000, "DEMO-ADV-0001", "Demo Bank (fictional)", "Advance payment on account (demo).",
                null, false), ct));
        }

        // Drops tracked entities left by the extra commands before the overdue pass runs.
        _db.ChangeTracker.Clear();
    }

    private async Task TryAsync(Func<Task> action)
    {
        // Any exception except cancellation is logged and swallowed, so one optional step cannot
        // stop seeding. OperationCanceledException, and TaskCanceledException derived from it,
        // still propagate.
        try { await action(); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogInformation("Optional demo step skipped: {Reason}", ex.Message);
            // Clearing stops tracking whatever the failed action had queued, so a later
            // SaveChanges does not try to save it again.
            _db.ChangeTracker.Clear();
        }
    }

    /// <summary>
    /// Combines a date and a time of day into a DateTime with no time zone attached.
    /// </summary>
    private static DateTime At(DateOnly day, int hour, int minute = 0) => day.ToDateTime(new TimeOnly(hour, minute));

    private async Task CompletedRentalAsync(int i, int customerId, int vehicleId, DateOnly day, CancellationToken ct)
    {
        // Pickup is at 09:00 on the base day and the rental lasts 1 to 3 days, taken from i % 3.
        var pickup = At(day, 9);
        var days = 1 + i % 3;
        // Pickup alternates between two branches and every return is at the airport. The fixed
        // amount is 50 when i is a multiple of 4, else 0.
        var id = await _rentals.CreateAsync(new CreateRentalRequest(customerId, vehicleId,
            i % 2 == 0 ? "Riyadh – Olaya branch (demo)" : "Riyadh – KAFD branch (demo)", "Riyadh – King Khalid Airport (demo)",
            pickup, pickup.AddDays(days), RentalRateType.Daily, null,
            i % 4 == 0 ? 50m : 0m, $"PO-DEMO-R{i + 1:D3}", "Fictional rental.",
            true), ct);

        // A minority of bookings are cancelled.
        if (i % 13 == 6)
        {
            // Bookings 6, 19, 32 and so on are cancelled before any charge or agreement. A refused
            // cancellation is logged and the booking is left as created.
            await TryAsync(() => _rentals.CancelAsync(id, "Customer postponed the trip (demo).", ct));
            return;
        }

        if (i % 5 == 0)
        {
            // Every fifth booking gets an extra-kilometre line. For i = 10 the figures are 130 and
            // 0.75.
            await _rentals.AddChargeAsync(id, new ChargeRequest("EXTRA_KM", "Additional kilometres (demo)", 120 + i, 0.75m, 0, null), ct);
        }

        if (i % 7 == 3)
        {
            // Bookings 3, 10, 17 and so on get a refuelling line. Booking 10 gets both this line
            // and the kilometre line.
            await _rentals.AddChargeAsync(id, new ChargeRequest("FUEL", "Refuelling charge (demo)", 1, 95m, 0, null), ct);
        }

        // The agreement figure starts at 12000 and grows by 250 per booking, so i = 2 gives 12500.
        // The second value is fixed at 100.
        await _rentals.IssueAgreementAsync(id, 12000 + i * 250, 100, ct);
        await _rentals.StartAsync(id, ct);
        // The completion reading adds 180 per rental day to the agreement figure: i = 10 rents for
        // 2 days, giving 14500 + 360 = 14860. The last figure is 40 exactly on the refuelling
        // bookings and 90 otherwise.
        await _rentals.CompleteAsync(id, 12000 + i * 250 + 180 * days, i % 7 == 3 ? 40 : 90, ct);
    }

    private async Task CompletedChauffeurAsync(int i, int customerId, int driverId, int vehicleId, DateOnly day, CancellationToken ct)
    {
        // Chauffeur service starts at 07:00 on the day after the base day.
        var service = At(day.AddDays(1), 7);
        var hourly = i % 3 != 0;
        // Two in three bookings are hourly, for 4 to 6 hours at 165; when i is a multiple of 3 the
        // basis is daily, 1 unit at 1150. So i = 4 gives 5 hours and i = 3 one day. The same
        // driver and vehicle are assigned at creation.
        var id = await _chauffeur.CreateAsync(new CreateChauffeurRequest(customerId, $"Guest Executive {i + 1} (demo)",
            $"+9665000004{i % 100:D2}", 1 + i % 3, "Client HQ, Al Olaya (demo)",
            ChauffeurDestinations[i % ChauffeurDestinations.Length], service,
            hourly ? ChauffeurServiceBasis.Hourly : ChauffeurServiceBasis.Daily,
            hourly ? 4 + i % 3 : 1, hourly ? 165 : 1150, 0, $"PO-DEMO-C{i + 1:D3}",
            "Fictional chauffeur service.", driverId, vehicleId), ct);

        // Bookings 9, 26, 43 and so on are cancelled before any charge.
        if (i % 17 == 9)
        {
            await TryAsync(() => _chauffeur.CancelAsync(id, "Meeting cancelled by client (demo).", ct));
            return;
        }

        if (i % 4 == 1)
        {
            // A waiting charge of 120 is added to bookings 1, 5, 9 and so on.
            await _chauffeur.AddChargeAsync(id, new ChargeRequest("WAITING", "Waiting time (demo)", 1, 120, 0, null), ct);
        }

        if (i % 6 == 2)
        {
            // A parking charge of 45 is added to bookings 2, 8, 14 and so on.
            await _chauffeur.AddChargeAsync(id, new ChargeRequest("PARKING", "Parking fees (demo)", 1, 45, 0, null), ct);
        }

        // Start and complete run back to back, so every booking that is not cancelled ends
        // completed.
        await _chauffeur.StartAsync(id, ct);
        await _chauffeur.CompleteAsync(id, ct);
    }

    private async Task CompletedTravelAsync(int i, int customerId, IReadOnlyList<int> airlines, int zeroRatedIntl, DateOnly day, CancellationToken ct)
    {
        // Routes cycle every eight bookings. Three of the eight are international.
        var (origin, destination, international, fare) = Routes[i % Routes.Length];
        var departure = At(day.AddDays(2), 6 + i % 12, 30);
        // The three domestic carriers rotate by i % 3. International routes alternate between
        // positions 3 and 4 by i % 2.
        var airline = international ? airlines[3 + i % 2] : airlines[i % 3]; // international routes use the non-Saudi carriers

        var passengerCount = 1 + i % 3;
        // One to three passengers. Document numbers grow by 10 per booking plus the passenger
        // number, and the date argument is four years after the base day.
        var passengers = Enumerable.Range(1, passengerCount).Select(p => new PassengerRequest(
            $"Traveller {i + 1}-{p} (demo)", $"X{9_000_000 + i * 10 + p}", day.AddYears(4), "SA", $"065-DEMO{i:D3}{p}", null)).ToList();

        var segments = new List<SegmentRequest>
        {
            new(airline, $"DM{100 + i}", origin, destination, departure, departure.AddHours(international ? 2.5 : 1.5),
                i % 5 == 0 ? CabinClass.Business : CabinClass.Economy),
        };
        // Even bookings get a return flight two days later with the same airline, and are created
        // below as round trips.
        if (i % 2 == 0)
        {
            segments.Add(new(airline, $"DM{200 + i}", destination, origin, departure.AddDays(2), departure.AddDays(2).AddHours(international ? 2.5 : 1.5), CabinClass.Economy));
        }

        // A short locator from the index: i = 2 gives "DM02CM" and i = 27 gives "DM27BR".
        var pnr = $"DM{i % 100:D2}{(char)('A' + i % 26)}{(char)('K' + i % 10)}";
        // The fare is the route fare × passengers, doubled for round trips: i = 2 is an
        // international route at 1850 with 3 passengers, giving 11100. The 150 is fixed, and only
        // international routes pass the zero-rated tax id.
        var id = await _travel.CreateAsync(new CreateTravelRequest(customerId, pnr,
            i % 2 == 0 ? TripType.RoundTrip : TripType.OneWay, $"PO-DEMO-T{i + 1:D3}", "Fictional booking.", passengers, segments,
            fare * passengerCount * (i % 2 == 0 ? 2 : 1), 150m, international ? zeroRatedIntl : null), ct);

        // Every booking is ticketed first, so the cancellation below applies to a ticketed trip
        // and charges a fee of 350.
        await _travel.TicketAsync(id, ct);

        if (i % 23 == 7)
        {
            // Bookings 7, 30, 53 and so on are cancelled and are not completed.
            await _travel.CancelAsync(id, 350m, "Traveller cancelled (demo) – cancellation fee applies.", ct);
            return;
        }

        await _travel.CompleteAsync(id, ct);
    }

    private async Task CompletedHotelAsync(int i, int customerId, int hotelId, int driverId, int vehicleId, DateOnly day, CancellationToken ct)
    {
        var arrival = At(day, 15);
        // Each booking has an arrival transfer at 15:00 on the base day, and every third booking
        // also has a departure transfer two days later.
        var transfers = new List<TransferRequest>
        {
            new(HotelTransferType.In, "King Khalid International Airport", "Hotel (demo)", arrival, $"DM{300 + i}", 285, 0),
        };

        if (i % 3 == 0)
        {
            transfers.Add(new(HotelTransferType.Out, "Hotel (demo)", "King Khalid International Airport", arrival.AddDays(2), $"DM{400 + i}", 285, 0));
        }

        var guests = new List<GuestRequest>
        {
            new($"Hotel Guest {i + 1} (demo)", null, $"{1200 + i}", $"RES-DEMO-{i + 1:D4}"),
        };
        // Bookings 2, 6, 10 and so on add a second guest with the same room and reservation
        // values.
        if (i % 4 == 2)
        {
            guests.Add(new($"Hotel Guest {i + 1}B (demo)", null, $"{1200 + i}", $"RES-DEMO-{i + 1:D4}")); // same room, second guest
        }

        var id = await _hotels.CreateAsync(new CreateHotelBookingRequest(hotelId, customerId, $"PO-DEMO-H{i + 1:D3}",
            "Fictional guest transfer.", guests, transfers), ct);

        // Confirmation comes before transfer assignment.
        await _hotels.ConfirmAsync(id, $"CONF-DEMO-{i + 1:D4}", ct);

        // The booking is read back because the transfer ids are only known after it has been
        // stored.
        var booking = await _hotels.GetAsync(id, ct);
        foreach (var t in booking.Transfers)
        {
            // Every transfer of the booking gets the same driver and vehicle.
            await _hotels.AssignTransferAsync(id, t.Id, driverId, vehicleId, ct);
        }

        await _hotels.CompleteAsync(id, ct);
    }

    private async Task UpcomingBookingsAsync(List<int> customerIds, List<int> rentalVehicles, List<int> chauffeurVehicles,
        List<int> chauffeurDrivers, List<int> hotelVehicles, List<int> hotelDrivers, List<int> hotelIds,
        IReadOnlyList<int> airlines, DateOnly today, CancellationToken ct)
    {
        // A vehicle on active rent so Fleet shows utilisation today.
        var liveRental = await _rentals.CreateAsync(new CreateRentalRequest(customerIds[0], rentalVehicles[^1],
            "Riyadh – Olaya branch (demo)", "Riyadh – Olaya branch (demo)", At(today.AddDays(-1), 10), At(today.AddDays(-1), 10).AddDays(4),
            RentalRateType.Daily, null, 0, "PO-DEMO-LIVE1", "Vehicle currently on rent (demo).", true), ct);
        // The live rental was picked up yesterday at 10:00 and runs four days. Issuing the
        // agreement and starting it leaves it in progress today.
        await _rentals.IssueAgreementAsync(liveRental, 41250, 100, ct);
        await _rentals.StartAsync(liveRental, ct);

        // Future pickups across divisions.
        for (var i = 0; i < 6; i++)
        {
            // Future rentals start 2, 5, 8, 11, 14 and 17 days ahead. They use the first six
            // active customers and rental vehicles, so at least six of each must exist.
            var day = today.AddDays(2 + i * 3);
            // These rentals are created but never started. The sixth uses the monthly rate type.
            await _rentals.CreateAsync(new CreateRentalRequest(customerIds[i], rentalVehicles[i],
                "Riyadh – Olaya branch (demo)", "Riyadh – Olaya branch (demo)", At(day, 10), At(day, 10).AddDays(2 + i % 3),
                i == 5 ? RentalRateType.Monthly : RentalRateType.Daily, null, 0, $"PO-DEMO-UR{i + 1}", "Upcoming fictional rental.", true), ct);
            // Upcoming chauffeur jobs start 1 to 11 days ahead at 08:00. Customers are offset by 3
            // positions, and chauffeur drivers and vehicles 0 to 5 are assigned.
            await _chauffeur.CreateAsync(new CreateChauffeurRequest(customerIds[(i + 3) % customerIds.Count], $"Visiting Director {i + 1} (demo)",
                null, 1 + i % 3, "Hotel lobby (demo)",
                ChauffeurDestinations[i % ChauffeurDestinations.Length], At(today.AddDays(1 + i * 2), 8),
                ChauffeurServiceBasis.Hourly, 5, 165, 0, $"PO-DEMO-UC{i + 1}",
                "Upcoming fictional chauffeur service.", chauffeurDrivers[i], chauffeurVehicles[i]), ct);
        }

        for (var i = 0; i < 4; i++)
        {
            var departure = At(today.AddDays(5 + i * 4), 9);
            // Four one-way domestic trips leave at 09:00, 5 to 17 days ahead, alternating between
            // two destinations.
            var pid = await _travel.CreateAsync(new CreateTravelRequest(customerIds[(i + 1) % customerIds.Count],
                $"UP{i:D2}DMX", TripType.OneWay, $"PO-DEMO-UT{i + 1}", "Upcoming fictional trip.",
                new[] { new PassengerRequest($"Upcoming Traveller {i + 1} (demo)", null, null, "SA", null, null) },
                new[] { new SegmentRequest(airlines[i % 3], $"DM{500 + i}", "RUH", i % 2 == 0 ? "JED" : "DMM", departure, departure.AddHours(1.5), CabinClass.Economy) },
                1050, 150, null), ct);
            // Only trips 1 and 3 are ticketed, so unticketed and ticketed upcoming trips both
            // exist. A refused ticketing is only logged.
            if (i % 2 == 1)
            {
                await TryAsync(() => _travel.TicketAsync(pid, ct));
            }

            // Upcoming hotel arrivals are at 21:00, 3 to 18 days ahead, with one guest and one
            // inbound transfer each.
            var hid = await _hotels.CreateAsync(new CreateHotelBookingRequest(hotelIds[i % hotelIds.Count],
                customerIds[(i + 2) % customerIds.Count], $"PO-DEMO-UH{i + 1}", "Upcoming fictional transfer.",
                new[] { new GuestRequest($"Arriving Guest {i + 1} (demo)", null, null, null) },
                new[] { new TransferRequest(HotelTransferType.In, "King Khalid International Airport", "Hotel (demo)", At(today.AddDays(3 + i * 5), 21), $"DM{600 + i}", 285, 0) }), ct);
            // Only the first two upcoming hotel bookings are confirmed and assigned. The other two
            // stay unconfirmed.
            if (i < 2)
            {
                await _hotels.ConfirmAsync(hid, $"CONF-DEMO-U{i + 1}", ct);
                var booking = await _hotels.GetAsync(hid, ct);
                foreach (var t in booking.Transfers)
                {
                    // Transfer i uses hotel driver and vehicle at position i. A scheduling refusal
                    // is logged and leaves the transfer unassigned.
                    await TryAsync(() => _hotels.AssignTransferAsync(hid, t.Id, hotelDrivers[i], hotelVehicles[i], ct));
                }
            }
        }
    }

    private async Task MarkDemoAsync(CancellationToken ct)
    {
        // Each update sets IsDemoData on every row the query reaches, not only rows created in
        // this run. This is why the demo stage runs only on a database that had no customers. Rows
        // hidden by a global query filter, if any, are not touched.
        await _db.CorporateCustomers.ExecuteUpdateAsync(s => s.SetProperty(x => x.IsDemoData, true), ct);
        await _db.Vehicles.ExecuteUpdateAsync(s => s.SetProperty(x => x.IsDemoData, true), ct);
        await _db.Drivers.ExecuteUpdateAsync(s => s.SetProperty(x => x.IsDemoData, true), ct);
        await _db.Hotels.ExecuteUpdateAsync(s => s.SetProperty(x => x.IsDemoData, true), ct);
        await _db.RentalBookings.ExecuteUpdateAsync(s => s.SetProperty(x => x.IsDemoData, true), ct);
        await _db.ChauffeurBookings.ExecuteUpdateAsync(s => s.SetProperty(x => x.IsDemoData, true), ct);
        await _db.TravelBookings.ExecuteUpdateAsync(s => s.SetProperty(x => x.IsDemoData, true), ct);
        await _db.HotelBookings.ExecuteUpdateAsync(s => s.SetProperty(x => x.IsDemoData, true), ct);
        await _db.ServiceTransactions.ExecuteUpdateAsync(s => s.SetProperty(x => x.IsDemoData, true), ct);
        await _db.Invoices.ExecuteUpdateAsync(s => s.SetProperty(x => x.IsDemoData, true), ct);
        await _db.Payments.ExecuteUpdateAsync(s => s.SetProperty(x => x.IsDemoData, true), ct);
    }

    private static void EnsureSucceeded(IdentityResult result, string action)
    {
        // Turns a failed Identity result into an exception whose message joins all error
        // descriptions with "; ".
        if (!result.Succeeded)
        {
            throw new InvalidOperationException("Seeding failed to " + action + ": " + string.Join("; ", result.Errors.Select(e => e.Description)));
        }
    }

    /// <summary>
    /// Terms, Pricing and Limit are passed unchanged to customer registration, and Manager becomes
    /// the account manager. State defaults to Active.
    /// </summary>
    private sealed record DemoCustomer(string NameEn, string NameAr, CustomerCategory Category, int Terms,
        PricingMode Pricing, decimal Limit, string Contact, string Title, string District, string Manager, DemoState State = DemoState.Active);

    /// <summary>
    /// Active customers are contracted and activated. Suspended customers are also activated and
    /// are suspended at the end. Prospects are registered only.
    /// </summary>
    private enum DemoState { Active, Suspended, Prospect }

    /// <summary>
    /// Position matters: the active customers must come first so that activeIds positions 0 to 13
    /// match this table. Billing stages and payment rules are chosen by those positions.
    /// </summary>
    private static readonly DemoCustomer[] DemoCustomers =
    {
        new("[DEMO] Najd Horizon Contracting Co.", "شركة أفق نجد للمقاولات (تجريبي)", CustomerCategory.Corporate, 30, PricingMode.TaxExclusive, 750_000, "Faisal Demo-Contact", "Travel & Admin Manager", "Al Malqa", "Layla Al-Harbi (Demo)"),
        new("[DEMO] Al-Wadi Petrochemical Services", "خدمات الوادي للبتروكيماويات (تجريبي)", CustomerCategory.Industrial, 45, PricingMode.TaxExclusive, 1_500_000, "Sara Sample-Contact", "Procurement Lead", "Al Olaya", "Fahad Al-Qahtani (Demo)"),
        new("[DEMO] Diriyah Event Management LLC", "شركة الدرعية لإدارة الفعاليات (تجريبي)", CustomerCategory.Event, 30, PricingMode.TaxExclusive, 300_000, "Omar Example-Contact", "Events Director", "Diriyah", "Layla Al-Harbi (Demo)"),
        new("[DEMO] Red Sands Medical Group", "مجموعة الرمال الحمراء الطبية (تجريبي)", CustomerCategory.Corporate, 60, PricingMode.TaxExclusive, 900_000, "Nora Test-Contact", "HR & Mobility Manager", "Al Sulimaniyah", "Fahad Al-Qahtani (Demo)"),
        new("[DEMO] Qasr Hospitality Holding", "القصر القابضة للضيافة (تجريبي)", CustomerCategory.Hotel, 30, PricingMode.TaxInclusive, 600_000, "Khalid Placeholder-Contact", "Guest Services Director", "Al Nakheel", "Lama Al-Subaie (Demo)"),
        new("[DEMO] Tuwaiq Engineering Consultants", "طويق للاستشارات الهندسية (تجريبي)", CustomerCategory.Event, 15, PricingMode.TaxExclusive, 250_000, "Huda Fictional-Contact", "Office Manager", "Al Yasmin", "Layla Al-Harbi (Demo)"),
        new("[DEMO] Ministry Liaison Services Office", "مكتب خدمات الاتصال الحكومي (تجريبي)", CustomerCategory.Government, 60, PricingMode.TaxExclusive, 2_000_000, "Abdulrahman Sample-Contact", "Protocol Officer", "Al Murabba", "Fahad Al-Qahtani (Demo)"),
        new("[DEMO] Falcon Logistics Arabia", "فالكون للخدمات اللوجستية العربية (تجريبي)", CustomerCategory.Corporate, 30, PricingMode.TaxExclusive, 650_000, "Mona Example-Contact", "Fleet Coordinator", "Al Sulay", "Layla Al-Harbi (Demo)"),
        new("[DEMO] Oasis Retail Group", "مجموعة الواحة للتجزئة (تجريبي)", CustomerCategory.Corporate, 45, PricingMode.TaxExclusive, 500_000, "Hassan Demo-Contact", "Executive Assistant", "Al Rabwah", "Fahad Al-Qahtani (Demo)"),
        new("[DEMO] Al-Noor Education Holding", "النور القابضة للتعليم (تجريبي)", CustomerCategory.Event, 30, PricingMode.TaxExclusive, 220_000, "Aisha Test-Contact", "Admin Supervisor", "Al Nafel", "Layla Al-Harbi (Demo)"),
        new("[DEMO] Granite Bay Resorts", "منتجعات خليج الجرانيت (تجريبي)", CustomerCategory.Hotel, 30, PricingMode.TaxInclusive, 450_000, "Ziad Placeholder-Contact", "Front Office Manager", "Hittin", "Lama Al-Subaie (Demo)"),
        new("[DEMO] Saudi Digital Ventures", "المشاريع الرقمية السعودية (تجريبي)", CustomerCategory.Industrial, 45, PricingMode.TaxExclusive, 1_200_000, "Rania Fictional-Contact", "Chief of Staff", "King Abdullah Financial District", "Fahad Al-Qahtani (Demo)"),
        new("[DEMO] Desert Rose Pharmaceuticals", "صيدليات وردة الصحراء (تجريبي)", CustomerCategory.Corporate, 30, PricingMode.TaxExclusive, 400_000, "Majid Sample-Contact", "Travel Desk Lead", "Al Wurud", "Layla Al-Harbi (Demo)"),
        new("[DEMO] Summit Construction Partners", "شركاء القمة للإنشاءات (تجريبي)", CustomerCategory.Event, 30, PricingMode.TaxExclusive, 180_000, "Bader Example-Contact", "Site Admin", "Al Aziziyah", "Fahad Al-Qahtani (Demo)", DemoState.Suspended),
        new("[DEMO] Crescent Media House", "دار الهلال للإعلام (تجريبي)", CustomerCategory.Event, 30, PricingMode.TaxExclusive, 150_000, "Lina Demo-Contact", "Producer", "Al Mohammadiyah", "Layla Al-Harbi (Demo)", DemoState.Prospect),
        new("[DEMO] Northern Gateway Mining", "بوابة الشمال للتعدين (تجريبي)", CustomerCategory.Corporate, 45, PricingMode.TaxExclusive, 800_000, "Saleh Test-Contact", "Mobility Manager", "Al Malqa", "Fahad Al-Qahtani (Demo)", DemoState.Prospect),
    };

    /// <summary>
    /// Chauffeur destinations rotate by index modulo 5 in both the history and upcoming generators.
    /// </summary>
    private static readonly string[] ChauffeurDestinations =
    {
        "Ministry district meetings (demo)", "KAFD client visits (demo)", "Diriyah site tour (demo)",
        "Airport VIP lounge (demo)", "Riyadh Front exhibition (demo)",
    };

    // origin, destination, international, fare
    private static readonly (string, string, bool, decimal)[] Routes =
    {
        ("RUH", "JED", false, 1150), ("RUH", "DMM", false, 680), ("RUH", "DXB", true, 1850), ("RUH", "DOH", true, 1600),
        ("RUH", "AHB", false, 940), ("RUH", "MED", false, 890), ("RUH", "TUU", false, 820), ("RUH", "DXB", true, 2100),
    };
}
