/*
 * Converts bytes to two-digit uppercase hex joined by a separator, and parses typed hex back into
 * bytes.
 */
using System.Globalization;

namespace VelveNor.App.Helpers;

public static class HexHelper
{
    private const string FormatError = "Invalid HEX format. Please enter values such as 01 02 0A FF.";

    public static string ToHexString(byte[] data, string separator) =>
        string.Join(separator, data.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));

    public static bool TryParse(string text, out byte[] bytes, out string error)
    {
        // Spaces, commas, dashes, tabs and newlines all separate bytes, so empty input yields an
        // empty array and true.
        var tokens = text.Split([' ', ',', '-', '\t', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
        bytes = new byte[tokens.Length];
        error = string.Empty;
        for (var i = 0; i < tokens.Length; i++)
        {
            var token = tokens[i].StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? tokens[i][2..] : tokens[i];
            // Each token, after an optional 0x, must be one or two hex digits: "0x0A, ff" gives 0A
            // FF, while "123" or a bare "0x" fails the whole parse.
            if (token.Length > 2 || !byte.TryParse(token, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
            {
                bytes = [];
                error = FormatError;
                return false;
            }
        }

        return true;
    }
}
