/*
 * Reads the site record through SiteConnector and exposes its selective sync flag.
 */
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Business.Interfaces;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class SiteProvider : ISiteProvider
    {
        public Site Get()
        {
            return SiteConnector.Get();
        }

        /// <summary>
        /// Fetches the site again on each call instead of reusing Get, so every check costs a
        /// connector read.
        /// </summary>
        public bool IsSelectiveSyncAllowed()
        {
            Site site = SiteConnector.Get();
            return site.SelectiveSync;
        }
    }   
}
