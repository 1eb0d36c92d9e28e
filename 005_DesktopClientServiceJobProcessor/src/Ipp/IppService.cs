/*
 * Applies IPP printer settings and builds printer addresses. ConfigurePrinters hands the same
 * printer sequence first to the job processor manager and then to storage. GetPrinterUri joins the
 * configured IPP server base URI with a printer name.
 */
using System;
using System.Collections.Generic;
using DesktopClient.Service.JobProcessor.Models;
using Microsoft.Extensions.Options;

namespace DesktopClient.Service.JobProcessor.Ipp
{
	internal class IppService : IIppService
	{
		private readonly IJobProcessorManager _jobProcessorManager;
		private readonly JobProcessorStartOptions _jobProcessorStartOptions;
		private readonly IIppPrintersStorage _ippPrintersStorage;


		public IppService(
			IJobProcessorManager jobProcessorManager, 
			IOptions<JobProcessorStartOptions> jobProcessorStartOptions, 
			IIppPrintersStorage ippPrintersStorage)
		{
			_jobProcessorManager = jobProcessorManager;
			_jobProcessorStartOptions = jobProcessorStartOptions.Value;
			_ippPrintersStorage = ippPrintersStorage;
		}


		public void ConfigurePrinters(IEnumerable<IppPrinter> printers)
		{
			_jobProcessorManager.ConfigureIppPrinters(printers);
			// Runs only after the manager call returns, so if the manager throws, the printers are
			// not saved.
			_ippPrintersStorage.SavePrinters(printers);
		}

		public Uri GetPrinterUri(string printerName)
		{
			return new Uri(_jobProcessorStartOptions.IppServerUrl, printerName);
		}
	}
}
