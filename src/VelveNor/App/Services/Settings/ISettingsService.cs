/*
 * Contract for holding, loading, saving and resetting the current AppSettings.
 */
using VelveNor.App.Models;

namespace VelveNor.App.Services.Settings;

public interface ISettingsService
{
    AppSettings Current { get; }

    void Load();

    void Save();

    void ResetToDefault();
}
