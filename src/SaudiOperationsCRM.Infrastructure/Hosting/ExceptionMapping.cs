/*
 * Turns an exception into an HTTP status, a title, a detail and, for validation only, an error
 * dictionary. It also decides whether the exception counts as expected. The switch takes the first
 * matching arm, so a type must come before any base type it derives from. For example,
 * DbUpdateConcurrencyException derives from DbUpdateException and is checked first. The database
 * arms and the fallback use fixed wording instead of the exception message, so that message is
 * never sent to the client.
 */
using Microsoft.AspNetCore.Http;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Infrastructure.Hosting;

/// <summary>
/// Exception→HTTP mapping for the global exception handler, so a
/// <see cref="Microsoft.EntityFrameworkCore.DbUpdateException"/> gets the same safe, stable
/// classification as the application's own exceptions.
/// </summary>
public static class ExceptionMapping
{
    /// <summary>
    /// A bare <see cref="Microsoft.EntityFrameworkCore.DbUpdateException"/> still means a
    /// business conflict (constraint violation, lost update, …) rather than an unexpected
    /// failure — concurrency is called out separately so clients can offer "reload and
    /// retry" rather than a generic conflict.
    /// </summary>
    public static (int Status, string Title, string Detail, IReadOnlyDictionary<string, string[]>? Errors) Map(Exception ex) => ex switch
    {
        ValidationFailedException v => (StatusCodes.Status400BadRequest, "Validation failed", v.Message, v.Errors),
        NotFoundException n => (StatusCodes.Status404NotFound, "Not found", n.Message, null),
        ForbiddenAccessException f => (StatusCodes.Status403Forbidden, "Forbidden", f.Message, null),
        DuplicateBillingException d => (StatusCodes.Status409Conflict, "Duplicate billing prevented", d.Message, null),
        InvalidStatusTransitionException x => (StatusCodes.Status409Conflict, "Invalid status transition", x.Message, null),
        BusinessRuleException b => (StatusCodes.Status422UnprocessableEntity, b.Code, b.Message, null),
        DomainException d => (StatusCodes.Status422UnprocessableEntity, "Business rule violated", d.Message, null),
        Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException => (StatusCodes.Status409Conflict, "Concurrency conflict",
            "The record was changed by another user. Reload and try again.", null),
        Microsoft.EntityFrameworkCore.DbUpdateException => (StatusCodes.Status409Conflict, "Data conflict",
            "The change conflicts with existing data (for example a duplicate or an already-billed transaction).", null),
        _ => (StatusCodes.Status500InternalServerError, "Unexpected error", "An unexpected error occurred. The error has been logged.", null)
    };

    /// <summary>
    /// Any status below 500 counts as expected. A NotFoundException maps to 404 and returns true.
    /// An unmatched InvalidOperationException reaches the 500 fallback and returns false. Any new
    /// arm with a status below 500 also makes its exception expected.
    /// </summary>
    public static bool IsExpected(Exception ex) => Map(ex).Status < 500;
}
