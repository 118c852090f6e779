/*
 * Hands out document numbers from the DocumentSequences row of the document type and the current
 * Riyadh year, formatted by DocumentSequence.Next as {type}-{year}-{number:D6}, for example
 * INV-2026-000042. The row is created on first use (by one caller when several start at once). The counter is moved in the database itself,
 * guarded by the number read, so the caller's pending changes are not saved with it and two
 * concurrent callers never get the same number.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Infrastructure.Persistence;

public sealed class DocumentNumberGenerator(ApplicationDbContext db, IClock clock) : IDocumentNumberGenerator
{
    public async Task<string> NextAsync(string documentType, CancellationToken cancellationToken = default)
    {
        var year = clock.TodayInRiyadh.Year;
        var rows = db.DocumentSequences.Where(s => s.DocumentType == documentType && s.Year == year);
        while (true)
        {
            var sequence = await rows.AsNoTracking().FirstOrDefaultAsync(cancellationToken);
            if (sequence is null)
            {
                try
                {
                    await db.Database.ExecuteSqlAsync(
                        $"INSERT INTO [DocumentSequences] ([DocumentType], [Year], [Prefix], [LastNumber], [ConcurrencyStamp]) VALUES ({documentType}, {year}, {documentType}, {0L}, {Guid.NewGuid()})",
                        cancellationToken);
                }
                catch (DbException)
                {
                    // A concurrent first caller created the row: read it. Any other failure stands.
                    if (!await rows.AnyAsync(cancellationToken)) throw;
                }
                continue;
            }

            var last = sequence.LastNumber;
            var number = sequence.Next();
            // Zero rows means another caller took this number first: read again.
            if (await rows.Where(s => s.LastNumber == last).ExecuteUpdateAsync(u => u
                    .SetProperty(s => s.LastNumber, sequence.LastNumber)
                    .SetProperty(s => s.ConcurrencyStamp, Guid.NewGuid()), cancellationToken) == 1)
                return number;
        }
    }
}
