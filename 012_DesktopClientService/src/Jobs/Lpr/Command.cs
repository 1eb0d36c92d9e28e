namespace DesktopClient.Service.Jobs.Lpr
{
    /// <summary>
    /// Header of the request first sent by the LPR client to the server.
    /// </summary>
    /// <remarks>
    /// See RFC 1179, section Commands.
    /// </remarks>
    internal struct Command
    {
        /// <summary>
        /// The command code. 
        /// </summary>
        public CommandCode CommandCode;

        /// <summary>
        /// The command arguments given.
        /// </summary>
        public string[] Arguments;
    }

    /// <summary>
    /// Values repeat: 1 to 5 are the top-level commands, while AbortJob, ControlFile and DataFile
    /// reuse 1 to 3 as subcommands of ReceivePrintJob, so equal values compare and print alike.
    /// </summary>
    internal enum CommandCode
    {
        PrintWaitingJobs = 1,
        ReceivePrintJob = 2,
        QueueStateRequestShort = 3,
        QueueStateRequestLong = 4,
        RemoveJobs = 5,

        AbortJob = 1,
        ControlFile = 2,
        DataFile = 3
    }
}
