/*
 * Contract for text, hex and decimal conversions; each call returns a success flag with either a
 * result or an error message.
 */
namespace VelveNor.App.Services.Tools;

public interface IConverterService
{
    (bool Success, string Result, string Error) TextToHex(string text, string encodingName);

    (bool Success, string Result, string Error) HexToText(string hex, string encodingName);

    (bool Success, string Result, string Error) DecimalToHex(string decimalInput);

    (bool Success, string Result, string Error) HexToDecimal(string hex);
}
