/*
 * Reads and writes named configuration values through the static ConfigurationConnector; reads can
 * log a failure to an error provider before passing the exception on.
 */
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class ConfigurationProvider : IConfigurationProvider
    {
        public string GetConfiguration(string settingName, IErrorProvider errorProvider = null)
        {
            try
            {
                return ConfigurationConnector.GetConfiguration(settingName);
            }
            catch (System.Exception ex)
            {
                // Logging happens only when an error provider is supplied; the bare throw then
                // rethrows the original exception with its stack trace intact, so callers still
                // see the failure.
                if (errorProvider != null)
                {
                    errorProvider.WriteErrorToDB(ex);
                }
                throw;
            }
        }

        public void InsertConfigurationValue(string name, string value)
        {
            ConfigurationConnector.InsertConfigurationValue(name, value);
        }

        public void UpdateConfigurationValue(string name, string value)
        {
            ConfigurationConnector.UpdateConfigurationValue(name, value);
        }
    }
}
