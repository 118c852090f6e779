/*
 * Declares an attachment record: file name, raw bytes and content type.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

public sealed record EmailAttachment(string FileName, byte[] Content, string ContentType);
