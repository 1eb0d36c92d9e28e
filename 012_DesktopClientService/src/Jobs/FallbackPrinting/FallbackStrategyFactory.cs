/*
 * Chooses the release strategy for a fallback job. It looks up the job's queue, finds the
 * configured fallback printer whose Id equals the queue's PrinterId, and resolves
 * DirectPrintFallbackStrategy bound to that printer. When no printer matches, it resolves
 * PrinterSelectionFallbackStrategy instead. Each call opens a child Autofac scope with the job
 * registered as an instance.
 */
using Autofac;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.RestApi.Models;
using Microsoft.Extensions.Options;

namespace DesktopClient.Service.Jobs.FallbackPrinting;

internal class FallbackStrategyFactory
{
	private readonly ILifetimeScope _lifetimeScope;
	private readonly FallbackQueuesRepository _queuesRepository;
	private readonly IOptionsMonitor<FallbackPrintingOptions> _optionsMonitor;

	public FallbackStrategyFactory(ILifetimeScope lifetimeScope, FallbackQueuesRepository queuesRepository, IOptionsMonitor<FallbackPrintingOptions> optionsMonitor)
	{
		_lifetimeScope = lifetimeScope;
		_queuesRepository = queuesRepository;
		_optionsMonitor = optionsMonitor;
	}

	public async Task<BaseFallbackStrategy> CreateAsync(LocalJob job)
	{
		Queue? queue = null;
		// Any error from the queue lookup is swallowed, which leaves queue null so the printer
		// match below compares against null.
		try
		{
			queue = await _queuesRepository.GetQueueAsync(job.Queue.Name);
		}
		catch (Exception) { }

		using var lifetimeScope = _lifetimeScope.BeginLifetimeScope(container =>
		{
			container.RegisterInstance(job);
		});

		var printer = _optionsMonitor.CurrentValue.Printers.FirstOrDefault(printer => printer.Id == queue?.PrinterId);
		if (printer is null)
		{
			return lifetimeScope.Resolve<PrinterSelectionFallbackStrategy>();
		}
		else
		{
			// TypedParameter supplies the matched printer as the Printer constructor argument.
			return lifetimeScope.Resolve<DirectPrintFallbackStrategy>(Autofac.TypedParameter.From(printer));
		}
	}
}
