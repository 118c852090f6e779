/*
 * SaveAsync returns a stored file name, and OpenAsync needs that name together with the same
 * folder to read the content back.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>
/// Document storage. A local implementation is provided; the interface is what
/// matters — the same contract can front an Azure Blob or S3 implementation later.
/// </summary>
public interface IFileStorage
{
    Task<string> SaveAsync(Stream content, string fileName, string folder, CancellationToken cancellationToken = default);
    Task<Stream?> OpenAsync(string storedFileName, string folder, CancellationToken cancellationToken = default);
}
