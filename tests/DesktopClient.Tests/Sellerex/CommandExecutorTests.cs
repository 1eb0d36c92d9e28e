using Sellerex.Utils;

namespace DesktopClient.Tests.Sellerex;

public class CommandExecutorTests
{
    [Fact]
    public async Task ExecuteAsync_CapturesOutputOfSuccessfulRun()
    {
        var result = await CommandExecutor.ExecuteAsync("sh", TimeSpan.FromSeconds(10), "-c", "\"echo out; echo err >&2\"");

        Assert.True(result.Success);
        Assert.Equal("out\n", result.StandardOutput);
        Assert.Equal("err\n", result.StandardError);
        result.EnsureSuccessResult();
    }

    [Theory]
    [InlineData("sh", "-c \"echo failed >&2; exit 3\"", "failed\n", false)]
    [InlineData("sleep", "30", "", true)]
    [InlineData("/nonexistent/program", "", null, true)]
    public void Execute_ReportsFailureTimeoutAndMissingProgram(string fileName, string arguments, string? standardError, bool hasExceptionMessage)
    {
        var result = CommandExecutor.Execute(fileName, TimeSpan.FromSeconds(2), arguments);

        Assert.False(result.Success);
        Assert.Equal(standardError, result.StandardError);
        Assert.Equal(hasExceptionMessage, result.ExceptionMessage is not null);
        Assert.Throws<InvalidOperationException>(result.EnsureSuccessResult);
    }
}
