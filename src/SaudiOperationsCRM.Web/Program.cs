/* The program's start: wires the Application and Infrastructure parts, Identity with permission claims,
   the cookie, localization, rate limiting and MVC, prepares the database, then serves the app. */
using System.Globalization;
using System.Threading.RateLimiting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using SaudiOperationsCRM.Application;
using SaudiOperationsCRM.Infrastructure;
using SaudiOperationsCRM.Infrastructure.Hosting;
using SaudiOperationsCRM.Infrastructure.Identity;
using SaudiOperationsCRM.Infrastructure.Persistence;
using SaudiOperationsCRM.Web.Infrastructure;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddApplication();
builder.Services.AddInfrastructure(builder.Configuration);
builder.Services.AddHttpContextAccessor();

// Password and lockout rules match the texts the sign-in and Users screens show.
builder.Services.AddIdentity<ApplicationUser, ApplicationRole>(o =>
    {
        o.Password.RequiredLength = 10;
        o.Password.RequireUppercase = o.Password.RequireLowercase = o.Password.RequireDigit = o.Password.RequireNonAlphanumeric = true;
        o.Lockout.DefaultLockoutTimeSpan = TimeSpan.FromMinutes(15);
        o.Lockout.MaxFailedAccessAttempts = 5;
        o.User.RequireUniqueEmail = true;
    })
    .AddEntityFrameworkStores<ApplicationDbContext>()
    .AddDefaultTokenProviders()
    .AddClaimsPrincipalFactory<PermissionClaimsPrincipalFactory>();
// Role, permission and deactivation changes reach signed-in users within the 5 minutes the Users screen states.
builder.Services.Configure<SecurityStampValidatorOptions>(o => o.ValidationInterval = TimeSpan.FromMinutes(5));
builder.Services.ConfigureApplicationCookie(o =>
{
    o.LoginPath = "/Account/Login";
    o.LogoutPath = "/Account/Logout";
    o.AccessDeniedPath = "/Account/AccessDenied";
    o.Cookie.SameSite = SameSiteMode.Lax;
});
builder.Services.AddPermissionAuthorization();

builder.Services.AddRateLimiter(o =>
{
    o.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
    o.AddPolicy("login", ctx => RateLimitPartition.GetFixedWindowLimiter(
        ctx.Connection.RemoteIpAddress?.ToString() ?? "local",
        _ => new FixedWindowRateLimiterOptions { PermitLimit = builder.Configuration.GetValue("RateLimiting:LoginPermitLimit", 10), Window = TimeSpan.FromMinutes(1), QueueLimit = 0 }));
});

builder.Services.AddControllersWithViews(o =>
{
    o.Filters.Add(new AutoValidateAntiforgeryTokenAttribute());
    o.Filters.Add<ExpectedExceptionFilter>();
});

// ar-SA on the Gregorian calendar with invariant digits, so dates and amounts posted in Arabic bind.
var arabic = new CultureInfo("ar-SA");
arabic.DateTimeFormat.Calendar = new GregorianCalendar();
arabic.NumberFormat = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
builder.Services.Configure<RequestLocalizationOptions>(o =>
{
    o.DefaultRequestCulture = new RequestCulture("en-GB");
    o.SupportedCultures = o.SupportedUICultures = [new CultureInfo("en-GB"), arabic];
    o.RequestCultureProviders = [new CookieRequestCultureProvider()];
});

var app = builder.Build();

app.UseExceptionHandler("/Home/Error");
app.UseStaticFiles();
app.UseRequestLocalization();
app.UseRouting();
app.UseRateLimiter();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllerRoute("default", "{controller=Dashboard}/{action=Index}/{id?}");

// The SQLite stand-in has no migrations: its schema is created from the model before seeding.
if (string.Equals(app.Configuration["Database:Provider"], "Sqlite", StringComparison.OrdinalIgnoreCase))
{
    using var scope = app.Services.CreateScope();
    await scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreatedAsync();
}
await app.Services.InitializeDatabaseAsync(app.Configuration);
await app.RunAsync();

/// <summary>The program's entry type, exposed so the tests can host the application.</summary>
public partial class Program;
