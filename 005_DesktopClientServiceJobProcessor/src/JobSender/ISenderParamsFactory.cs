/*
 * Interface for building JobSenderParams for one printing protocol. Create takes the protocol plus
 * the union of fields used across protocols. The per-protocol methods take only the fields their
 * protocol names, such as a queue and sender host name for LPR and LPRS, or a peer-verification
 * flag for IPPS and LPRS.
 */
using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.Service.JobProcessor.JobSender
{
    public interface ISenderParamsFactory
    {
		/// <summary>
		/// IPP operation attributes and admin credentials are optional and default to null; every
		/// other field must be supplied even when the chosen protocol does not name it.
		/// </summary>
		JobSenderParams Create(
			PrintingProtocol printingProtocol,
			string file,
			string printerAddress,
			int port,
			string ippTemplate,
			string computerName,
			string printingQueue,
			string sender,
			string jobName,
			string clientVersion,
			object[] ippOperationAttributes = null,
			AdminCredentials adminCredentials = null);

		JobSenderParams Ipp(
			string file,
			string address,
			int port,
			string ippAddress,
			string clientVersion,
			object[] ippOperationalAttributes,
			AdminCredentials adminCredentials = null);

		/// <summary>
		/// Every parameter after verifyPeer is optional, so a caller can give just the file,
		/// address, port, IPP address and verification flag.
		/// </summary>
		JobSenderParams Ipps(
			string file,
			string address,
			int port,
			string ippAddress,
			bool verifyPeer,
			string username = null,
			string jobName = null,
			string clientVersion = null,
			ReleaseOptions releaseOptions = null,
			object[] ippOperationalAttributes = null,
			AdminCredentials adminCredentials = null);

		JobSenderParams Lpr(
			string file,
			string address,
			int port,
			string senderHostName,
			string queue,
			string userName,
			string jobName,
			AdminCredentials adminCredentials = null);

		JobSenderParams Lprs(
			string file,
			string address,
			int port,
			bool verifyPeer,
			string senderHostName,
			string queue,
			string userName,
			string jobName,
			AdminCredentials adminCredentials = null);

		/// <summary>
		/// Mpp and Raw need only the file, address and port, plus optional admin credentials.
		/// </summary>
		JobSenderParams Mpp(
			string file,
			string address,
			int port,
			AdminCredentials adminCredentials = null);

		JobSenderParams Raw(
			string file,
			string address,
			int port,
			AdminCredentials adminCredentials = null);
	}
}
