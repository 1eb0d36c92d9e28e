/*
 * Handles one LPR client connection: it reads a newline-terminated command and, for a
 * receive-print-job command, loops over subcommands that store control file fields and data file
 * bytes in this instance's fields. Every command line and every finished file transfer is answered
 * with a single zero byte. When the peer closes the connection, ReceiveJobAsync passes the stored
 * data file, names and size to the JobManager as one job. Because per-job state lives in fields,
 * an instance serves exactly one connection.
 */
using System.Net.Sockets;
using System.Text;
using DesktopClient.Service.JobProcessor;
using DesktopClient.Service.Jobs.SpoolingJobs;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Service.Jobs.Lpr;

internal class Connection
{
    /// <summary>
    /// Each of these characters splits arguments on its own, so a run of them yields empty
    /// arguments.
    /// </summary>
    internal static readonly char[] CommandArgumentsSeparator = [' ', '\t', '\v', '\f'];
    /// <summary>
    /// Sent as the acknowledgement, and also the byte required to follow control file contents.
    /// </summary>
    private const byte ACK = 0;
    private const int BufferSize = 4096;
    private readonly Stream _connectionStream;
    private readonly JobManager _jobManager;
    private readonly ILogger _logger;
    /// <summary>
    /// Used as the job name only when no control file was parsed; Parse replaces it, with an empty
    /// string if no N line is present.
    /// </summary>
    private string _fileName = "noname";
    private string _hostName;
    /// <summary>
    /// Path of the latest stored data file; while it is null or empty, no job is handed to the
    /// JobManager.
    /// </summary>
    private string _jobFile;
    private string _jobName;
    private long _size;
    private string _userName;

    public Connection(Stream connectionStream, JobManager jobManager, ILogger logger)
    {
        _jobManager = jobManager;
        _connectionStream = connectionStream;
        _logger = logger;
    }

    public async Task ReceiveJobAsync(CancellationToken ct)
    {
        _logger.LogDebug("Receiving job command...");

        var command = await ReadCommand(ct);
        if (command is null)
        {
            return;
        }

        _logger.LogDebug("SpoolJob command received | Command={Command}", command.Value.CommandCode.ToString());
        // The first argument of the top-level command is passed on with the job as its queue name.
        var queueName = command.Value.Arguments[0];

        // Other command codes skip the subcommand loop, so _jobFile stays unset and the check
        // below creates no job.
        if (command.Value.CommandCode == CommandCode.ReceivePrintJob)
        {
            await ReceivePrintJobAsync(ct);
        }

        if (!string.IsNullOrEmpty(_jobFile))
        {
            // The job name falls back to the control file's N value, or to "noname" without a
            // control file, when no J value was given.
            _jobManager.ReceiveJob(new ReceiveJobParams(_jobFile, string.IsNullOrEmpty(_jobName) ? _fileName : _jobName, _hostName, queueName, _userName, _size, null));
        }
    }

    private async Task SendAckAsync(CancellationToken ct)
    {
        var ackBuffer = new byte[] { ACK };
        await _connectionStream.WriteAsync(ackBuffer.AsMemory(0, 1), ct);
        await _connectionStream.FlushAsync(ct);
    }

    private async Task ReceivePrintJobAsync(CancellationToken ct)
    {
        // Ends only when the peer closes the connection; an unsupported subcommand throws and ends
        // the whole connection.
        while (true)
        {
            var command = await ReadCommand(ct);
            if (command is null)
            {
                return;
            }

            switch (command.Value.CommandCode)
            {
                case CommandCode.AbortJob:
                    AbortJob();
                    break;

                case CommandCode.ControlFile:
                    await ReceiveControlFileAsync(command.Value, ct);
                    break;

                case CommandCode.DataFile:
                    await ReceiveDataFileAsync(command.Value, ct);
                    break;

                default:
                    throw new ArgumentException($"Unsupported subcommand {command.Value.CommandCode}");
            }
        }
    }

    private void AbortJob()
    {
        _logger.LogInformation("SpoolJob aborted");
        // Clearing the path as well as deleting the file keeps ReceiveJobAsync from handing on an
        // aborted job.
        if (!string.IsNullOrEmpty(_jobFile))
        {
            File.Delete(_jobFile);
            _jobFile = null;
        }
    }

