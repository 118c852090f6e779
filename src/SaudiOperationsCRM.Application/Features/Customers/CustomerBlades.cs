/*
 * Immutable positional records holding a customer's stored documents and activity entries.
 */
using System;

namespace SaudiOperationsCRM.Application.Features.Customers;

/// <summary>
/// ExpiryDate may be null, and SizeBytes is a long, so sizes past int range fit.
/// </summary>
public sealed record DocumentDto(
    int Id,
    string Category,
    string FileName,
    long SizeBytes,
    DateOnly? ExpiryDate,
    DateTime CreatedAt);

public sealed record ActivityDto(
    DateTime OccurredAt,
    string Type,
    string Description,
    string By);
