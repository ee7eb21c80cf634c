/*
 * Converts between text, hex byte strings and integers. Each method returns a success flag, a
 * result and an error message rather than throwing on bad input. Text conversions use the caller's
 * named encoding and HexHelper. Number conversions parse a 64-bit signed integer with the
 * invariant culture.
 */
using System.Globalization;
using System.Text;
using VelveNor.App.Helpers;

namespace VelveNor.App.Services.Tools;

public sealed class ConverterService : IConverterService
{
    public (bool Success, string Result, string Error) TextToHex(string text, string encodingName)
    {
        var bytes = EncodingHelper.GetEncoding(encodingName).GetBytes(text);
        // Bytes are joined by single spaces; this path always reports success.
        return (true, HexHelper.ToHexString(bytes, " "), string.Empty);
    }

    public (bool Success, string Result, string Error) HexToText(string hex, string encodingName)
    {
        if (!HexHelper.TryParse(hex, out var bytes, out var error)) return (false, string.Empty, error);
        return (true, EncodingHelper.GetEncoding(encodingName).GetString(bytes), string.Empty);
    }

    public (bool Success, string Result, string Error) DecimalToHex(string decimalInput)
    {
        if (!long.TryParse(decimalInput.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            return (false, string.Empty, "Invalid decimal value.");

        // "X" gives uppercase digits without padding: 255 becomes "FF", and -1 becomes
        // "FFFFFFFFFFFFFFFF".
        return (true, value.ToString("X", CultureInfo.InvariantCulture), string.Empty);
    }

    public (bool Success, string Result, string Error) HexToDecimal(string hex)
    {
        // Replace strips every "0x", not only a leading one: "0x1F" gives "1F", which parses to
        // 31. Sixteen digits with the top bit set, such as FFFFFFFFFFFFFFFF, parse to -1.
        var normalized = hex.Trim().Replace("0x", "", StringComparison.OrdinalIgnoreCase);
        if (!long.TryParse(normalized, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            return (false, string.Empty, "Invalid HEX format. Please enter values such as 01 02 0A FF.");

        return (true, value.ToString(CultureInfo.InvariantCulture), string.Empty);
    }
}
