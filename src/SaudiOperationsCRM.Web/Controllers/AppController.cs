/*
 * Base of every controller: signed-in users only, plus the two post-redirect-get helpers that
 * put a message in TempData["Success"] for the layout to show.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace SaudiOperationsCRM.Web.Controllers;

[Authorize]
public abstract class AppController : Controller
{
    /// <summary>Shows the message and redirects to the given action.</summary>
    protected IActionResult Done(string message, string action, object? routeValues = null)
    {
        TempData["Success"] = message;
        return RedirectToAction(action, routeValues);
    }

    /// <summary>
    /// Shows the message and returns to the page the form was posted from (a Referer on this
    /// host), else to the fallback action.
    /// </summary>
    protected IActionResult Back(string message, string fallbackAction)
    {
        TempData["Success"] = message;
        return Uri.TryCreate(Request.Headers.Referer.ToString(), UriKind.Absolute, out var referer)
               && referer.Host == Request.Host.Host
            ? LocalRedirect(referer.PathAndQuery)
            : RedirectToAction(fallbackAction);
    }
}
