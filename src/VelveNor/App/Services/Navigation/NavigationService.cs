/*
 * Turns a navigation key into a view model through the injected factory, picks a title and raises
 * CurrentViewModelChanged.
 */
namespace VelveNor.App.Services.Navigation;

public sealed class NavigationService : INavigationService
{
    private readonly Func<string, object> _factory;

    public NavigationService(Func<string, object> factory)
    {
        _factory = factory;
    }

    public object? CurrentViewModel { get; private set; }

    public string CurrentTitle { get; private set; } = string.Empty;

    public event EventHandler? CurrentViewModelChanged;

    public void Navigate(string key)
    {
        CurrentViewModel = _factory(key);
        // Known keys get spaced titles, so TcpClient becomes TCP Client; any other key is used as
        // its own title.
        CurrentTitle = key switch
        {
            "TcpClient" => "TCP Client",
            "TcpServer" => "TCP Server",
            "Udp" => "UDP",
            "SerialPort" => "Serial Port",
            "MessageTemplates" => "Message Templates",
            _ => key
        };
        // Raised after both properties are set, so handlers read a matching pair.
        CurrentViewModelChanged?.Invoke(this, EventArgs.Empty);
    }
}
