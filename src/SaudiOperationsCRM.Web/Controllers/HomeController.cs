/*
 * Serves the error page, open to anonymous users too.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace SaudiOperationsCRM.Web.Controllers;

public sealed class HomeController : AppController
{
    [AllowAnonymous]
    public IActionResult Error() => View();
}
