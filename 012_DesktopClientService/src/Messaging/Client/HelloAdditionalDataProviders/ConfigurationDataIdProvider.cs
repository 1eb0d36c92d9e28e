/*
 * Builds the configurationId property for the hello message from the configuration manager's
 * current ConfigurationId, and re-raises the manager's configuration-change event as DataChanged
 * so consumers know to rebuild it. The subscription is made in the constructor and removed only by
 * Dispose.
 */
using DesktopClient.Service.Configuration;
using Newtonsoft.Json.Linq;
using System;

namespace DesktopClient.Service.Messaging.Client.HelloAdditionalDataProviders
{
    internal class ConfigurationDataIdProvider : IHelloAdditionalDataProvider, IDisposable
    {
        private bool _disposedValue;
        private readonly ClientConfigurationManager _clientConfigurationManager;

        public event EventHandler? DataChanged;

        /// <summary>
        /// A new property is built on every read, so each access returns the ConfigurationId as it
        /// is at that moment.
        /// </summary>
        public JProperty Data => new JProperty("configurationId", _clientConfigurationManager.ConfigurationId);
        public ConfigurationDataIdProvider(ClientConfigurationManager clientConfigurationManager)
        {
            _clientConfigurationManager = clientConfigurationManager;
            _clientConfigurationManager.ClientConfigurationChanged += OnConfigurationChanged;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a repeated Dispose harmless, so the unsubscribe runs at most once.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _clientConfigurationManager.ClientConfigurationChanged -= OnConfigurationChanged;
                }

                _disposedValue = true;
            }
        }

        private void OnConfigurationChanged(object? sender, EventArgs e)
        {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
