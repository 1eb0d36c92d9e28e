using Microsoft.Extensions.Logging.Abstractions;
using Nito.AsyncEx;
using Sellerex.Async;

namespace DesktopClient.Tests.Sellerex;

public class AsyncTests
{
    [Fact]
    public async Task TaskQueuedExecutor_ProcessesInOrder_AndListsRunningAndQueuedItemsPerKey()
    {
        var processed = new List<string>();
        var firstStarted = new TaskCompletionSource();
        var releaseFirst = new TaskCompletionSource();
        var executor = new TaskQueuedExecutor<string>(NullLogger.Instance, async (item, _) =>
        {
            if (item == "a1")
            {
                firstStarted.SetResult();
                await releaseFirst.Task;
            }

            processed.Add(item);
            if (item == "b1")
            {
                throw new InvalidOperationException("failure is logged, the queue goes on");
            }
        });
        await executor.StartAsync();

        executor.Enqueue("a", "a1");
        await firstStarted.Task;
        executor.Enqueue("b", "b1");
        executor.Enqueue("a", "a2");

        Assert.Equal(["a1", "a2"], executor.GetItemsForKey("a"));
        Assert.Equal(["b1"], executor.GetItemsForKey("b"));

        releaseFirst.SetResult();
        while (processed.Count < 3)
        {
            await Task.Delay(10);
        }

        await executor.StopAsync();
        Assert.Equal(["a1", "b1", "a2"], processed);
        Assert.Empty(executor.GetItemsForKey("a"));
    }

    [Fact]
    public async Task AsyncLazyResetable_ResetRunsFactoryAgain_ExchangeReturnsPreviousValue()
    {
        var calls = 0;
        var lazy = new AsyncLazyResetable<int>(() => Task.FromResult(++calls), AsyncLazyFlags.None);

        Assert.False(lazy.IsStarted);
        Assert.Equal(1, await lazy);
        Assert.Equal(1, await lazy.Task);

        lazy.Reset();
        Assert.False(lazy.ValueAsync.IsStarted);
        Assert.Equal(2, await lazy);

        Assert.Equal(2, await lazy.ExchangeAsync(10));
        Assert.Equal(10, await lazy);
        Assert.Equal(2, calls);

        lazy.Reset();
        Assert.Equal(0, await lazy.ExchangeAsync(20));
        Assert.Equal(2, calls);
    }
}
