using System.ComponentModel.DataAnnotations;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Entities.Operations;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Operations;

/// <summary>Append-only "who moved what when" line for a booking or transaction header.</summary>
public sealed record StatusHistoryDto(
    BookingStatus? From, BookingStatus To, DateTime ChangedAt, string ChangedBy, string? Reason);
