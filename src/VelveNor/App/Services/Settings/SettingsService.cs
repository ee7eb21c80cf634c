/*
 * Keeps the application's settings in memory as an AppSettings object and stores them as indented
 * camel-case JSON at FilePathHelper.SettingsPath. Load reads that file, or writes defaults when it
 * is absent. Save and ResetToDefault write the file and then raise SettingsChanged.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using VelveNor.App.Helpers;
using VelveNor.App.Models;

namespace VelveNor.App.Services.Settings;

public sealed class SettingsService : ISettingsService
{
    public AppSettings Current { get; private set; } = CreateDefault();
    public event EventHandler? SettingsChanged;

    public void Load()
    {
        try
        {
            var path = FilePathHelper.SettingsPath;
            if (File.Exists(path))
            {
                var json = File.ReadAllText(path);
                // A file holding the JSON literal null deserializes to null, so defaults replace
                // it.
                Current = JsonSerializer.Deserialize<AppSettings>(json, JsonOptions) ?? CreateDefault();
            }
            else
            {
                Current = CreateDefault();
                Save();
            }

            // Stored JSON with a blank log folder, e.g. "", is given the default logs folder.
            if (string.IsNullOrWhiteSpace(Current.LogFolderPath))
                Current.LogFolderPath = FilePathHelper.LogsFolder;
        }
        catch
        {
            // Any read or parse failure, including a throw from the first-run Save, leaves
            // defaults in memory without rewriting the file.
            Current = CreateDefault();
        }
    }

    public void Save()
    {
        var path = FilePathHelper.SettingsPath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var json = JsonSerializer.Serialize(Current, JsonOptions);
        File.WriteAllText(path, json);
        // Raised only after the write succeeds; an IO exception propagates and skips the event.
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void ResetToDefault()
    {
        Current = CreateDefault();
        Save();
    }

    private static AppSettings CreateDefault() => new()
    {
        LogFolderPath = FilePathHelper.LogsFolder
    };

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
}
