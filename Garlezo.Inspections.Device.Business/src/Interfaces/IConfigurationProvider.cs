/*
 * Declares reading a named setting as a string, with an optional error provider, and inserting or
 * updating a named value.
 */
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IConfigurationProvider
    {
        string GetConfiguration (string settingName, IErrorProvider errorProvider = null);

        void InsertConfigurationValue(string name, string value);

        void UpdateConfigurationValue(string name, string value);
    }
}
