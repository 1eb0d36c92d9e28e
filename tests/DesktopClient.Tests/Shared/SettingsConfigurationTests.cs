using DesktopClient.Shared.Configuration.Providers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Tests.Shared;

public class SettingsConfigurationTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    private sealed class CapturingLoggerProvider : ILoggerProvider, ILogger
    {
        public List<string> Messages { get; } = new();
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
            => Messages.Add(formatter(state, exception));
        public void Dispose() { }
    }

    [Fact]
    public void ConfigIniIsReadAndReloadLogsTheChangedKeys()
    {
        var file = Path.Combine(_folder, "config.ini");
        File.WriteAllText(file, "[ConnectionInfo]\nServerAddress=127.0.0.1\nServerPort=8443\n[General]\nClientMode=Private\n");

        var configuration = new ConfigurationBuilder()
            .AddIniFileWithChangesLogger(source =>
            {
                source.Path = "config.ini";
                source.FileProvider = new PhysicalFileProvider(_folder);
                source.Optional = false;
            })
            .Build();

        Assert.Equal("127.0.0.1", configuration["ConnectionInfo:ServerAddress"]);
        Assert.Equal(8443, configuration.GetValue<int>("ConnectionInfo:ServerPort"));

        var logs = new CapturingLoggerProvider();
        var services = new ServiceCollection().AddLogging(b => b.AddProvider(logs)).BuildServiceProvider();
        foreach (var provider in configuration.Providers.OfType<IConfigurableConfigurationProvider>())
        {
            provider.Configure(services);
        }

        File.WriteAllText(file, "[ConnectionInfo]\nServerAddress=127.0.0.2\nServerPort=8443\n");
        configuration.Reload();

        Assert.Equal("127.0.0.2", configuration["ConnectionInfo:ServerAddress"]);
        Assert.Contains(logs.Messages, m => m.Contains("ConnectionInfo:ServerAddress") && m.Contains("127.0.0.2"));
        Assert.Contains(logs.Messages, m => m.Contains("removed") && m.Contains("General:ClientMode"));
        Assert.DoesNotContain(logs.Messages, m => m.Contains("ServerPort"));
    }

    public void Dispose() => Directory.Delete(_folder, true);
}
