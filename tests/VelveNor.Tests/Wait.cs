using Xunit;

namespace VelveNor.Tests;

internal static class Wait
{
    // Polls for up to five seconds, for what other threads or the peer bring about.
    public static async Task Until(Func<bool> condition)
    {
        // 100 polls at 50 ms each. The final check fails the test on timeout.
        for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }
}
