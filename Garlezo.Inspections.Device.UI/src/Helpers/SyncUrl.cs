using System;
using System.Xml.Linq;
using Android.Content.Res;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.UI.Helpers.Interfaces;

namespace Garlezo.Inspections.Device.UI.Helpers
{
    /// <summary>
    /// Reads the sync service URL and the OIDC settings from res/raw/config.xml
    /// (&lt;Config&gt;&lt;SyncUrl&gt;, &lt;OidcEnabled&gt;) and from the Configuration table. The
    /// config file comes first; a setting it does not hold is read from the table.
    /// </summary>
    public class SyncUrl : ISyncUrl
    {
        public string SyncUrlLink { get; set; }

        /// <summary>
        /// There is no QR code scanner, so the URL cannot be scanned in.
        /// </summary>
        public bool AllowQRCode => false;

        public string GetSyncUrl(Resources res, IConfigurationProvider configurationProvider)
        {
            var syncUrl = ReadConfig(res, "SyncUrl");
            SyncUrlLink = string.IsNullOrEmpty(syncUrl) ? configurationProvider.GetConfiguration("SyncUrl") : syncUrl;

            return SyncUrlLink;
        }

        public Uri GetServiceUrl(Resources res, IConfigurationProvider configurationProvider)
        {
            return new Uri(GetSyncUrl(res, configurationProvider));
        }

        /// <summary>
        /// With checkLocal the config file's OidcEnabled decides, as in Splash; otherwise the
        /// Configuration table's. A missing value counts as false; case is ignored.
        /// </summary>
        public bool IsOidcEnabled(Resources res, IConfigurationProvider configurationProvider, bool checkLocal = true)
        {
            var oidcEnabled = checkLocal ? ReadConfig(res, "OidcEnabled") : configurationProvider.GetConfiguration("OidcEnabled");

            return (oidcEnabled ?? "false").ToLower() == "true";
        }

        public bool GetSyncUrlForOidc(Resources res)
        {
            return (ReadConfig(res, "OidcEnabled") ?? "false").ToLower() == "true";
        }

        public string GetClientId(Resources res, IConfigurationProvider configurationProvider)
        {
            return ReadConfig(res, "ClientId") ?? configurationProvider.GetConfiguration("ClientId");
        }

        /// <summary>
        /// The value of &lt;Config&gt;&lt;name&gt; in res/raw/config.xml, or null when it is missing.
        /// </summary>
        private static string ReadConfig(Resources res, string name)
        {
            using var configStream = res.OpenRawResource(Resource.Raw.config);
            var configDoc = XDocument.Load(configStream);

            return configDoc.Element("Config")?.Element(name)?.Value;
        }
    }
}
