/*
 * Runs a single FluentValidation validator by hand and turns its failures into a
 * ValidationFailedException with the same error shape that ValidationBehavior produces.
 */
using FluentValidation;

namespace SaudiOperationsCRM.Application.Common;

public static class ValidationExtensions
{
    /// <summary>
    /// Validates a request explicitly and throws a <see cref="ValidationFailedException"/>
    /// with the field errors when it is invalid.
    /// </summary>
    public static async Task ValidateOrThrowAsync<T>(this IValidator<T> validator, T request, CancellationToken ct = default)
    {
        var result = await validator.ValidateAsync(request, ct);
        if (!result.IsValid)
        {
            // Groups failures by property and drops repeated messages, so two rules giving the
            // same message for Email yield one entry with one message.
            throw new ValidationFailedException(result.Errors
                .GroupBy(e => e.PropertyName)
                .ToDictionary(g => g.Key, g => g.Select(e => e.ErrorMessage).Distinct().ToArray()));
        }
    }
}