    private async Task ReceiveDataFileAsync(Command command, CancellationToken ct)
    {
        _logger.LogDebug("Receiving content data");

        if (command.Arguments.Length != 2)
        {
            throw new ArgumentException("Received control file command has invalid parameters");
        }

        // The first argument is the byte count of the data file.
        var expectedSize = int.Parse(command.Arguments[0]);
        if (expectedSize < 0)
        {
            throw new ArgumentException($"Invalid size of the data file: {expectedSize}");
        }

        var buffer = new byte[BufferSize];
        long checkSize = 0;
        // Each data file gets a new temporary path, so only the last one received is handed on.
        _jobFile = Sellerex.Path.GetTemporarySafeFile();
        using (var file = new FileStream(_jobFile, FileMode.OpenOrCreate))
        {
            var size = expectedSize;
            // Reads expectedSize + 1 bytes and writes all but the last one, the single byte the
            // sender appends after the contents. Example: for 5000 the loop reads 4096 (size 904),
            // then min(4096, 905) = 905, so size becomes -1 and the chunk is written as 904 bytes.
            while (size != -1)
            {
                // Capping each read at size + 1 lets size fall to -1 but no lower, which is what
                // ends the loop.
                var toRead = (int)Math.Min(BufferSize, size + 1L);
                var read = await _connectionStream.ReadAsync(buffer.AsMemory(0, toRead), ct);
                if (read == 0)
                {
                    throw new InvalidDataException("Connection closed unexpectedly! Not enough data received.");
                }

                checkSize += read;
                size -= read;
                if (size < 0)
                {
                    read--;
                    checkSize--;
                }
                await file.WriteAsync(buffer.AsMemory(0, read), ct);
            }
        }

        var fileInfo = new FileInfo(_jobFile);
        await SendAckAsync(ct);
        // The reported size is taken from the file on disk, not from checkSize.
        _size = fileInfo.Length;
        _logger.LogDebug("SpoolJob content received and stored to the file | File={File}, Size={Size}", _jobFile, _size);
    }

    private async Task ReceiveControlFileAsync(Command command, CancellationToken ct)
    {
        _logger.LogDebug("Receiving control data");

        if (command.Arguments.Length != 2)
        {
            throw new ArgumentException("Received control file command has invalid parameters");
        }

        // The first argument is the byte count; zero and anything above 10 KiB are rejected before
        // the buffer is allocated.
        var sizeOfControlFile = int.Parse(command.Arguments[0]);
        if (sizeOfControlFile == 0)
        {
            throw new ArgumentException("Size of the control file is not specified");
        }

        if (sizeOfControlFile > 10 * 1024)
        {
            throw new ArgumentException($"The control file is too large: {sizeOfControlFile}");
        }

        var buffer = new byte[sizeOfControlFile];
        await _connectionStream.ReadExactlyAsync(buffer, ct).ConfigureAwait(false);
        // Code page 0 is resolved through the registered encoding providers, including the one
        // LprServer registers in its constructor.
        var controlFile = Encoding.GetEncoding(0).GetString(buffer, 0, sizeOfControlFile);
        // The sender must follow the contents with a zero byte before this side acknowledges.
        if (_connectionStream.ReadByte() != ACK)
        {
            throw new ArgumentException("Bad data");
        }

        await SendAckAsync(ct);
        // Overwrites all four name fields, so a later control file replaces an earlier one's
        // values.
        ControlDataFile.Parse(controlFile, out _hostName, out _userName, out _jobName, out _fileName);
    }

    private async Task<Command?> ReadCommand(CancellationToken ct)
    {
        var sb = new StringBuilder();
        var data = new byte[1];

        // Reading one byte at a time leaves everything after the newline in the stream for the
        // next command or file transfer.
        if (await _connectionStream.ReadAsync(data.AsMemory(0, 1), ct) == 0)
        {
            return null;
        }

        while (data[0] != '\n')
        {
            // Each byte becomes one char by its numeric value; no text decoding is applied to
            // command lines.
            sb.Append((char)data[0]);
            var read = await _connectionStream.ReadAsync(data.AsMemory(0, 1), ct);
            if (read == 0)
            {
                throw new InvalidDataException("Connection closed unexpectedly.");
            }
        }

        // The line is acknowledged before it is parsed.
        await SendAckAsync(ct);
        var commandAndArgs = sb.ToString();
        // The first character is the command code and the rest is split into arguments. For
        // example, "X24 name" gives code 'X' and the arguments "24" and "name".
        return new Command
        {
            CommandCode = (CommandCode)commandAndArgs[0],
            Arguments = commandAndArgs[1..].Split(CommandArgumentsSeparator)
        };
    }
}
