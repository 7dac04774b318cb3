/*
 * Supplies the areas of one site by passing the site id straight to the static AreaConnector; the
 * provider holds no state and adds no filtering.
 */
using System.Collections.Generic;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class AreaProvider : IAreaProvider
    {
        public List<Area> GetAreas(int siteId)
        {
            return AreaConnector.GetAreas(siteId);
        }
    }
}
