/*
 * Launcher activity that clears the stored UserId and selectedInspectionTab, copies Context from
 * the raw config XML into shared preferences, and forwards to UserSelection. NoHistory keeps it
 * off the back stack.
 */
using Android.App;
using Android.Content;
using Android.Preferences;
using System.Xml.Linq;

namespace Garlezo.Inspections.Device.UI
{
  [Activity(MainLauncher = true, NoHistory = true, Theme = "@style/Theme.Splash", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape, Icon = "@drawable/icon")]
  public class Splash : Activity
  {
    protected override void OnCreate(Android.OS.Bundle bundle)
    {
      base.OnCreate(bundle);

      // Clear the stored value for UserId
      var prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
      var prefEditor = prefs.Edit();
      prefEditor.Remove("UserId");
      prefEditor.Commit();
      
      // get the context out of the config file and place it into shared prefs
      using var configStream = Resources.OpenRawResource(Resource.Raw.config);
      XDocument configDoc = XDocument.Load(configStream);
      
      // Config/Context must exist, or the chained Element calls fail, while OidcEnabled is
      // optional and is read as "false" when missing.
      string context = configDoc.Element("Config").Element("Context").Value;
      string oidcEnabled = configDoc.Element("Config").Element("OidcEnabled")?.Value;
      
      if(oidcEnabled == null) oidcEnabled = "false";
      
      prefEditor.PutString("Context", context);
      
      prefEditor.Remove("selectedInspectionTab");
      prefEditor.Commit();

      string kxId = string.Empty;
      string email = string.Empty;
      
      // Only when OidcEnabled matches "true" in any letter case are the stored KxId and UserEmail
      // passed on; otherwise both extras are empty strings.
      if(oidcEnabled.ToLower() == "true")
      {
      	// "-1" is the fallback when no KxId has been stored.
      	kxId = Xamarin.Essentials.Preferences.Get("KxId", "-1");
				email = Xamarin.Essentials.Preferences.Get("UserEmail", string.Empty);
      }
      
      Intent intent = new Intent();

      intent.SetFlags(Android.Content.ActivityFlags.NewTask);
      intent.SetFlags(Android.Content.ActivityFlags.SingleTop);
      intent.PutExtra("UserId", kxId);
      intent.PutExtra("Email", email);
      intent.SetClass(this, typeof(UserSelection));

      this.StartActivity(intent);

      RunOnUiThread(() =>
      {
        // Replaces the default activity transition with a fade out of the splash.
        OverridePendingTransition(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out);
      });
    }
  }
}
