/*
 * Property classes that mirror the JSON of a legacy *.spsjob file, deserialized by JobsUpgrader
 * with Newtonsoft.Json. OldJob carries the routing flags, the stored LPR command (whose
 * subcommands point at control and data files on disk) and the server-side metadata copied into
 * local jobs.
 */
using System;
using System.Collections.Generic;
using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Service.Upgrade.JobsUpgrade;

class OldJob
{
    public bool SentToFennoNo { get; set; }

    public bool PrintedToFailOver { get; set; }

    public string LocalJobId { get; set; }

    /// <summary>
    /// False sends the job down the LPM path, which reads only ServerJobData; true routes it by the
    /// two flags above.
    /// </summary>
    public bool HasJobData { get; set; }

    public StoredCommand StoredCommand { get; set; }

    public DateTime JobCreationDate { get; set; }

    public DateTime JobExpirationDate { get; set; }

    public ServerJobData ServerJobData { get; set; }

    public Printer FallbackPrinter { get; set; }
}

class StoredCommand
{
    public SubCommand[] SubCommands { get; set; }

    public string SubCommandsId { get; set; }

    /// <summary>
    /// Compared with CommandCode.ReceivePrintJob to accept the job.
    /// </summary>
    public int CommandCode { get; set; }

    public string Queue { get; set; }

    public int CommandResult { get; set; }
}

class SubCommand
{
    public int CommandCode { get; set; }

    public string Name { get; set; }

    public int ByteCount { get; set; }

    public int[] CommandContentData { get; set; }

    /// <summary>
    /// Path of the file holding this subcommand's content; it must still exist for validation to
    /// pass.
    /// </summary>
    public string BackingDataFilePath { get; set; }

    public int CommandResult { get; set; }
}

class ServerJobData
{
    public string Owner { get; set; }

    public string Computer { get; set; }

    public string Name { get; set; }

    public int Size { get; set; }

    public DesktopClient.Service.JobProcessor.Models.JobInfo JobInfo { get; set; }

    public DateTime Timestamp { get; set; }

    public int? ProjectId { get; set; }

    public RejectReason ReasonForRejection { get; set; }

    /// <summary>
    /// Only the LPM path reads this, copying it to the local job's printer name.
    /// </summary>
    public string LocalPrinterName { get; set; }

    public string AccountReference { get; set; }
}
