/*
 * Returns the current academic year record by handing the call straight to the static
 * AcademicYearConnector, with no checks or caching.
 */
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class AcademicYearProvider : IAcademicYearProvider
    {
        public Domain.Entities.AcademicYear Get()
        {
            return AcademicYearConnector.Get();
        }
    }
}
