using DesktopClient.Shared.Exceptions;
using DesktopClient.Shared.Helpers;

namespace DesktopClient.Tests.Shared;

public class SingleInstanceAppTests
{
    [Fact]
    public void SecondHolderOfTheSameIdIsRefusedUntilTheFirstIsReleased()
    {
        var id = Guid.NewGuid().ToString();

        var first = new SingleInstanceApp(id);
        Assert.Throws<AppInstanceIsAlreadyRunningException>(() => new SingleInstanceApp(id));
        using (new SingleInstanceApp(Guid.NewGuid().ToString()))
        {
        }

        first.Dispose();
        using var again = new SingleInstanceApp(id);
    }
}
