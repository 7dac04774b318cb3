/*
 * Declares a parameterless Site lookup and a yes-or-no selective sync check.
 */
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface ISiteProvider
    {
        Site Get();

        bool IsSelectiveSyncAllowed();
    }
}
