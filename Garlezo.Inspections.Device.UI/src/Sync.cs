namespace Garlezo.Inspections.Device.UI
{
    using System.Collections.Generic;
    using Android.App;
    using Android.OS;

    /// <summary>
    /// The full sync. It is SyncSelection started straight into its Sync All: the empty block
    /// list asks the server for every block. The extra "deviceName" carries the name entered in
    /// the naming dialog, which SyncSelection reads when the sync starts. Back, the dialogs and
    /// the return to Main or Splash are SyncSelection's.
    /// </summary>
    [Activity(Theme = "@style/Theme.Generic", ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape)]
    public class Sync : SyncSelection
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.Sync(new List<int>());
        }
    }
}
