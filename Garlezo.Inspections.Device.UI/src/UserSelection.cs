using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Widget;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.UI.Adapters;

namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// The sign-in screen, started by Splash, by Back in Main and by Cancel in the device-name
    /// dialog. Tapping a user stores pref "UserId" (the user's id as text) and opens Main. With
    /// OIDC the extra "UserId" names the signed-in user, who is then signed in straight away.
    /// Sync is offered here too, because a fresh device has no users to sign in with.
    /// </summary>
    [Activity(Theme = "@style/Theme.Generic", ScreenOrientation = ScreenOrientation.SensorLandscape)]
    public class UserSelection : Activity
    {
        private readonly IDatabaseProvider databaseProvider;
        private readonly ISiteProvider siteProvider;
        private UserListAdapter userListAdapter;
        private ListView userListView;
        private TextView syncTextView;

        public UserSelection()
        {
            databaseProvider = new DatabaseProvider();
            siteProvider = new SiteProvider();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // This is the first screen that reads the database, so the seed databases are copied
            // here as in Main. Otherwise the first query would leave an empty database file that
            // Main then takes as present.
            Main.CopySeedDatabases(this, databaseProvider);

            SetContentView(Resource.Layout.UserSelection);

            userListView = FindViewById<ListView>(Resource.Id.userListView);
            userListAdapter = new UserListAdapter(this);
            userListView.Adapter = userListAdapter;
            userListView.ItemClick += UserListViewItemClick;

            syncTextView = FindViewById<TextView>(Resource.Id.syncTextView);
            syncTextView.Click += SyncTextViewClick;

            // Splash sends "" without OIDC and "-1" when no user has signed in through it, and
            // neither names a user, so the list stays on screen.
            var userId = Intent.GetStringExtra("UserId");
            for (var position = 0; position < userListAdapter.Count; position++)
            {
                if (userListAdapter.GetItemAtPosition(position).Id.ToString() == userId)
                {
                    SignIn(userListAdapter.GetItemAtPosition(position));
                    return;
                }
            }
        }

        private void UserListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            SignIn(userListAdapter.GetItemAtPosition(e.Position));
        }

        private void SignIn(User user)
        {
            // Commit writes synchronously, so Main and the screens after it read the new user.
            var prefEditor = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext).Edit();
            prefEditor.PutString("UserId", user.Id.ToString());
            prefEditor.Commit();

            var intent = new Intent();
            intent.SetClass(this, typeof(Main));
            StartActivity(intent);
        }

        /// <summary>
        /// The same choice as Sync in Main: the site setting decides between choosing what to
        /// sync and a full sync. Messages are shown again after the sync, as from Main.
        /// </summary>
        private void SyncTextViewClick(object sender, EventArgs e)
        {
            InspectionApplication.ShowMessages = true;

            var intent = new Intent();
            intent.SetClass(this, siteProvider.IsSelectiveSyncAllowed() ? typeof(SyncSelection) : typeof(Sync));
            StartActivity(intent);
        }
    }
}
