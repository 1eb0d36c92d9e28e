using Microsoft.Extensions.Options;
using Sellerex.Options;

namespace DesktopClient.Tests.Sellerex;

public class OptionsMonitorExtendedTests
{
    private sealed class EnabledOptions : IEquatable<EnabledOptions>
    {
        public bool Enabled { get; set; }
        public int Port { get; set; }

        public bool Equals(EnabledOptions? other) => other is not null && Enabled == other.Enabled;
        public override bool Equals(object? obj) => Equals(obj as EnabledOptions);
        public override int GetHashCode() => Enabled.GetHashCode();
    }

    private sealed class Monitor(EnabledOptions value) : IOptionsMonitor<EnabledOptions>
    {
        private Action<EnabledOptions, string?>? _listener;
        public EnabledOptions CurrentValue { get; private set; } = value;
        public EnabledOptions Get(string? name) => CurrentValue;

        public IDisposable OnChange(Action<EnabledOptions, string?> listener)
        {
            _listener = listener;
            return new CancellationTokenSource();
        }

        public void Reload(EnabledOptions value) => _listener!(CurrentValue = value, null);
    }

    [Fact]
    public void OnChange_FiresOnlyForDifferentValue_AndCurrentValueStaysStable()
    {
        var first = new EnabledOptions { Enabled = false, Port = 1 };
        var inner = new Monitor(first);
        var monitor = new OptionsMonitorExtended<EnabledOptions>(inner);
        var received = new List<EnabledOptions>();
        var subscription = monitor.OnChange(received.Add);

        inner.Reload(new EnabledOptions { Enabled = false, Port = 2 });
        Assert.Empty(received);
        Assert.Same(first, monitor.CurrentValue);

        var changed = new EnabledOptions { Enabled = true };
        inner.Reload(changed);
        Assert.Same(changed, Assert.Single(received));
        Assert.Same(changed, monitor.CurrentValue);

        subscription.Dispose();
        inner.Reload(new EnabledOptions { Enabled = false });
        Assert.Single(received);
    }
}
