/*
 * Shows a save-file dialog and returns the chosen path, preselecting a filter from the logging
 * export default.
 */
using Microsoft.Win32;
using VelveNor.App.Services.Settings;

namespace VelveNor.App.Services.Logging;

public sealed class ExportService : IExportService
{
    private readonly ISettingsService _settings;

    public ExportService(ISettingsService settings)
    {
        _settings = settings;
    }

    public bool TrySaveFileDialog(string suggestedName, string filter, out string filePath)
    {
        var dialog = new SaveFileDialog
        {
            FileName = suggestedName,
            Filter = filter,
            FilterIndex = _settings.Current.Logging.ExportFormatDefault == "CSV" ? 2 : 1
        };
        // ShowDialog returns a nullable bool; cancelling gives false and an empty path.
        var saved = dialog.ShowDialog() == true;
        filePath = saved ? dialog.FileName : string.Empty;
        return saved;
    }
}
