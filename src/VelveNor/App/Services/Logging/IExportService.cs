/*
 * Abstraction over picking a save path for exports.
 */
namespace VelveNor.App.Services.Logging;

public interface IExportService
{
    bool TrySaveFileDialog(string suggestedName, string filter, out string filePath);
}
