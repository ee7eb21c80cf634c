/*
 * Looks up encodings by name and appends line endings; the static constructor registers code pages
 * so Shift_JIS resolves.
 */
using System.Text;

namespace VelveNor.App.Helpers;

public static class EncodingHelper
{
    static EncodingHelper() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    public static IReadOnlyList<string> SupportedEncodings { get; } = ["UTF-8", "ASCII", "Shift_JIS"];

    public static Encoding GetEncoding(string name) => Encoding.GetEncoding(name);

    /// <summary>
    /// Any name other than CR, LF or CRLF, such as None, leaves the text as is.
    /// </summary>
    public static string ApplyLineEnding(string text, string lineEnding) => lineEnding switch
    {
        "CR" => text + "\r",
        "LF" => text + "\n",
        "CRLF" => text + "\r\n",
        _ => text
    };
}
