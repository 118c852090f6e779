/*
 * Saves uploads under a configured root folder with random names and opens them again by those
 * names. Every folder argument is resolved against the root and rejected if the result falls
 * outside it.
 */
using Microsoft.Extensions.Options;
using SaudiOperationsCRM.Application.Interfaces;

namespace SaudiOperationsCRM.Infrastructure.Services;

public sealed class StorageOptions
{
    public string RootPath { get; set; } = "App_Data/uploads";
}

/// <summary>Filesystem-backed storage behind the swappable IFileStorage abstraction.</summary>
public sealed class LocalFileStorage(IOptions<StorageOptions> options) : IFileStorage
{
    public async Task<string> SaveAsync(Stream content, string fileName, string folder, CancellationToken cancellationToken = default)
    {
        var dir = SafeDir(folder);
        Directory.CreateDirectory(dir);
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        // The original name is dropped and only its lowercased extension kept: Report.PDF is
        // stored as 32 hex characters plus .pdf. Callers must keep this returned name to open the
        // file later.
        var stored = $"{Guid.NewGuid():N}{extension}";
        await using var fs = File.Create(Path.Combine(dir, stored));
        await content.CopyToAsync(fs, cancellationToken);
        return stored;
    }

    public Task<Stream?> OpenAsync(string storedFileName, string folder, CancellationToken cancellationToken = default)
    {
        // GetFileName strips any directory part from the stored name; a missing file yields null,
        // not an exception.
        var path = Path.Combine(SafeDir(folder), Path.GetFileName(storedFileName));
        return Task.FromResult<Stream?>(File.Exists(path) ? File.OpenRead(path) : null);
    }

    private string SafeDir(string folder)
    {
        // The root ends with a separator, so a sibling such as uploads-old is not taken for it.
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(options.Value.RootPath)) + Path.DirectorySeparatorChar;
        var dir = Path.GetFullPath(Path.Combine(root, folder));
        // A folder such as ../other resolves outside the root and throws.
        if (!dir.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            throw new UnauthorizedAccessException("Invalid storage path.");
        return dir;
    }
}
