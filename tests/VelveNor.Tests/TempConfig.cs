using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelveNor.Tests;

internal static class TempConfig
{
    // Points ApplicationData (XDG_CONFIG_HOME on Linux) at a new empty folder, so no real profile is touched.
    public static string Use()
    {
        // Each call gets a fresh folder, so tests never see each other's files.
        var folder = Directory.CreateTempSubdirectory("qic-test-").FullName;
        // This variable is process-wide, which is why parallel test runs are disabled.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        return folder;
    }
}
