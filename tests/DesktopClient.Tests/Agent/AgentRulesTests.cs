using DesktopClient.Agent.Library;
using DesktopClient.Agent.Library.Jobs;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Service.JobProcessor.Models;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.Accounts;
using DesktopClient.Shared.RestApi.Models.Jobs;
using Microsoft.Extensions.Logging.Abstractions;

namespace DesktopClient.Tests.Agent;

public class AgentRulesTests
{
    private static readonly PriceList s_priceList = new() { CounterPrice = [0.1, 0.5, 0, 0, 0, 0.02, 0.04] };

    [Theory]
    [InlineData(Paper.A4, 10, 0, 1, false, 10 * 0.1 + 10 * 0.02)]
    [InlineData(Paper.A4, 10, 4, 2, false, 6 * 0.1 * 2 + 4 * 0.5 * 2 + 10 * 0.02)]
    [InlineData(Paper.A3, 10, 4, 1, false, 6 * 2 * 0.1 + 4 * 2 * 0.5 + 10 * 0.04)]
    [InlineData(Paper.A4, 5, 0, 0, true, 5 * 0.1 + 3 * 0.02)]
    public void PriceCalculator_CountsClicksCopiesAndSheets(Paper paper, int pages, int color, int copies, bool duplex, double expected)
    {
        var job = new Job { Paper = paper, PageCount = pages, ColorCount = color, Copies = copies, Duplex = duplex };

        PriceCalculator.UpdateJobPrice(NullLogger.Instance, job, s_priceList);

        Assert.Equal(expected, job.PriceRange!.Max, 6);
        Assert.Equal(job.PriceRange.Min, job.PriceRange.Max);
    }

    [Fact]
    public async Task AccountConvertor_FlagsAccountsTheJobCannotUse()
    {
        await using var agent = await AgentHarness.StartAsync();
        var convertor = agent.Resolve<AccountConvertor>();
        var job = new Job { PageCount = 6, ColorCount = 6, MonoCount = 0, PriceRange = new PriceRange { Min = 3, Max = 6 } };

        var credit = convertor.ConvertAccount(new Account { Reference = "c", Name = "Credit", Type = "credit", Limits = new Limits { Price = 5 } }, job);
        Assert.True(credit.IsLimitReached);
        Assert.Equal("(spent)", credit.Balance);
        Assert.False(convertor.ConvertAccount(new Account { Reference = "c", Type = "credit", Limits = new Limits { Price = 6 } }, job).IsLimitReached);

        Assert.True(convertor.ConvertAccount(new Account { Reference = "q", Type = "quota", Limits = new Limits { Total = 100, Color = 5, DenyAccess = 1 } }, job).IsLimitReached);
        var quota = convertor.ConvertAccount(new Account { Reference = "q", Type = "quota", Limits = new Limits { Total = 100, Color = 50, DenyAccess = 1 } }, job);
        Assert.False(quota.IsLimitReached);
        Assert.Equal("(100 total / 50 color)", quota.Balance);

        Assert.Throws<ArgumentException>(() => convertor.ConvertAccount(new Account { Type = "costCentre" }, job));
    }

    [Theory]
    [InlineData(new[] { false, true }, 1, true, "a")]
    [InlineData(new[] { false, false }, 2, false, null)]
    [InlineData(new[] { true, true }, 0, true, null)]
    public void AccountSelection_IsAutomaticUnlessTwoAccountsCanPay(bool[] limitReached, int available, bool automatic, string? reference)
    {
        var accounts = limitReached.Select((reached, i) => (IAccountViewModel)new AccountViewModel(i == 0 ? "a" : "b", "", "", "credit", reached)).ToList();

        Assert.Equal(automatic, Helpers.TryAutoPaymentAccountSelect(new Job(), accounts, out var selected));
        Assert.Equal(automatic ? reference : null, selected);
        Assert.Equal(available > 1, Helpers.NeedAccountSelection(new Job(), accounts));
    }
}
