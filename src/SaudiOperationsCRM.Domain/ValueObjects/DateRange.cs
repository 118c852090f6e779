/*
 * Represents an inclusive date period, with a validity check, a membership test and a
 * calendar-month factory.
 */
using SaudiOperationsCRM.Domain.Exceptions;

namespace SaudiOperationsCRM.Domain.ValueObjects;

/// <summary>Inclusive period. Used for billing periods and reporting.</summary>
public readonly record struct DateRange(DateOnly Start, DateOnly End)
{
    public DateRange Validate()
    {
        // Start equal to End is allowed and gives a one-day period.
        if (End < Start)
            throw new BusinessRuleException("Period.Invalid", "Period end date cannot be before the start date.");
        return this;
    }

    /// <summary>
    /// Both endpoints count as inside the period.
    /// </summary>
    public bool Contains(DateOnly date) => date >= Start && date <= End;

    public static DateRange Month(int year, int month)
    {
        var start = new DateOnly(year, month, 1);
        // The last day is the day before the next month's first, so February ends on the 28th or
        // 29th as the year needs. An out-of-range month throws from the DateOnly constructor.
        return new DateRange(start, start.AddMonths(1).AddDays(-1));
    }
}
