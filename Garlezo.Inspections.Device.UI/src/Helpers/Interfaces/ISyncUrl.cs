/*
 * Declares how sync settings are read: the settable SyncUrlLink, a read-only AllowQRCode flag, and
 * lookups of the sync URL, service Uri, OIDC state and client id from Android resources and
 * configuration.
 */
using System;
using Android.Content.Res;
using Garlezo.Inspections.Device.Business.Interfaces;



namespace Garlezo.Inspections.Device.UI.Helpers.Interfaces
{
    public interface ISyncUrl
    {
        string SyncUrlLink { get; set; }

        bool AllowQRCode { get; }

        String GetSyncUrl(Resources res, IConfigurationProvider configurationProvider);

        Uri GetServiceUrl(Resources res, IConfigurationProvider configurationProvider);

        bool IsOidcEnabled(Resources res, IConfigurationProvider configurationProvider, bool checkLocal = true);

        bool GetSyncUrlForOidc(Resources res);

        String GetClientId(Resources res, IConfigurationProvider configurationProvider);
    }
}
