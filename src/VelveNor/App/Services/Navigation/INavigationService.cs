/*
 * Contract for switching the shown view model by key, with a display title.
 */
namespace VelveNor.App.Services.Navigation;

public interface INavigationService
{
    object? CurrentViewModel { get; }

    string CurrentTitle { get; }

    event EventHandler? CurrentViewModelChanged;

    void Navigate(string key);
}
