/*
 * Handles staff sign-in, sign-out and the language choice. Every action here is open to anonymous
 * users except Logout. A login looks up the user by e-mail and runs the password check only for
 * active users. It then records one login-history row for every attempt, whether it succeeded or
 * failed, before picking the response. After a login or a language change, the redirect goes only
 * to a local URL and falls back to the site root.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using SaudiOperationsCRM.Domain.Entities.System;
using SaudiOperationsCRM.Infrastructure.Identity;
using SaudiOperationsCRM.Infrastructure.Persistence;
using SaudiOperationsCRM.Web.Models;

namespace SaudiOperationsCRM.Web.Controllers;

[AllowAnonymous]
public sealed class AccountController : AppController
{
    private readonly SignInManager<ApplicationUser> _signIn;
    private readonly UserManager<ApplicationUser> _users;
    private readonly ApplicationDbContext _db;

    public AccountController(SignInManager<ApplicationUser> signIn, UserManager<ApplicationUser> users,
        ApplicationDbContext db)
    {
        _signIn = signIn;
        _users = users;
        _db = db;
    }

    [HttpGet]
    public IActionResult Login(string? returnUrl = null) =>
        View(new LoginViewModel { ReturnUrl = returnUrl });

    [HttpPost, EnableRateLimiting("login")]
    public async Task<IActionResult> Login(LoginViewModel model)
    {
        if (!ModelState.IsValid) return View(model);
        var user = await _users.FindByEmailAsync(model.Email);
        // Unknown and inactive users get Failed without reaching the sign-in manager, so they see
        // the same generic message as a wrong password. For active users, lockoutOnFailure: true
        // makes each wrong password count toward lockout.
        var result = user is not null && user.IsActive
            ? await _signIn.PasswordSignInAsync(user, model.Password, model.RememberMe, lockoutOnFailure: true)
            : Microsoft.AspNetCore.Identity.SignInResult.Failed;

        // Login history.
        _db.LoginHistories.Add(new LoginHistory
        {
            UserId = user?.Id,
            UserName = model.Email,
            Succeeded = result.Succeeded,
            Channel = "Web",
            Timestamp = DateTime.UtcNow,
            FailureReason = result.Succeeded ? null : result.IsLockedOut ? "Locked out" : "Invalid credentials",
            IpAddress = HttpContext.Connection.RemoteIpAddress?.ToString(),
            UserAgent = Request.Headers.UserAgent.ToString()
        });
        if (result.Succeeded && user is not null) user.LastLoginAt = DateTime.UtcNow;
        // The history row is saved before the success check, so failed and locked-out attempts are
        // stored too.
        await _db.SaveChangesAsync();

        if (result.Succeeded)
            return LocalRedirect(Url.IsLocalUrl(model.ReturnUrl) ? model.ReturnUrl! : "/");
        ModelState.AddModelError("", result.IsLockedOut
            ? "Account locked after repeated failures. Try again in 15 minutes."
            : "Invalid e-mail or password.");
        return View(model);
    }

    [HttpPost, Authorize]
    public async Task<IActionResult> Logout()
    {
        await _signIn.SignOutAsync();
        return RedirectToAction(nameof(Login));
    }

    [HttpGet]
    public IActionResult AccessDenied() => View();

    [HttpPost]
    public IActionResult Language(string culture, string returnUrl)
    {
        // Only "ar" maps to ar-SA and every other value, including null, falls back to en-GB. The
        // cookie lasts one year, IsEssential lets it be written without consent tracking, and
        // HttpOnly keeps scripts from reading it.
        Response.Cookies.Append(
            CookieRequestCultureProvider.DefaultCookieName,
            CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(culture == "ar" ? "ar-SA" : "en-GB")),
            new CookieOptions { Expires = DateTimeOffset.UtcNow.AddYears(1), IsEssential = true, HttpOnly = true,
                                SameSite = SameSiteMode.Lax });
        return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
    }
}
