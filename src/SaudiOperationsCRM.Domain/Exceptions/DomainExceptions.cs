/*
 * Defines the domain's exception family: an abstract base with specific failures for rule
 * violations, illegal status changes and duplicate billing.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Domain.Exceptions;

public abstract class DomainException : Exception
{
    protected DomainException(string message) : base(message) { }
}

/// <summary>A business rule was violated (VAT, totals, periods, validation).</summary>
public sealed class BusinessRuleException : DomainException
{
    /// <summary>
    /// Code is a dotted key such as Tax.InvalidRate, kept apart from the readable message.
    /// </summary>
    public BusinessRuleException(string code, string message) : base(message)
    {
        Code = code;
    }

    public string Code { get; }
}

public sealed class InvalidStatusTransitionException : DomainException
{
    /// <summary>
    /// The message is built from the entity name and the two states through their string forms.
    /// </summary>
    public InvalidStatusTransitionException(string entity, object from, object to)
        : base($"{entity} cannot move from '{from}' to '{to}'.")
    {
    }
}

public sealed class DuplicateBillingException : DomainException
{
    public DuplicateBillingException(string message) : base(message) { }
}
