/*
 * Defines the exceptions the application layer throws for a missing entity, a missing permission
 * and failed validation; each builds its own message from its arguments.
 */
namespace SaudiOperationsCRM.Application.Common;

/// <summary>Thrown by queries/commands when an entity does not exist.</summary>
public sealed class NotFoundException : Exception
{
    public NotFoundException(string entity, object key) : base($"{entity} '{key}' was not found.") { }
}

/// <summary>Thrown when the current user lacks a permission.</summary>
public sealed class ForbiddenAccessException : Exception
{
    public ForbiddenAccessException(string permission) : base($"Permission '{permission}' is required.") { }
}

/// <summary>Thrown when request validation fails, carrying the field errors.</summary>
public sealed class ValidationFailedException : Exception
{
    /// <summary>
    /// Errors maps each property name to its distinct messages, in the shape built by
    /// ValidateOrThrowAsync and ValidationBehavior.
    /// </summary>
    public ValidationFailedException(IReadOnlyDictionary<string, string[]> errors)
        : base("One or more validation errors occurred.") => Errors = errors;

    public IReadOnlyDictionary<string, string[]> Errors { get; }
}
