/*
 * Builds and reads the Phase 1 QR payload. Each field is written as one tag byte, one length byte
 * and then its UTF-8 bytes, and the five records are joined in tag order and Base64-encoded.
 * Decode walks the same layout back into a tag-to-text map.
 */
using System.Globalization;
using System.Text;

namespace SaudiOperationsCRM.Infrastructure.ZATCA;

/// <summary>
/// ZATCA Phase 1 QR: Base64-encoded TLV of five tags (Seller Name, VAT Number, Timestamp,
/// Invoice Total, VAT Total).
/// </summary>
public static class ZatcaQrEncoder
{
    public static string EncodePhase1(string sellerName, string vatNumber, DateTime timestampUtc, decimal total, decimal vatTotal)
    {
        using var ms = new MemoryStream();
        Write(ms, 1, sellerName);
        Write(ms, 2, vatNumber);
        // The T and Z are written literally and the time is not converted, so the caller must
        // already pass UTC. Invariant culture keeps the Gregorian calendar whatever the server runs in.
        Write(ms, 3, timestampUtc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
        // Invariant culture keeps a dot as the decimal separator; 1150 is written as 1150.00.
        Write(ms, 4, total.ToString("0.00", CultureInfo.InvariantCulture));
        Write(ms, 5, vatTotal.ToString("0.00", CultureInfo.InvariantCulture));
        return Convert.ToBase64String(ms.ToArray());
    }

    /// <summary>Decodes a TLV QR back to its tag set (used by tests).</summary>
    public static IReadOnlyDictionary<int, string> Decode(string base64)
    {
        var bytes = Convert.FromBase64String(base64);
        var map = new Dictionary<int, string>();
        var i = 0;
        while (i < bytes.Length)
        {
            var tag = bytes[i];
            var len = bytes[i + 1];
            map[tag] = Encoding.UTF8.GetString(bytes, i + 2, len);
            i += 2 + len;
        }

        return map;
    }

    private static void Write(Stream s, byte tag, string value)
    {
        var data = Encoding.UTF8.GetBytes(value);
        // The limit counts UTF-8 bytes because the length is a single byte. Arabic letters take
        // two bytes each, so a seller name of 130 Arabic letters (260 bytes) throws.
        if (data.Length > 255)
            throw new ArgumentException($"TLV value for tag {tag} exceeds 255 bytes.");
        s.WriteByte(tag);
        s.WriteByte((byte)data.Length);
        s.Write(data);
    }
}
