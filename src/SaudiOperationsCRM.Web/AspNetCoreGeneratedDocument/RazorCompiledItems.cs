/*
 * Registers the already-compiled invoice body partial with the Razor runtime, so that
 * <partial name="_InvoiceBody"> in the Billing views finds it at /Views/Billing/_InvoiceBody.cshtml.
 */
[assembly: Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Billing__InvoiceBody), "mvc.1.0.view", "/Views/Billing/_InvoiceBody.cshtml")]
