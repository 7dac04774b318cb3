/*
 * Declares one lookup that returns the list of areas for a site id.
 */
using Garlezo.Inspections.Device.Domain.Entities;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IAreaProvider
    {
        List<Area> GetAreas(int siteId);
    }
}
