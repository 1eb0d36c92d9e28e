/*
 * Builds the printer configurations offered to the user. Each online queue's drivers are matched
 * by configuration name to driver-store capture collections, and every capture in a matching
 * collection yields one PrinterConfigurationInfo. The two public methods differ only in whether
 * the queues are force-reloaded or read through the normal lookup; GetDriversCapturesCollection is
 * called on each use. PrinterConfigurationInfo has value equality over its six properties.
 */
using DesktopClient.Agent.Library.Services.PrinterProvisioning;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.DriverStore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.SessionManagment.Repository
{
    public sealed class PrinterConfigurationInfo : IEquatable<PrinterConfigurationInfo>
    {
        public int PrinterId { get; set; }
        public string PrinterName { get; set; } = null!;
        public string QueueName { get; set; } = null!;
        public PrinterDriverCore.Models.PortType PortType { get; set; }
        public PrinterDriverCore.Models.PrinterDriverInfo? DriverInfo { get; set; }
        public PrinterDriverCore.Models.PrinterConfiguration? PrinterConfiguration { get; set; }

        public override bool Equals(object? obj)
        {
            return obj is PrinterConfigurationInfo other && Equals(other);
        }

        public bool Equals(PrinterConfigurationInfo? other)
        {
            // Compares the four simple properties first. DriverInfo and PrinterConfiguration are
            // then compared through their own Equals, where both being null counts as equal and
            // only one being null does not.
            if (other != null && PrinterId == other.PrinterId && PrinterName == other.PrinterName && QueueName == other.QueueName && PortType == other.PortType)
            {
                if (DriverInfo?.Equals(other.DriverInfo) ?? other.DriverInfo == null)
                    return PrinterConfiguration?.Equals(other.PrinterConfiguration) ?? other.PrinterConfiguration == null;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Combines the same six values that Equals compares, so equal instances hash alike as
            // long as the nested types' hash codes agree with their Equals.
            return HashCode.Combine(PrinterId, PrinterName, QueueName, PortType, DriverInfo, PrinterConfiguration);
        }
    }

    internal class UserPrintersRepository : IUserPrintersRepository
    {
        private readonly IUserQueuesRepository _userQueuesRepository;
        private readonly DriverStoreRepository _driverStoreRepository;

        public UserPrintersRepository(IUserQueuesRepository userQueuesRepository, DriverStoreRepository driverStoreRepository)
        {
            _userQueuesRepository = userQueuesRepository;
            _driverStoreRepository = driverStoreRepository;
        }

        public async Task<IEnumerable<PrinterConfigurationInfo>> ForceUpdateAndGetPrintersAsync()
        {
            var queues = await _userQueuesRepository.ForceUpdateAndGetQueuesAsync().ConfigureAwait(false);
            var driversCaptures = await _driverStoreRepository.GetDriversCapturesCollection().ConfigureAwait(false);

            return CreatePrinterList(driversCaptures, queues);
        }

        public async Task<IEnumerable<PrinterConfigurationInfo>> GetPrintersAsync()
        {
            var queues = await _userQueuesRepository.GetQueuesAsync().ConfigureAwait(false);
            var driversCaptures = await _driverStoreRepository.GetDriversCapturesCollection().ConfigureAwait(false);

            return CreatePrinterList(driversCaptures, queues);
        }

        /// <summary>
        /// Returns a deferred query, so each enumeration reruns the matching. Example: one online
        /// queue with two drivers, where the first driver's Configuration names a collection
        /// holding three captures and the second matches nothing, gives three entries. Offline
        /// queues contribute none.
        /// </summary>
        private static IEnumerable<PrinterConfigurationInfo> CreatePrinterList(IEnumerable<DriversCapturesCollection> driversCaptures, IEnumerable<KeyValuePair<int, Queue>> queues)
        {
            return queues.Where(queue => queue.Value.IsOnline).SelectMany(queue =>
            {
                return queue.Value.Drivers.SelectMany(driver =>
                {
                    var matchingCollections = driversCaptures.Where(collection => collection.Name == driver.Configuration);
                    return matchingCollections.SelectMany(collection =>
                    {
                        return collection.Captures.Select(capture =>
                        {
                            return CreatePrinterInfo(queue.Key, driver.PrinterName, queue.Value.Name, capture, collection.Name);
                        });
                    });
                });
            });
        }

        /// <summary>
        /// PrinterId is the queue's dictionary key. Port type, version, hash and platform come from
        /// the capture's package. The configuration pairs the capture's own hash with the
        /// collection name, which equals the driver's Configuration.
        /// </summary>
        private static PrinterConfigurationInfo CreatePrinterInfo(int printerId, string printerName, string queueName, Capture capture, string capturesName)
        {
            return new PrinterConfigurationInfo()
            {
                PrinterId = printerId,
                PrinterName = printerName,
                QueueName = queueName,
                PortType = capture.Package.PortType,
                DriverInfo = new ()
                {
                    Model = capture.DriverName,
                    Version = capture.Package.Version,
                    Hash = capture.Package.Hash,
                    Platform = capture.Package.Platform,
                },
                PrinterConfiguration = new ()
                {
                    Hash = capture.Hash,
                    Name = capturesName,
                }
            };
        }
    }
}
