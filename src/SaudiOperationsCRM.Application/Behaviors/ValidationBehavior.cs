/*
 * Pipeline step that runs every registered validator for a command before the rest of the
 * pipeline, and stops with ValidationFailedException if any rule fails, so the handler never sees
 * an invalid command.
 */
using FluentValidation;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Messaging;

namespace SaudiOperationsCRM.Application.Behaviors;

public sealed class ValidationBehavior<TCommand, TResult> : IPipelineBehavior<TCommand, TResult>
{
    private readonly IEnumerable<IValidator<TCommand>> _validators;

    public ValidationBehavior(IEnumerable<IValidator<TCommand>> validators) => _validators = validators;

    public async Task<TResult> HandleAsync(TCommand command, RequestHandlerDelegate<TResult> next, CancellationToken cancellationToken)
    {
        // With no validators registered, the command goes straight to next.
        if (_validators.Any())
        {
            // One context is shared by all validators for this command.
            var context = new ValidationContext<TCommand>(command);

            // All validators start at once and their failures are merged into one list.
            var failures = (await Task.WhenAll(_validators.Select(v => v.ValidateAsync(context, cancellationToken))))
                .SelectMany(r => r.Errors)
                .Where(f => f is not null)
                .ToList();

            if (failures.Count > 0)
            {
                // Groups failures by property and drops duplicate messages, matching
                // ValidateOrThrowAsync.
                var errors = failures
                    .GroupBy(f => f.PropertyName)
                    .ToDictionary(g => g.Key, g => g.Select(f => f.ErrorMessage).Distinct().ToArray());

                throw new ValidationFailedException(errors);
            }
        }

        // Reached only when every validator passed.
        return await next();
    }
}
