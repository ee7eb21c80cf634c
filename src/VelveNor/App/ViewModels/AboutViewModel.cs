/*
 * Supplies fixed About page text: names, publisher, website, description, notices and license
 * line. It also supplies a version read from the running assembly.
 */
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelveNor.App.ViewModels;

public class AboutViewModel : ObservableObject
{
    public string ProductName => "Obbemex Insight Connector Lite";
    public string ShortName => "QIC Lite";

    public string Version
    {
        get
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return version?.ToString(3) ?? "1.0.0";
        }
    }

    public string Company => "Obbemex Technology & Consulting";
    public string Website => "https://www.obbemex.example";
    /// <summary>
    /// Builds a new Uri on every read, pointing at the same address as Website.
    /// </summary>
    public Uri WebsiteUri => new("https://www.obbemex.example");

    public string Description =>
        "Obbemex Insight Connector Lite (QIC Lite) is a lightweight TCP, UDP and Serial communication testing utility developed by Obbemex Technology & Consulting.";

    public string UsageNotice => "This utility is provided free of charge.";

    public string Disclaimer =>
        "This tool is intended for legitimate device communication testing only. Users are responsible for the systems and devices they connect to.";

    public string LicenseText => "Freeware — see LICENSE.txt for details.";
}
