/*
 * Declares a single parameterless lookup that returns one AcademicYear entity.
 */
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IAcademicYearProvider
    {
        AcademicYear Get();
    }
}
