/*
 * Turns the exceptions that ExceptionMapping counts as expected (validation, business rules, not
 * found, conflicts) into a message on the page the user came from, instead of the error page.
 * A script's request (X-Requested-With) gets the status and message as JSON, a not-found on a GET
 * gives 404, and every other exception falls through to the error page.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using SaudiOperationsCRM.Infrastructure.Hosting;

namespace SaudiOperationsCRM.Web.Infrastructure;

public sealed class ExpectedExceptionFilter(ITempDataDictionaryFactory tempDataFactory) : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        if (!ExceptionMapping.IsExpected(context.Exception)) return;
        var (status, _, detail, errors) = ExceptionMapping.Map(context.Exception);
        var request = context.HttpContext.Request;
        if (request.Headers.XRequestedWith == "XMLHttpRequest")
            context.Result = new JsonResult(new { status, detail, errors }) { StatusCode = status };
        else if (HttpMethods.IsGet(request.Method))
        {
            if (status != StatusCodes.Status404NotFound) return;
            context.Result = new NotFoundResult();
        }
        else
        {
            var message = errors is null ? detail : string.Join(" ", errors.Values.SelectMany(e => e).Prepend(detail));
            tempDataFactory.GetTempData(context.HttpContext)["Error"] = message;
            context.Result = Uri.TryCreate(request.Headers.Referer.ToString(), UriKind.Absolute, out var referer)
                             && referer.Host == request.Host.Host
                ? new LocalRedirectResult(referer.PathAndQuery)
                : new RedirectToActionResult("Index", null, null);
        }
        context.ExceptionHandled = true;
    }
}
