namespace DesktopClient.Service.Jobs.SpoolingJobs
{
    /// <summary>
    /// Accepts a received print job stored on disk for further handling.
    /// </summary>
    internal interface IJobManager
    {
        /// <param name="jobFile">Filename of the saved file.</param>
        /// <param name="name">Name of the print job.</param>
        /// <param name="hostName">Hostname of the print job owner's computer.</param>
        /// <param name="queue">Destination print queue.</param>
        /// <param name="username">Owner of the job. This is how the job owner is identified.</param>
        /// <param name="size">Size of the job file in bytes.</param>
        void ReceiveJob(string jobFile, string name, string hostName, string queue, string username, long size);
    }
}
