/*
 * Builds the settings, templates and log paths inside one fixed subfolder of the user's roaming
 * application-data folder; nothing here creates folders.
 */
using System.IO;

namespace VelveNor.App.Helpers;

public static class FilePathHelper
{
    public static string AppDataFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QICLite");

    public static string SettingsPath => Path.Combine(AppDataFolder, "settings.json");

    public static string TemplatesPath => Path.Combine(AppDataFolder, "templates.json");

    public static string LogsFolder => Path.Combine(AppDataFolder, "Logs");
}
