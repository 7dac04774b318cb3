/*
 * Runs the home screen of the inspection app: a portrait activity that lists rooms and reviews in
 * four tabs (due with its overdue and open sub-lists, ad-hoc, completed, and pre-arrival with its
 * due, open and done sub-lists), each shown through a ListView whose adapter is built from the
 * search text, a sort order and a sort direction. The default shared preferences hold the state
 * that these methods pass between them: sort direction, the order-by choice for regular and for
 * pre-arrival lists, the search filter and the selected tab. Whenever one of these changes, the
 * adapters are rebuilt rather than updated. Tab buttons and sub-tab labels switch view visibility,
 * and RefreshLists rebuilds only the lists that are visible or forced. Tapping an item copies room
 * or review values into an Intent and starts the inspection screen or the summary screen. When the
 * SyncLockDevice configuration value is "true", an information layout replaces the list screen and
 * none of the list state is bound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidHUD;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Util;
using Android.Preferences;
using Android.Graphics;
using Android.Graphics.Drawables;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using Garlezo.Inspections.Device.UI.Adapters;
using Garlezo.Inspections.Device.UI.Helpers;
using Garlezo.Inspections.Device.UI.Helpers.Interfaces;
using Xamarin.Essentials;
using Plugin.Media;

namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// Locking orientation to portrait means a rotation does not recreate the activity, so the
    /// state held in fields survives while the screen is open.
    /// </summary>
    [Activity(Theme = "@style/Theme.Generic", ScreenOrientation = ScreenOrientation.Portrait)]
    public class Main : Activity
    {
        /// <summary>
        /// There is one adapter per list view. Filtering, sorting and tab changes replace the
        /// adapter with a new instance and attach it to its ListView. The adapters for the ad-hoc
        /// and completed lists stay null until their tab is first opened, or until a saved ad-hoc
        /// tab is restored.
        /// </summary>
        private DueInspectionListAdapter dueListAdapter;
        private OverdueInspectionListAdapter overdueListAdapter;
        private OpenInspectionListAdapter openListAdapter;
        private AdhocInspectionListAdapter adhocListAdapter;
        private CompletedInspectionListAdapter completedListAdapter;
        private InspectionTypeListAdapter inspectionTypeListAdapter;
        private MessagesListAdapter messagesListAdapter;
        private DuePreArrivalListAdapter duePreArrivalListAdapter;
        private OpenPreArrivalListAdapter openPreArrivalListAdapter;
        private DonePreArrivalListAdapter donePreArrivalListAdapter;

        /// <summary>
        /// These providers are created with their concrete types in the constructor. No other code
        /// in this class assigns them.
        /// </summary>
        private readonly IAcademicYearProvider academicYearProvider;
        private readonly IConfigurationProvider configurationProvider;
        private readonly IInspectionProvider inspectionProvider;
        private readonly ISiteProvider siteProvider;
        private readonly IErrorProvider errorProvider;
        /// <summary>
        /// The Text values are what gets stored under OrderBySelection and compared again in
        /// GetSortOrder and BuildOrderBySpinner. Changing a Text string therefore stops a choice
        /// saved under the old text from being found.
        /// </summary>
        private readonly OrderByItem[] orderByOptions =
        {
            new OrderByItem { OrderBy = SortOrder.StudentName, Text = "Student Name" },
            new OrderByItem { OrderBy = SortOrder.Room, Text = "Room" }
        };
        
        /// <summary>
        /// These are the order choices for the pre-arrival tab. They are stored under
        /// PreOrderBySelection and resolved by GetPreSortOrder, which falls back to Room.
        /// </summary>
        private readonly OrderByItem[] preOrderByOptions =
        {
            new OrderByItem { OrderBy = SortOrder.Room, Text = "Room" },
            new OrderByItem { OrderBy = SortOrder.SubBlock, Text = "Sub Block" },
            new OrderByItem { OrderBy = SortOrder.Block, Text = "Block" },
            new OrderByItem { OrderBy = SortOrder.Area, Text = "Area" }
        };

        /// <summary>
        /// The value is used as the Android log tag, through ApplicationName.
        /// </summary>
        private const string applicationName = "KxInspections";
        private readonly IDatabaseProvider databaseProvider;
        private readonly IMessageProvider messageProvider;
        private readonly ISyncUrl syncUrl;
        private TextView site;
        private TextView inspectionTypeAndCount;
        private TextView academicYearText;
        private TextView syncTextView;
        private TextView overdueTextView;
        private TextView openTextView;
        private TextView dueTextView;
        private TextView cancelDialogText;
        private TextView contextTextView;
        private TextView infoTextView;
        private TextView closeTextView;
        private TextView deviceNameTextView;
        private TextView syncServiceUrlTextView;
        private TextView appVersionTextView;
        private TextView okmessage;
        private TextView duePreArrivalTextView;
        private TextView openPreArrivalTextView;
        private TextView donePreArrivalTextView;
        private Button dueInspectionsButton;
        private Button adhocInspectionsButton;
        private Button completedInspectionsButton;
        private Button preArrivalInspectionsButton;
        private ListView dueListView;
        private ListView overdueListView;
        private ListView openListView;
        private ListView adhocListView;
        private ListView completedListView;
        private ListView inspectionTypeListView;
        private ListView messagesListView;
        private ListView duePreArrivalListView;
        private ListView openPreArrivalListView;
        private ListView donePreArrivalListView;
        private Spinner orderBySpinner;
        private ImageView clearFilterImage;
        private ImageView sortDirectionImage;
        private EditText editText;
        /// <summary>
        /// The academic year is loaded only in the unlocked branch of OnCreate. The item-click
        /// handlers and the inspection-type dialog read its Name and Id.
        /// </summary>
        private AcademicYear academicYear;
        private Dialog inspectionTypeDialog;
        /// <summary>
        /// This holds the room last tapped in any room-based list. AdhocListViewItemClick sets it,
        /// InspectionTypeListViewItemClick writes InspectionId into it, and OpenAdHocInspection
        /// reads it. The background-thread lambdas read this field rather than a local copy.
        /// </summary>
        private Room room;
        /// <summary>
        /// The default shared preferences, assigned in OnCreate. Every sort, filter and tab helper
        /// reads or writes through this object, so it must be set before any of them runs.
        /// </summary>
        private ISharedPreferences settings;
        private Dialog infoDialog;
        private Dialog messageDialog;

        /// <summary>
        /// Android creates activities through the public parameterless constructor, so every
        /// dependency is built here.
        /// </summary>
        public Main()
        {
            academicYearProvider = new AcademicYearProvider();
            configurationProvider = new ConfigurationProvider();
            inspectionProvider = new InspectionProvider();
            siteProvider = new SiteProvider();
            errorProvider = new ErrorProvider();
            databaseProvider = new DatabaseProvider();
            messageProvider = new MessageProvider();
            syncUrl = new SyncUrl();
        }

        /// <summary>
        /// This exposes the log tag to other classes.
        /// </summary>
        public static string ApplicationName => applicationName;

        /// <summary>
        /// base.OnBackPressed is not called, so the back key does not finish this activity. Instead
        /// it starts UserSelection as a new task. When OIDC is enabled, the user email and id saved
        /// in Xamarin.Essentials Preferences are passed along, with empty strings if nothing is
        /// stored.
        /// </summary>
        public override void OnBackPressed()
        {
            var intent = new Intent();
            intent.AddFlags(ActivityFlags.NewTask);

            var isOidcEnabled = syncUrl.IsOidcEnabled(Resources, configurationProvider, true);
            if (isOidcEnabled)
            {
                intent.PutExtra("Email", Preferences.Get("UserEmail", string.Empty));
                intent.PutExtra("UserId", Preferences.Get("KxId", string.Empty));
            }

            intent.SetClass(this, typeof(UserSelection));
            StartActivity(intent);
        }

        /// <summary>
        /// Android requires base.OnCreate to run during this call, and it runs before the first
        /// await. Everything after the await runs as a continuation of an async void method, so
        /// OnResume can run before the layout is set. Any exception is written to the error
        /// database and to the Android log, then rethrown.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                // The media plugin is initialised before anything else in the screen is set up.
                await CrossMedia.Current.Initialize();

                // Xamarin.Essentials is initialised here, before Preferences is used in
                // OnBackPressed.
                Platform.Init(this, bundle);

                // The seed databases are put in place before the configuration lookup and the list
                // binding below.
                CopySeedDatabases(this, databaseProvider);

                // This hides any progress overlay still shown by the shared AndHUD instance.
                AndHUD.Shared.Dismiss(this);

                // The preferences are assigned before either branch, because the binding helpers
                // and the context check below read them.
                settings = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);

                // Check if the application is suspended...
                var devicesuspendResult = configurationProvider.GetConfiguration("SyncLockDevice", errorProvider).ToLower();
                if (devicesuspendResult == "true")
                {
                    // Locked screen: only the info text is wired up. Lists, buttons and adapters
                    // stay unbound, and the adapter fields stay null.
                    SetContentView(Resource.Layout.Information);
                    infoTextView = (TextView) FindViewById(Resource.Id.infoTextView);
                    infoTextView.Click += InfoTextViewClick;
                }
                else // ... otherwise, normal execution
                {
                    SetContentView(Resource.Layout.Main);

                    // The year is loaded before BindTextViews, which shows its Name.
                    academicYear = academicYearProvider.Get();

                    // The order matters. BindOrderFilters sets editText and its restored filter,
                    // which BindLists passes to each adapter. BindTextViews reads
                    // dueListAdapter.Count, which BindLists creates. RetainSelectedInspectionTab
                    // needs the lists, buttons and labels that the three binders set.
                    BindOrderFilters();

                    BindLists();
                    BindButtons();
                    BindTextViews();

                    // A saved tab is restored only when a non-empty name was stored. Otherwise the
                    // due list that BindLists left visible is shown with the due button
                    // highlighted.
                    if(settings.GetString("selectedInspectionTab", string.Empty) != string.Empty)
                    {
                        RetainSelectedInspectionTab(settings.GetString("selectedInspectionTab", string.Empty));
                    }
                }

                // Both the Main and the Information layouts need a contextTextView and a
                // syncTextView, because each lookup result is used without a null check. The
                // context label is shown only when the Context preference is "test", ignoring
                // case. When the preference is missing, it defaults to "live" and the label stays
                // hidden.
                contextTextView = (TextView) FindViewById(Resource.Id.contextTextView);
                contextTextView.Visibility = settings.GetString("Context", "live").ToLower() == "test" ? ViewStates.Visible : ViewStates.Invisible;

                syncTextView = (TextView) FindViewById(Resource.Id.syncTextView);
                syncTextView.Click += SyncTextViewClick;
            }
            catch (Exception exception)
            {
                // The rethrow keeps the original failure after it has been recorded in both
                // places.
                errorProvider.WriteErrorToDB(exception);
                Log.Error(ApplicationName, $"Exception: {exception.Message} : {exception.InnerException} : {exception.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Copies the bundled seed databases only when missing, so existing on-device data is
        /// never overwritten on launch. UserSelection, the first screen to read the database, and
        /// Main both call it.
        /// </summary>
        internal static void CopySeedDatabases(Activity activity, IDatabaseProvider databaseProvider)
        {
            // Each database file is checked and copied on its own, so a missing images database is
            // restored even when the main database is present. File.Create writes to the path the
            // provider names. Close runs before the using scope ends, so the copy is complete when
            // the next check runs.
            if (!databaseProvider.DoesDatabaseExist())
            {
                using var input = activity.Assets.Open("Inspections.s3db");
                using var output = File.Create(databaseProvider.DatabaseName);
                input.CopyTo(output);
                output.Close();
            }

            if (!databaseProvider.DoesImagesDatabaseExist())
            {
                using var input = activity.Assets.Open("Inspections-Images.s3db");
                using var output = File.Create(databaseProvider.ImagesDatabaseName);
                input.CopyTo(output);
                output.Close();
            }
        }

        /// <summary>
        /// The lock flag is read again on every resume. A change to SyncLockDevice made while
        /// another activity was in front therefore switches this screen to the information layout
        /// on return.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // Check if the application is suspended...
            var devicesuspendResult = configurationProvider.GetConfiguration("SyncLockDevice", null).ToLower();
            if(devicesuspendResult == "true")
            {
                // SetContentView creates new views, so the click handler is attached to the new
                // info text view.
                SetContentView(Resource.Layout.Information);
                infoTextView = (TextView) FindViewById(Resource.Id.infoTextView);
                infoTextView.Click += InfoTextViewClick;
            }
            else // ... otherwise, normal execution
            {
                // Every adapter is null-checked: OnCreate may not have bound the lists yet, or
                // this screen was created locked.
                if (dueListAdapter != null)
                {
                    // Both notifications make the list redraw from its existing adapter. The
                    // adapter is not rebuilt, so filter and sort stay as they were.
                    dueListAdapter.NotifyDataSetInvalidated();
                    dueListAdapter.NotifyDataSetChanged();
                }

                if (overdueListAdapter != null)
                {
                    overdueListAdapter.NotifyDataSetInvalidated();
                    overdueListAdapter.NotifyDataSetChanged();
                }

                if (openListAdapter != null)
                {
                    openListAdapter.NotifyDataSetInvalidated();
                    openListAdapter.NotifyDataSetChanged();
                }

                if (adhocListAdapter != null)
                {
                    adhocListAdapter.NotifyDataSetInvalidated();
                    adhocListAdapter.NotifyDataSetChanged();
                }

                if (completedListAdapter != null)
                {
                    completedListAdapter.NotifyDataSetInvalidated();
                    completedListAdapter.NotifyDataSetChanged();
                }

                if (duePreArrivalListAdapter != null)
                {
                    duePreArrivalListAdapter.NotifyDataSetInvalidated();
                    duePreArrivalListAdapter.NotifyDataSetChanged();
                }

                if (openPreArrivalListAdapter != null)
                {
                    openPreArrivalListAdapter.NotifyDataSetInvalidated();
                    openPreArrivalListAdapter.NotifyDataSetChanged();
                }

                if (donePreArrivalListAdapter != null)
                {
                    donePreArrivalListAdapter.NotifyDataSetInvalidated();
                    donePreArrivalListAdapter.NotifyDataSetChanged();
                }
            }

            // The sync view is looked up again because either layout may have been set above; it
            // is null while OnCreate has set no layout yet. The handler is replaced, so one tap
            // starts one sync.
            syncTextView = (TextView) FindViewById(Resource.Id.syncTextView);
            if (syncTextView != null)
            {
                syncTextView.Click -= SyncTextViewClick;
                syncTextView.Click += SyncTextViewClick;
            }

            // This hides the "Opening Inspection" overlay that an item click showed before leaving
            // this screen.
            AndHUD.Shared.Dismiss(this);
            // This runs after the layout is settled, so the dialog appears over the current
            // screen.
            ShowMessagesDialog();
        }

        /// <summary>
        /// Messages are shown only when the static ShowMessages flag is set, which
        /// SyncTextViewClick does, and only when the message provider returns at least one message.
        /// The flag is cleared after showing, so the dialog appears once per sync rather than on
        /// every resume.
        /// </summary>
        private void ShowMessagesDialog()
        {
            if (InspectionApplication.ShowMessages && messageProvider.Get().Any())
            {
                messageDialog = new Dialog(this);
                // Android only accepts a window feature request before content is set, so this
                // call comes before SetContentView.
                messageDialog.Window.RequestFeature(WindowFeatures.NoTitle);
                messageDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
                messageDialog.SetContentView(Resource.Layout.Message);
                // The transparent window background means only the drawn content of the Message
                // layout is visible.
                messageDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

                okmessage = (TextView)messageDialog.FindViewById(Resource.Id.okMessagebutton);
                okmessage.Click += OKMessageClick;
                
                // An empty filter string is passed to the message adapter.
                messagesListAdapter = new MessagesListAdapter(this, string.Empty);
                messagesListView = (ListView)messageDialog.FindViewById(Resource.Id.messagesListView);
                messagesListView.Adapter = messagesListAdapter;


                // The open list is null on the locked screen or before the lists are bound, so it
                // is only hidden when it exists.
                if (openListView != null) openListView.Visibility = ViewStates.Invisible;

                messageDialog.Show();
 
                InspectionApplication.ShowMessages = false;
            }
        }
 
        /// <summary>
        /// This closes the messages dialog. The open-list visibility changed by ShowMessagesDialog
        /// is left as it is.
        /// </summary>
        private void OKMessageClick(object sender, EventArgs e)
        {
            messageDialog.Dismiss();
        }

        /// <summary>
        /// The spinner is rebuilt with the regular order options and the saved choice, defaulting
        /// to "Student Name". The clear, sort-direction and key handlers are attached, and any
        /// saved search text is restored into the field.
        /// </summary>
        private void BindOrderFilters()
        {
            var orderBySelection = settings.GetString("OrderBySelection", "Student Name");
            orderBySpinner = FindViewById<Spinner>(Resource.Id.orderBySpinner);
            BuildOrderBySpinner(orderBySpinner, orderBySelection);
            orderBySpinner.ItemSelected += OrderBySpinnerItemSelected;

            clearFilterImage = FindViewById<ImageView>(Resource.Id.clearFilterImage);
            clearFilterImage.Click += ClearFilterImageClick;

            sortDirectionImage = FindViewById<ImageView>(Resource.Id.sortDirectionImage);
            sortDirectionImage.Click += SortByDirectionImageClick;

            editText = FindViewById<EditText>(Resource.Id.editText);
            editText.KeyPress += EditTextKeyPress;
            // Keeping the field to a single line lets Enter reach EditTextKeyPress as a search
            // submit instead of adding a line.
            editText.SetSingleLine(true);

            // Restoring the filter here, before BindLists, means the lists first appear filtered
            // by the last saved search.
            var searchFilter = settings.GetString("SearchFilter", string.Empty);
            if (!string.IsNullOrEmpty(searchFilter))
            {
                editText.Text = searchFilter;
            }
        }

        /// <summary>
        /// Only the due list starts visible. The overdue, open and pre-arrival lists get adapters
        /// now but stay hidden. The ad-hoc and completed lists get no adapter here; their tab
        /// handlers create one.
        /// </summary>
        private void BindLists()
        {
            adhocListView = (ListView) FindViewById(Resource.Id.adhocList);
            adhocListView.Visibility = ViewStates.Invisible;

            completedListView = (ListView) FindViewById(Resource.Id.completedList);
            completedListView.Visibility = ViewStates.Invisible;

            // Each adapter receives the current search text and the sort order and direction read
            // from preferences.
            dueListAdapter = new DueInspectionListAdapter(this, editText.Text, GetSortOrder(), GetSortDirection());
            dueListView = (ListView) FindViewById(Resource.Id.dueList);
            dueListView.Adapter = dueListAdapter;
            dueListView.ItemClick += DueListViewItemClick;

            overdueListAdapter = new OverdueInspectionListAdapter(this, editText.Text, GetSortOrder(), GetSortDirection());
            overdueListView = (ListView) FindViewById(Resource.Id.overdueList);
            overdueListView.Adapter = overdueListAdapter;
            overdueListView.ItemClick += OverdueListViewItemClick;
            overdueListView.Visibility = ViewStates.Invisible;

            openListAdapter = new OpenInspectionListAdapter(this, editText.Text, GetSortOrder(), GetSortDirection());
            openListView = (ListView) FindViewById(Resource.Id.openList);
            openListView.Adapter = openListAdapter;
            openListView.ItemClick += OpenListViewItemClick;
            openListView.Visibility = ViewStates.Invisible;

            // The due pre-arrival adapter takes its order from GetPreSortOrder, so it follows
            // PreOrderBySelection.
            duePreArrivalListAdapter = new DuePreArrivalListAdapter(this, editText.Text, GetPreSortOrder(), GetSortDirection());
            duePreArrivalListView = (ListView) FindViewById(Resource.Id.duePreArrivalList);
            duePreArrivalListView.Adapter = duePreArrivalListAdapter;
            duePreArrivalListView.ItemClick += DuePreArrivalListViewItemClick;
            duePreArrivalListView.Visibility = ViewStates.Invisible;

            openPreArrivalListAdapter = new OpenPreArrivalListAdapter(this, editText.Text, GetSortOrder(), GetSortDirection());
            openPreArrivalListView = (ListView) FindViewById(Resource.Id.openPreArrivalList);
            openPreArrivalListView.Adapter = openPreArrivalListAdapter;
            openPreArrivalListView.ItemClick += OpenPreArrivalListViewItemClick;
            openPreArrivalListView.Visibility = ViewStates.Invisible;

            donePreArrivalListAdapter = new DonePreArrivalListAdapter(this, editText.Text, GetSortOrder(), GetSortDirection());
            donePreArrivalListView = (ListView) FindViewById(Resource.Id.donePreArrivalList);
            donePreArrivalListView.Adapter = donePreArrivalListAdapter;
            donePreArrivalListView.ItemClick += DonePreArrivalListViewItemClick;
            donePreArrivalListView.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// All four tab buttons follow one colour scheme. The selected tab has a dark grey
        /// background (59,59,59) with white text, and the others have a light grey background
        /// (237,237,237) with dark text. Every tab handler repaints all four buttons. Due starts
        /// selected.
        /// </summary>
        private void BindButtons()
        {
            dueInspectionsButton = (Button) FindViewById(Resource.Id.dueInspectionsButton);
            dueInspectionsButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            dueInspectionsButton.Text = $"DUE{Environment.NewLine}INSPECTIONS";
            dueInspectionsButton.SetTextColor(Color.Rgb(255, 255, 255));
            dueInspectionsButton.Gravity = GravityFlags.Left;
            dueInspectionsButton.Click += DueInspectionsButtonClick;

            adhocInspectionsButton = (Button) FindViewById(Resource.Id.adhocInspectionsButton);
            adhocInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            adhocInspectionsButton.Text = $"AD-HOC{Environment.NewLine}INSPECTIONS";
            adhocInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));
            adhocInspectionsButton.Gravity = GravityFlags.Left;
            adhocInspectionsButton.Click += AdhocInspectionsButtonClick;

            completedInspectionsButton = (Button) FindViewById(Resource.Id.completedInspectionsButton);
            completedInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            completedInspectionsButton.Text = $"COMPLETED{Environment.NewLine}INSPECTIONS";
            completedInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));
            completedInspectionsButton.Gravity = GravityFlags.Left;
            completedInspectionsButton.Click += CompletedInspectionsButtonClick;

            preArrivalInspectionsButton = (Button) FindViewById(Resource.Id.preArrivalText);
            preArrivalInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            preArrivalInspectionsButton.Text = $"PRE ARRIVAL{Environment.NewLine}INSPECTIONS";
            preArrivalInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));
            preArrivalInspectionsButton.Gravity = GravityFlags.Left;
            preArrivalInspectionsButton.Click += PreArrivalInspectionsButtonClick;
            // The pre-arrival button appears only when the inspection provider reports a valid
            // pre-arrival inspection. Invisible keeps the button's space in the layout.
            preArrivalInspectionsButton.Visibility = inspectionProvider.IsValidPreArrivalInspection() ? ViewStates.Visible : ViewStates.Invisible;
            // This repeats the gravity already set above.
            completedInspectionsButton.Gravity = GravityFlags.Left;
        }

        /// <summary>
        /// This wires the due, open and overdue sub-tab labels. It fills the header with the site
        /// name, the due count and the academic year, and keeps the pre-arrival sub-tab labels
        /// hidden until their tab is chosen.
        /// </summary>
        private void BindTextViews()
        {
            overdueTextView = (TextView) FindViewById(Resource.Id.overdueTextView);
            overdueTextView.Click += OverdueTextViewClick;

            openTextView = (TextView) FindViewById(Resource.Id.openTextView);
            openTextView.Click += OpenTextViewClick;

            dueTextView = (TextView) FindViewById(Resource.Id.dueTextView);
            dueTextView.Click += DueTextViewClick;

            site = (TextView) FindViewById(Resource.Id.site);
            site.Text = siteProvider.Get().Name;

            inspectionTypeAndCount = (TextView) FindViewById(Resource.Id.inspectionTypeAndCount);
            // The count comes from the adapter that BindLists just built, with the restored filter
            // applied.
            inspectionTypeAndCount.Text = $"Total Inspections Due: {Convert.ToString(dueListAdapter.Count)}";

            academicYearText = (TextView)FindViewById(Resource.Id.academicYearText);
            academicYearText.Text = $"Academic Year: {academicYear.Name}";

            duePreArrivalTextView = (TextView) FindViewById(Resource.Id.duePreArrivalTextView);
            duePreArrivalTextView.Click += DuePreArrivalTextViewClick;
            duePreArrivalTextView.Visibility = ViewStates.Invisible;

            openPreArrivalTextView = (TextView) FindViewById(Resource.Id.openPreArrivalTextView);
            openPreArrivalTextView.Click += OpenPreArrivalTextViewClick;
            openPreArrivalTextView.Visibility = ViewStates.Invisible;

            donePreArrivalTextView = (TextView) FindViewById(Resource.Id.donePreArrivalTextView);
            donePreArrivalTextView.Click += DonePreArrivalTextViewClick;
            donePreArrivalTextView.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// The direction is stored as the enum name, written by SetSortDirection, and defaults to
        /// Asc when absent. Enum.Parse is case-sensitive here and throws on a name the enum does
        /// not define.
        /// </summary>
        private SortDirection GetSortDirection()
        {
            return (SortDirection) Enum.Parse(typeof(SortDirection), settings.GetString("SortDirection", nameof(SortDirection.Asc)));
        }

        /// <summary>
        /// The chosen text is saved and the direction is reset to ascending. The icon is updated
        /// and the visible lists are rebuilt with the current search text. GetSortOrder matches the
        /// saved string against OrderByItem.Text, so the item's ToString output is what decides the
        /// sort.
        /// </summary>
        private void OrderBySpinnerItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            SetOrderBySelection(orderBySpinner.SelectedItem.ToString());

            SetSortDirection(SortDirection.Asc);
            SetSortImage();

            RefreshLists(editText.Text, GetSortDirection());
        }

        /// <summary>
        /// OrderBySelection is always written. PreOrderBySelection is also written when any
        /// pre-arrival list is visible. For example, choosing "Block" on the pre-arrival tab stores
        /// "Block" under both keys. GetSortOrder then finds no "Block" among the regular options
        /// and falls back to StudentName.
        /// </summary>
        private void SetOrderBySelection(string item)
        {
            var editor = settings.Edit();
            if(duePreArrivalListView.Visibility == ViewStates.Visible || openPreArrivalListView.Visibility == ViewStates.Visible || donePreArrivalListView.Visibility == ViewStates.Visible)
            {
                editor.Remove("PreOrderBySelection");
                editor.PutString("PreOrderBySelection", item);
                editor.Commit();
            }

            editor.Remove("OrderBySelection");
            editor.PutString("OrderBySelection", item);
            editor.Commit();
        }

        /// <summary>
        /// The local editText is the same view as the field. The stored filter becomes an empty
        /// string, and the visible lists are rebuilt unfiltered. Setting Text from code does not
        /// raise KeyPress, so EditTextKeyPress is not involved.
        /// </summary>
        private void ClearFilterImageClick(object sender, EventArgs e)
        {
            var editText = FindViewById<EditText>(Resource.Id.editText);
            editText.Text = string.Empty;

            var editor = settings.Edit();
            editor.Remove("SearchFilter");
            editor.PutString("SearchFilter", editText.Text);
            editor.Commit();

            RefreshLists(string.Empty, GetSortDirection());
        }

        /// <summary>
        /// This flips the stored direction: Asc becomes Desc and Desc becomes Asc. Both the icon
        /// and the rebuilt lists then read the new value back from preferences.
        /// </summary>
        private void SortByDirectionImageClick(object sender, EventArgs e)
        {
            SetSortDirection(GetSortDirection() == SortDirection.Asc ? SortDirection.Desc : SortDirection.Asc);
            SetSortImage();

            RefreshLists(editText.Text, GetSortDirection());
        }

        /// <summary>
        /// This switches to the due tab. The order resets to Student Name, the due list and the
        /// due, open and overdue labels are shown, all other lists are hidden, the due button is
        /// highlighted, the search text is cleared, and the tab is saved for the next OnCreate.
        /// </summary>
        private void DueInspectionsButtonClick(object sender, EventArgs e)
        {
            // This runs before the visibility changes. When leaving the pre-arrival tab, a
            // pre-arrival list is still visible at this point, so PreOrderBySelection is also set
            // to "Student Name". GetPreSortOrder does not find that text and resolves it to Room.
            RefreshSortDropDown("Student Name");

            // Only when a search is active, the ad-hoc and completed adapters are rebuilt without
            // a filter.
            if (!string.IsNullOrEmpty(editText.Text))
            {
                adhocListView.Invalidate();
                adhocListAdapter = new AdhocInspectionListAdapter(this, string.Empty, GetSortOrder(), GetSortDirection());
                adhocListView.Adapter = adhocListAdapter;

                completedListView.Invalidate();
                completedListAdapter = new CompletedInspectionListAdapter(this, string.Empty);
                completedListView.Adapter = completedListAdapter;
            }
                
            dueListView.Visibility = ViewStates.Visible;
            openListView.Visibility = ViewStates.Invisible;
            overdueListView.Visibility = ViewStates.Invisible;
            adhocListView.Visibility = ViewStates.Invisible;
            completedListView.Visibility = ViewStates.Invisible;
            duePreArrivalListView.Visibility = ViewStates.Invisible;
            openPreArrivalListView.Visibility = ViewStates.Invisible;
            donePreArrivalListView.Visibility = ViewStates.Invisible;

            dueInspectionsButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            dueInspectionsButton.SetTextColor(Color.Rgb(255, 255, 255));

            adhocInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            adhocInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));

            completedInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            completedInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));

            preArrivalInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            preArrivalInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));

            dueTextView.Visibility = ViewStates.Visible;
            openTextView.Visibility = ViewStates.Visible;
            overdueTextView.Visibility = ViewStates.Visible;
            duePreArrivalTextView.Visibility = ViewStates.Invisible;
            openPreArrivalTextView.Visibility = ViewStates.Invisible;
            donePreArrivalTextView.Visibility = ViewStates.Invisible;

            // allBut holds the due, open and overdue sub-tab labels, and allButPreArrival holds
            // the pre-arrival ones. Only the active tab's container is shown.
            var allButLayout = (LinearLayout) FindViewById(Resource.Id.allBut);
            allButLayout.Visibility = ViewStates.Visible;
            var allButLayoutPreArrival = (LinearLayout) FindViewById(Resource.Id.allButPreArrival);
            allButLayoutPreArrival.Visibility = ViewStates.Invisible;

            inspectionTypeAndCount.Text = $"Total Inspections Due: {Convert.ToString(dueListAdapter.Count)}";

            editText.Text = string.Empty;
            sortDirectionImage.Enabled = true;
            orderBySpinner.Enabled = true;

            // The saved name is what RetainSelectedInspectionTab compares against in OnCreate.
            SaveSelectedTab(SelectedInspectionTab.DueInspections);
        }

        /// <summary>
        /// The order is saved first and then read back, so the spinner shows what preferences now
        /// hold. The spinner always gets the regular option list, and PreOrderBySelection also
        /// changes when a pre-arrival list is visible.
        /// </summary>
        private void RefreshSortDropDown(string orderBy)
        {
            SetOrderBySelection(orderBy);

            var orderBySelection = settings.GetString("OrderBySelection", orderBy);

            orderBySpinner = FindViewById<Spinner>(Resource.Id.orderBySpinner);
            BuildOrderBySpinner(orderBySpinner, orderBySelection);
        }

        /// <summary>
        /// This switches to the ad-hoc tab. It rebuilds the ad-hoc list, hides every other list and
        /// both sub-tab containers, highlights the ad-hoc button and saves the tab.
        /// </summary>
        private void AdhocInspectionsButtonClick(object sender, EventArgs e)
        {
            RefreshSortDropDown("Student Name");

            // With a search active, the due, completed and due pre-arrival adapters are rebuilt
            // unfiltered.
            if (!string.IsNullOrEmpty(editText.Text))
            {
                dueListView.Invalidate();
                dueListAdapter = new DueInspectionListAdapter(this, string.Empty, GetSortOrder(), GetSortDirection());
                dueListView.Adapter = dueListAdapter;

                completedListView.Invalidate();
                completedListAdapter = new CompletedInspectionListAdapter(this, string.Empty);
                completedListView.Adapter = completedListAdapter;

                duePreArrivalListView.Invalidate();
                duePreArrivalListAdapter = new DuePreArrivalListAdapter(this, string.Empty, GetPreSortOrder(), GetSortDirection());
                duePreArrivalListView.Adapter = duePreArrivalListAdapter;
            }
               
            // The ad-hoc adapter is rebuilt unfiltered on every entry to the tab. Its click
            // handler is replaced, so it stays single.
            adhocListAdapter = new AdhocInspectionListAdapter(this, string.Empty, GetSortOrder(), GetSortDirection());
            adhocListView.Adapter = adhocListAdapter;
            adhocListView.Visibility = ViewStates.Invisible;
            adhocListView.ItemClick -= AdhocListViewItemClick;
            adhocListView.ItemClick += AdhocListViewItemClick;

            dueListView.Visibility = ViewStates.Invisible;
            openListView.Visibility = ViewStates.Invisible;
            overdueListView.Visibility = ViewStates.Invisible;
            completedListView.Visibility = ViewStates.Invisible;
            duePreArrivalListView.Visibility = ViewStates.Invisible;
            openPreArrivalListView.Visibility = ViewStates.Invisible;
            donePreArrivalListView.Visibility = ViewStates.Invisible;

            adhocListView.Visibility = ViewStates.Visible;

            dueInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            dueInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));

            adhocInspectionsButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            adhocInspectionsButton.SetTextColor(Color.Rgb(255, 255, 255));

            completedInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            completedInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));

            preArrivalInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            preArrivalInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));

            dueTextView.Visibility = ViewStates.Invisible;
            openTextView.Visibility = ViewStates.Invisible;
            overdueTextView.Visibility = ViewStates.Invisible;
            duePreArrivalTextView.Visibility = ViewStates.Invisible;
            openPreArrivalTextView.Visibility = ViewStates.Invisible;
            donePreArrivalTextView.Visibility = ViewStates.Invisible;

            var allButLayout = (LinearLayout) FindViewById(Resource.Id.allBut);
            allButLayout.Visibility = ViewStates.Invisible;
            var allButLayoutPreArrival = (LinearLayout) FindViewById(Resource.Id.allButPreArrival);
            allButLayoutPreArrival.Visibility = ViewStates.Invisible;

            // The count is taken from the ad-hoc adapter that was rebuilt just above.
            inspectionTypeAndCount.Text = $"Total Adhoc Inspections: {Convert.ToString(adhocListAdapter.Count)}";

            editText.Text = string.Empty;
            sortDirectionImage.Enabled = true;
            orderBySpinner.Enabled = true;

            SaveSelectedTab(SelectedInspectionTab.AdhocInspections);
        }

        /// <summary>
        /// This switches to the completed tab. The completed list is rebuilt and shown, and
        /// everything else is hidden.
        /// </summary>
        private void CompletedInspectionsButtonClick(object sender, EventArgs e)
        {
            RefreshSortDropDown("Student Name");

            // With a search active, the due, ad-hoc and due pre-arrival adapters are rebuilt
            // unfiltered.
            if (!string.IsNullOrEmpty(editText.Text))
            {
                dueListView.Invalidate();
                dueListAdapter = new DueInspectionListAdapter(this, string.Empty, GetSortOrder(), GetSortDirection());
                dueListView.Adapter = dueListAdapter;

                adhocListView.Invalidate();
                adhocListAdapter = new AdhocInspectionListAdapter(this, string.Empty, GetSortOrder(), GetSortDirection());
                adhocListView.Adapter = adhocListAdapter;

                duePreArrivalListView.Invalidate();
                duePreArrivalListAdapter = new DuePreArrivalListAdapter(this, string.Empty, GetPreSortOrder(), GetSortDirection());
                duePreArrivalListView.Adapter = duePreArrivalListAdapter;
            }
                
            // The completed adapter is rebuilt on every entry, and its click handler is replaced,
            // so it stays single.
            completedListAdapter = new CompletedInspectionListAdapter(this, string.Empty);
            completedListView.Adapter = completedListAdapter;
            completedListView.Visibility = ViewStates.Invisible;
            completedListView.ItemClick -= CompletedListViewItemClick;
            completedListView.ItemClick += CompletedListViewItemClick;

            dueListView.Visibility = ViewStates.Invisible;
            openListView.Visibility = ViewStates.Invisible;
            overdueListView.Visibility = ViewStates.Invisible;
            adhocListView.Visibility = ViewStates.Invisible;
            duePreArrivalListView.Visibility = ViewStates.Invisible;
            openPreArrivalListView.Visibility = ViewStates.Invisible;
            donePreArrivalListView.Visibility = ViewStates.Invisible;

            completedListView.Visibility = ViewStates.Visible;

            dueInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            dueInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));

            adhocInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            adhocInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));

            completedInspectionsButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            completedInspectionsButton.SetTextColor(Color.Rgb(255, 255, 255));

            preArrivalInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            preArrivalInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));

            dueTextView.Visibility = ViewStates.Invisible;
            openTextView.Visibility = ViewStates.Invisible;
            overdueTextView.Visibility = ViewStates.Invisible;
            duePreArrivalTextView.Visibility = ViewStates.Invisible;
            openPreArrivalTextView.Visibility = ViewStates.Invisible;
            donePreArrivalTextView.Visibility = ViewStates.Invisible;

            var allButLayout = (LinearLayout) FindViewById(Resource.Id.allBut);
            allButLayout.Visibility = ViewStates.Invisible;
            var allButLayoutPreArrival = (LinearLayout) FindViewById(Resource.Id.allButPreArrival);
            allButLayoutPreArrival.Visibility = ViewStates.Invisible;

            inspectionTypeAndCount.Text = $"Total Completed Inspections: {Convert.ToString(completedListAdapter.Count)}";

            editText.Text = string.Empty;
            sortDirectionImage.Enabled = true;
            orderBySpinner.Enabled = true;

            // The saved tab is cleared rather than set, so the next OnCreate opens on the due list
            // instead of the completed tab.
            EmptySelectedTabFromPreference();
        }

        /// <summary>
        /// In Xamarin.Android a KeyPress handler starts with Handled set to true, which consumes
        /// the key. Setting it to false lets the field apply the key itself. Only delete and the
        /// digit keys are passed through. Enter and Back are acted on here and stay consumed. This
        /// runs on key-down, before the field has changed its text.
        /// </summary>
        private void EditTextKeyPress(object sender, View.KeyEventArgs e)
        {
            if (e.Event.Action == KeyEventActions.Down && (e.KeyCode == Keycode.Del))
            {
                e.Handled = false;

                // The text still contains the character about to be deleted. For example, "A" has
                // length 1, and 1 - 1 == 0, so this delete empties the field and the visible group
                // is rebuilt unfiltered.
                if (editText.Text.Length - 1 == 0)
                {
                    // For the due group, all three lists are rebuilt and the stored filter is
                    // emptied. The ad-hoc and completed branches rebuild their list without
                    // touching the stored filter. The pre-arrival branch rebuilds only the due
                    // pre-arrival list and removes the stored filter key.
                    if(dueListView.Visibility == ViewStates.Visible || openListView.Visibility == ViewStates.Visible || overdueListView.Visibility == ViewStates.Visible)
                    {
                        dueListView.Invalidate();
                        dueListAdapter.NotifyDataSetInvalidated();
                        dueListAdapter = new DueInspectionListAdapter(this, string.Empty, GetSortOrder(), GetSortDirection());
                        dueListView.Adapter = dueListAdapter;

                        openListView.Invalidate();
                        openListAdapter.NotifyDataSetInvalidated();
                        openListAdapter = new OpenInspectionListAdapter(this, string.Empty, GetSortOrder(), GetSortDirection());
                        openListView.Adapter = openListAdapter;

                        overdueListView.Invalidate();
                        overdueListAdapter.NotifyDataSetInvalidated();
                        overdueListAdapter = new OverdueInspectionListAdapter(this, string.Empty, GetSortOrder(), GetSortDirection());
                        overdueListView.Adapter = overdueListAdapter;

                        var editor = settings.Edit();
                        editor.Remove("SearchFilter");
                        editor.PutString("SearchFilter", string.Empty);
                        editor.Commit();
                    }
                    else if(editText.Text.Length - 1 == 0 && adhocListView.Visibility == ViewStates.Visible)
                    {
                        adhocListView.Invalidate();
                        adhocListAdapter.NotifyDataSetInvalidated();
                        adhocListAdapter = new AdhocInspectionListAdapter(this, string.Empty, GetSortOrder(), GetSortDirection());
                        adhocListView.Adapter = adhocListAdapter;
                    } 
                    else if(editText.Text.Length - 1 == 0 && completedListView.Visibility == ViewStates.Visible)
                    {
                        completedListView.Invalidate();
                        completedListAdapter.NotifyDataSetInvalidated();
                        completedListAdapter = new CompletedInspectionListAdapter(this, string.Empty);
                        completedListView.Adapter = completedListAdapter;
                    }
                    else if(editText.Text.Length - 1 == 0 && duePreArrivalListView.Visibility == ViewStates.Visible)
                    {
                        duePreArrivalListView.Invalidate();
                        duePreArrivalListAdapter.NotifyDataSetInvalidated();
                        duePreArrivalListAdapter = new DuePreArrivalListAdapter(this, string.Empty, GetPreSortOrder(), GetSortDirection());
                        duePreArrivalListView.Adapter = duePreArrivalListAdapter;
                        settings.Edit().Remove("SearchFilter").Commit();
                    }
                }
            }
            else if (e.Event.Action == KeyEventActions.Down && (
                e.KeyCode == Keycode.Num1 ||
                e.KeyCode == Keycode.Num2 ||
                e.KeyCode == Keycode.Num3 ||
                e.KeyCode == Keycode.Num4 ||
                e.KeyCode == Keycode.Num5 ||
                e.KeyCode == Keycode.Num6 ||
                e.KeyCode == Keycode.Num7 ||
                e.KeyCode == Keycode.Num8 ||
                e.KeyCode == Keycode.Num9 ||
                e.KeyCode == Keycode.Num0))
            {
                // Digits are passed through to the field. Letters typed on a hardware keyboard are
                // not listed, so they stay consumed.
                e.Handled = false;
            }
            else if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
            {
                // Enter applies the typed text to whichever group is visible. The due and
                // pre-arrival groups also save it as SearchFilter, so it is restored on the next
                // launch. The ad-hoc and completed searches are not saved.
                if(dueListView.Visibility == ViewStates.Visible || openListView.Visibility == ViewStates.Visible || overdueListView.Visibility == ViewStates.Visible)
                {
                    dueListView.Invalidate();
                    dueListAdapter = new DueInspectionListAdapter(this, editText.Text, GetSortOrder(), GetSortDirection());
                    dueListView.Adapter = dueListAdapter;

                    openListView.Invalidate();
                    openListAdapter = new OpenInspectionListAdapter(this, editText.Text, GetSortOrder(), GetSortDirection());
                    openListView.Adapter = openListAdapter;

                    overdueListView.Invalidate();
                    overdueListAdapter = new OverdueInspectionListAdapter(this, editText.Text, GetSortOrder(), GetSortDirection());
                    overdueListView.Adapter = overdueListAdapter;

                    var editor = settings.Edit();
                    editor.Remove("SearchFilter");
                    editor.PutString("SearchFilter", editText.Text);
                    editor.Commit();
                }
                else if(adhocListView.Visibility == ViewStates.Visible)
                {
                    adhocListView.Invalidate();
                    adhocListAdapter = new AdhocInspectionListAdapter(this, editText.Text, GetSortOrder(), GetSortDirection());
                    adhocListView.Adapter = adhocListAdapter;
                }
                else if(completedListView.Visibility == ViewStates.Visible)
                {
                    completedListView.Invalidate();
                    completedListAdapter = new CompletedInspectionListAdapter(this, editText.Text);
                    completedListView.Adapter = completedListAdapter;
                }
                else if(duePreArrivalListView.Visibility == ViewStates.Visible || openPreArrivalListView.Visibility == ViewStates.Visible || donePreArrivalListView.Visibility == ViewStates.Visible)
                {
                    duePreArrivalListView.Invalidate();
                    duePreArrivalListAdapter = new DuePreArrivalListAdapter(this, editText.Text, GetPreSortOrder(), GetSortDirection());
                    duePreArrivalListView.Adapter = duePreArrivalListAdapter;

                    openPreArrivalListView.Invalidate();
                    openPreArrivalListAdapter = new OpenPreArrivalListAdapter(this, editText.Text, GetPreSortOrder(), GetSortDirection());
                    openPreArrivalListView.Adapter = openPreArrivalListAdapter;
                    
                    donePreArrivalListView.Invalidate();
                    donePreArrivalListAdapter = new DonePreArrivalListAdapter(this, editText.Text, GetPreSortOrder(), GetSortDirection());
                    donePreArrivalListView.Adapter = donePreArrivalListAdapter;
                    
                    var editor = settings.Edit();
                    editor.Remove("SearchFilter");
                    editor.PutString("SearchFilter", editText.Text);
                    editor.Commit();
                }

                // After a search the keyboard is hidden, using the field's window token, so the
                // results are not covered.
                var imm = (InputMethodManager)GetSystemService(InputMethodService);
                imm.HideSoftInputFromWindow(editText.WindowToken, 0);
            }
            else if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Back)
            {
                // The Back key goes through the same path as the system back button.
                OnBackPressed();
            }
        }

        /// <summary>
        /// The tapped room is kept in the shared room field. An overlay is shown, and the Intent
        /// for InspectionReviewStatic is built and started on a new thread. The overlay stays until
        /// OnResume dismisses it on return. reviewId is sent as a string through interpolation,
        /// while the other extras keep their own types, so the receiving screen has to read
        /// reviewId as a string.
        /// </summary>
        private void DueListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            room = dueListAdapter.GetItemAtPosition(e.Position);

            AndHUD.Shared.Show(this, "Opening Inspection", -1, MaskType.Clear);
            new Thread(() =>
            {
                var intent = new Intent();
                intent.PutExtra("reviewId", $"{room.ReviewId}");
                intent.PutExtra("residentialRoomId", room.Id);
                intent.PutExtra("allocationId", room.AllocationId);
                intent.PutExtra("studentId", room.StudentId);
                intent.PutExtra("academicYear", academicYear.Name);
                intent.PutExtra("academicYearId", academicYear.Id);
                intent.PutExtra("studentName", room.StudentName);
                intent.PutExtra("inspectionId", room.InspectionId);
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetClass(this, typeof(InspectionReviewStatic));
                StartActivity(intent);
            }).Start();
        }

        /// <summary>
        /// The overdue list opens the same screen with the same extras as the due list.
        /// </summary>
        private void OverdueListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            room = overdueListAdapter.GetItemAtPosition(e.Position);

            AndHUD.Shared.Show(this, "Opening Inspection", -1, MaskType.Clear);
            new Thread(() =>
            {
                var intent = new Intent();
                intent.PutExtra("reviewId", $"{room.ReviewId}");
                intent.PutExtra("residentialRoomId", room.Id);
                intent.PutExtra("allocationId", room.AllocationId);
                intent.PutExtra("studentId", room.StudentId);
                intent.PutExtra("academicYear", academicYear.Name);
                intent.PutExtra("academicYearId", academicYear.Id);
                intent.PutExtra("studentName", room.StudentName);
                intent.PutExtra("inspectionId", room.InspectionId);
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetClass(this, typeof(InspectionReviewStatic));
                StartActivity(intent);
            }).Start();
        }

        private void OpenListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Open-list items are reviews. The review's Id is sent as reviewId, and the room
            // values come from its Room property.
            var review = openListAdapter.GetItemAtPosition(e.Position);

            // The overlay and background start follow the same pattern as the due list.
            AndHUD.Shared.Show(this, "Opening Inspection", -1, MaskType.Clear);
            new Thread(() =>
            {
                var intent = new Intent();
                intent.PutExtra("reviewId", $"{review.Id}");
                intent.PutExtra("residentialRoomId", review.Room.Id);
                intent.PutExtra("allocationId", review.Room.AllocationId);
                intent.PutExtra("studentId", review.Room.StudentId);
                intent.PutExtra("academicYear", academicYear.Name);
                intent.PutExtra("studentName", review.Room.StudentName);
                intent.PutExtra("academicYearId", academicYear.Id);
                intent.PutExtra("inspectionId", review.Room.InspectionId);
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetClass(this, typeof(InspectionReviewStatic));
                StartActivity(intent);
            }).Start();
        }

        /// <summary>
        /// A room whose IsOpen is false first needs an inspection type, chosen in a dialog, before
        /// it can be opened. An open room is opened directly with the inspection id it already
        /// carries.
        /// </summary>
        private void AdhocListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            room = adhocListAdapter.GetItemAtPosition(e.Position);

            if (!room.IsOpen)
            {
                ChooseInspectionTypeDialog(room);
            }
            else
            {
                OpenAdHocInspection();
            }
        }

        /// <summary>
        /// Completed reviews open PreviousInspectionSummary rather than the inspection screen. Only
        /// the review, room and student values are passed, with no allocation or academic year.
        /// </summary>
        private void CompletedListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var review = completedListAdapter.GetItemAtPosition(e.Position);

            AndHUD.Shared.Show(this, "Opening Inspection", -1, MaskType.Clear);
            new Thread(() =>
            {
                var intent = new Intent();
                intent.PutExtra("reviewId", $"{review.Id}");
                intent.PutExtra("residentialRoomId", review.Room.Id);
                intent.PutExtra("studentId", review.Room.StudentId);
                intent.PutExtra("studentName", review.Room.StudentName);
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetClass(this, typeof(PreviousInspectionSummary));
                StartActivity(intent);
            }).Start();
        }

        /// <summary>
        /// Due pre-arrival rooms are opened with the review, room, academic year and inspection
        /// values only. No allocation, student id or student name is passed.
        /// </summary>
        private void DuePreArrivalListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            room = duePreArrivalListAdapter.GetItemAtPosition(e.Position);

            AndHUD.Shared.Show(this, "Opening Inspection", -1, MaskType.Clear);
            new Thread(() =>
            {
                var intent = new Intent();
                intent.PutExtra("reviewId", $"{room.ReviewId}");
                intent.PutExtra("residentialRoomId", room.Id);
                intent.PutExtra("academicYear", academicYear.Name);
                intent.PutExtra("academicYearId", academicYear.Id);
                intent.PutExtra("inspectionId", room.InspectionId);
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetClass(this, typeof(InspectionReviewStatic));
                StartActivity(intent);
            }).Start();
        }

        /// <summary>
        /// A new dialog and adapter are created on every call, and the handlers are attached to the
        /// new views, so each handler is attached once per dialog. The adapter lists inspection
        /// types for the given room and the current academic year.
        /// </summary>
        private void ChooseInspectionTypeDialog(Room adhocRoom)
        {
            inspectionTypeDialog = new Dialog(this);
            inspectionTypeDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            inspectionTypeDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            inspectionTypeDialog.SetContentView(Resource.Layout.InspectionType);
            inspectionTypeDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            inspectionTypeListView = (ListView) inspectionTypeDialog.FindViewById(Resource.Id.inspectionTypeList);
            inspectionTypeListAdapter = new InspectionTypeListAdapter(this, adhocRoom, academicYear.Id);
            inspectionTypeListView.Adapter = inspectionTypeListAdapter;
            inspectionTypeListView.ItemClick += InspectionTypeListViewItemClick;

            cancelDialogText = (TextView) inspectionTypeDialog.FindViewById(Resource.Id.cancelDialogText);
            cancelDialogText.Click += CancelDialogTextClick;

            inspectionTypeDialog.Show();
        }

        /// <summary>
        /// The clicked position indexes a list built here as the room's inspections followed by the
        /// year's ad-hoc inspections. That order has to match the rows of
        /// InspectionTypeListAdapter. For example, with 2 room inspections and 3 yearly ones,
        /// position 3 picks the second yearly inspection. The room field set by
        /// AdhocListViewItemClick receives the chosen id.
        /// </summary>
        private void InspectionTypeListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            inspectionTypeDialog.Dismiss();

            var inspections = inspectionProvider.GetInspectionsForAdhoc(room);
            inspections.AddRange(inspectionProvider.GetAdhocInspectionsByAcademicYear(academicYear.Id));
            
            room.InspectionId = inspections[e.Position].Id;

            OpenAdHocInspection();
        }

        /// <summary>
        /// This opens the inspection for the room field with all its ids, the same way the due list
        /// does. Both the ad-hoc tap and the type dialog lead here. A fade transition is requested
        /// on the UI thread after the start thread is launched.
        /// </summary>
        private void OpenAdHocInspection()
        {
            AndHUD.Shared.Show(this, "Opening Inspection", -1, MaskType.Clear);
            new Thread(() =>
            {
                var intent = new Intent();
                intent.PutExtra("reviewId", $"{room.ReviewId}");
                intent.PutExtra("residentialRoomId", room.Id);
                intent.PutExtra("allocationId", room.AllocationId);
                intent.PutExtra("studentId", room.StudentId);
                intent.PutExtra("academicYear", academicYear.Name);
                intent.PutExtra("academicYearId", academicYear.Id);
                intent.PutExtra("studentName", room.StudentName);
                intent.PutExtra("inspectionId", room.InspectionId);
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetClass(this, typeof(InspectionReviewStatic));
                StartActivity(intent);
            }).Start();

            RunOnUiThread(() => OverridePendingTransition(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out));
        }

        /// <summary>
        /// Cancelling only closes the dialog. The room field keeps the tapped room, and no
        /// inspection id is written to it.
        /// </summary>
        private void CancelDialogTextClick(object sender, EventArgs e)
        {
            inspectionTypeDialog.Dismiss();
        }

        /// <summary>
        /// Setting ShowMessages makes the next OnResume show any messages after the sync. The saved
        /// tab is cleared, so a recreated screen opens on the due list. The site decides between
        /// the selective SyncSelection screen and the full Sync screen.
        /// </summary>
        private void SyncTextViewClick(object sender, EventArgs e)
        {
            InspectionApplication.ShowMessages = true;
            
            var intent = new Intent();
            EmptySelectedTabFromPreference();

            if (IsSelectiveSyncAllowed())
            {
                intent.SetClass(this, typeof(SyncSelection));
                StartActivity(intent);
            }
            else
            {
                intent.SetClass(this, typeof(Sync));
                StartActivity(intent);
            }
            
            RunOnUiThread(() => OverridePendingTransition(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out));
        }

        /// <summary>
        /// The sort resets to ascending, and all three due-group lists are rebuilt whether visible
        /// or not (refreshAllDueInspections true). This makes the count and the list about to be
        /// shown current. Only the due list is then shown.
        /// </summary>
        private void DueTextViewClick(object sender, EventArgs e)
        {
            SetSortDirection(SortDirection.Asc);
            SetSortImage();

            RefreshLists(editText.Text, this.GetSortDirection(), true);

            inspectionTypeAndCount.Text = $"Total Inspections Due: {Convert.ToString(dueListAdapter.Count)}";
            dueListView.Visibility = ViewStates.Visible;
            openListView.Visibility = ViewStates.Invisible;
            overdueListView.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// This follows the same steps as DueTextViewClick, but shows the overdue list with its own
        /// count.
        /// </summary>
        private void OverdueTextViewClick(object sender, EventArgs e)
        {
            SetSortDirection(SortDirection.Asc);
            SetSortImage();

            RefreshLists(editText.Text, this.GetSortDirection(), true);

            inspectionTypeAndCount.Text = $"Total Overdue Inspections: {Convert.ToString(overdueListAdapter.Count)}";
            dueListView.Visibility = ViewStates.Invisible;
            openListView.Visibility = ViewStates.Invisible;
            overdueListView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// This follows the same steps, but shows the open list with the open-review count.
        /// </summary>
        private void OpenTextViewClick(object sender, EventArgs e)
        {
            SetSortDirection(SortDirection.Asc);
            SetSortImage();

            RefreshLists(editText.Text, this.GetSortDirection(), true);

            inspectionTypeAndCount.Text = $"Total Open Inspections: {Convert.ToString(openListAdapter.Count)}";
            openListView.Visibility = ViewStates.Visible;
            overdueListView.Visibility = ViewStates.Invisible;
            dueListView.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// The selection is the position of the saved text in orderByOptions. For example, "Room"
        /// gives index 1. Text that is not in the array gives -1 from FindIndex.
        /// </summary>
        private void BuildOrderBySpinner(Spinner orderBySpinner, string orderBySelection)
        {
            var orderByOptionsAdapter = new ArrayAdapter<OrderByItem>(this, Resource.Layout.SpinnerLayout, orderByOptions);
            orderBySpinner.Adapter = orderByOptionsAdapter;
            orderBySpinner.SetSelection(Array.FindIndex(orderByOptions, element => element.Text == orderBySelection));
        }
        
        /// <summary>
        /// This turns the saved text into a SortOrder. "Room" gives SortOrder.Room, while a missing
        /// key or unknown text such as "Block" falls back to StudentName.
        /// </summary>
        private SortOrder GetSortOrder()
        {
            var orderBySelection = settings.GetString("OrderBySelection", "Student Name");
            return (orderByOptions.FirstOrDefault(x => x.Text == orderBySelection) ?? orderByOptions.First(x => x.Text == "Student Name")).OrderBy;
        }

        /// <summary>
        /// This is the pre-arrival version of BuildOrderBySpinner. For example, "Area" selects
        /// index 3.
        /// </summary>
        private void BuildPreOrderBySpinner(Spinner orderBySpinner, string orderBySelection)
        {
            var orderByOptionsAdapter = new ArrayAdapter<OrderByItem>(this, Resource.Layout.SpinnerLayout, preOrderByOptions);
            orderBySpinner.Adapter = orderByOptionsAdapter;
            orderBySpinner.SetSelection(Array.FindIndex(preOrderByOptions, element => element.Text == orderBySelection));
        }
        
        /// <summary>
        /// This resolves PreOrderBySelection against the pre-arrival options. Absent or unmatched
        /// text, such as "Student Name", gives SortOrder.Room.
        /// </summary>
        private SortOrder GetPreSortOrder()
        {
            var orderBySelection = settings.GetString("PreOrderBySelection", "Room");
            return (preOrderByOptions.FirstOrDefault(x => x.Text == orderBySelection) ?? preOrderByOptions.First(x => x.Text == "Room")).OrderBy;
        }

        /// <summary>
        /// Each selected list has its old adapter invalidated and is then given a new adapter with
        /// the filter, its order and the given direction. The two flags force the due group or the
        /// pre-arrival group to rebuild even while hidden. Ad-hoc and completed rebuild only when
        /// visible, which also means their adapter has already been created by a tab handler.
        /// </summary>
        private void RefreshLists(string filter, SortDirection sortDirection, bool refreshAllDueInspections = false, bool refreshAllPreArrivalInspections = false)
        {
            if(refreshAllDueInspections || dueListView.Visibility == ViewStates.Visible)
            {
                dueListView.Invalidate();
                dueListAdapter.NotifyDataSetInvalidated();
                dueListAdapter = new DueInspectionListAdapter(this, filter, GetSortOrder(), sortDirection);
                dueListView.Adapter = dueListAdapter;
            }
                
            if(refreshAllDueInspections || openListView.Visibility == ViewStates.Visible)
            {
                openListView.Invalidate();
                openListAdapter.NotifyDataSetInvalidated();
                openListAdapter = new OpenInspectionListAdapter(this, filter, GetSortOrder(), sortDirection);
                openListView.Adapter = openListAdapter;
            }
                
            if(refreshAllDueInspections || overdueListView.Visibility == ViewStates.Visible)
            {
                overdueListView.Invalidate();
                overdueListAdapter.NotifyDataSetInvalidated();
                overdueListAdapter = new OverdueInspectionListAdapter(this, filter, GetSortOrder(), sortDirection);
                overdueListView.Adapter = overdueListAdapter;
            }
                
            if (adhocListView.Visibility == ViewStates.Visible)
            {
                adhocListView.Invalidate();
                adhocListAdapter.NotifyDataSetInvalidated();
                adhocListAdapter = new AdhocInspectionListAdapter(this, filter, GetSortOrder(), sortDirection);
                adhocListView.Adapter = adhocListAdapter;
            }

            if (completedListView.Visibility == ViewStates.Visible)
            {
                completedListView.Invalidate();
                completedListAdapter.NotifyDataSetInvalidated();
                // This call uses the completed adapter's constructor that takes sort arguments, so
                // the completed list follows the spinner and the direction here.
                completedListAdapter = new CompletedInspectionListAdapter(this, filter, GetSortOrder(), sortDirection);
                completedListView.Adapter = completedListAdapter;
            }

            // The pre-arrival lists take their order from GetPreSortOrder, which reads
            // PreOrderBySelection.
            if (refreshAllPreArrivalInspections || duePreArrivalListView.Visibility == ViewStates.Visible)
            {
                duePreArrivalListView.Invalidate();
                duePreArrivalListAdapter.NotifyDataSetInvalidated();
                duePreArrivalListAdapter = new DuePreArrivalListAdapter(this, filter, GetPreSortOrder(), sortDirection);
                duePreArrivalListView.Adapter = duePreArrivalListAdapter;
            }

            if (refreshAllPreArrivalInspections || openPreArrivalListView.Visibility == ViewStates.Visible)
            {
                openPreArrivalListView.Invalidate();
                openPreArrivalListAdapter.NotifyDataSetInvalidated();
                openPreArrivalListAdapter = new OpenPreArrivalListAdapter(this, filter, GetPreSortOrder(), sortDirection);
                openPreArrivalListView.Adapter = openPreArrivalListAdapter;
            }

            if (refreshAllPreArrivalInspections || donePreArrivalListView.Visibility == ViewStates.Visible)
            {
                donePreArrivalListView.Invalidate();
                donePreArrivalListAdapter.NotifyDataSetInvalidated();
                donePreArrivalListAdapter = new DonePreArrivalListAdapter(this, filter, GetPreSortOrder(), sortDirection);
                donePreArrivalListView.Adapter = donePreArrivalListAdapter;
            }
                
        }

        /// <summary>
        /// The icon is drawn from the stored direction, so SetSortDirection must run first.
        /// </summary>
        private void SetSortImage()
        {
            var image = FindViewById<ImageView>(Resource.Id.sortDirectionImage);

            image.SetImageResource(GetSortDirection() == SortDirection.Asc ? Resource.Drawable.sortAscendingSelected : Resource.Drawable.sortDescendingSelected);
        }

        /// <summary>
        /// This writes the enum name that GetSortDirection parses back. Commit writes it before
        /// returning, so a read right after sees the new value.
        /// </summary>
        private void SetSortDirection(SortDirection sortDirection)
        {
            var editor = settings.Edit();
            editor.Remove("SortDirection");
            editor.PutString("SortDirection", sortDirection.ToString());
            editor.Commit();
        }

        private bool IsSelectiveSyncAllowed()
        {
            return siteProvider.IsSelectiveSyncAllowed();
        }

        /// <summary>
        /// This runs once from OnCreate, after the lists, buttons and labels are bound. The saved
        /// name is compared with the enum names, and only the due, ad-hoc and pre-arrival names
        /// change anything. Any other value leaves the due list as BindLists set it.
        /// </summary>
        private void RetainSelectedInspectionTab(string selectedInspectionTab)
        {
            if(selectedInspectionTab == SelectedInspectionTab.DueInspections.ToString())
            {
                dueListView.Visibility = ViewStates.Visible;
                dueInspectionsButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
                dueInspectionsButton.SetTextColor(Color.Rgb(255, 255, 255));
            }
            else if(selectedInspectionTab == SelectedInspectionTab.AdhocInspections.ToString())
            {
                adhocListView.Visibility = ViewStates.Visible;
                adhocInspectionsButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
                adhocInspectionsButton.SetTextColor(Color.Rgb(255, 255, 255));

                // BindLists creates no ad-hoc adapter, so a restored ad-hoc tab builds an
                // unfiltered one here and wires its item click.
                adhocListAdapter = new AdhocInspectionListAdapter(this, string.Empty, GetSortOrder(), GetSortDirection());
                adhocListView.Adapter = adhocListAdapter;
                adhocListView.ItemClick += AdhocListViewItemClick;
                dueListView.Visibility = ViewStates.Invisible;
                dueInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
                dueInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));
            }
            else if(selectedInspectionTab == SelectedInspectionTab.PreArrivalInspections.ToString())
            {
                duePreArrivalListView.Visibility = ViewStates.Visible;
                preArrivalInspectionsButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
                preArrivalInspectionsButton.SetTextColor(Color.Rgb(255, 255, 255));
                dueListView.Visibility = ViewStates.Invisible;
                dueInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
                dueInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));
                openPreArrivalTextView.Visibility = ViewStates.Visible;
                duePreArrivalTextView.Visibility = ViewStates.Visible;
                donePreArrivalTextView.Visibility = ViewStates.Visible;
                dueTextView.Visibility = ViewStates.Invisible;
                openTextView.Visibility = ViewStates.Invisible;
                overdueTextView.Visibility = ViewStates.Invisible;

                // A restored pre-arrival tab shows the pre-arrival order options with the saved
                // PreOrderBySelection, defaulting to Room.
                var preOrderBySelection = settings.GetString("PreOrderBySelection", "Room");
                orderBySpinner = FindViewById<Spinner>(Resource.Id.orderBySpinner);
                BuildPreOrderBySpinner(orderBySpinner, preOrderBySelection);
            }
        }

        /// <summary>
        /// After the key is removed, OnCreate skips the tab restore.
        /// </summary>
        private void EmptySelectedTabFromPreference()
        {
            settings.Edit().Remove("selectedInspectionTab").Commit();
        }

        /// <summary>
        /// The enum name is stored, which RetainSelectedInspectionTab compares against.
        /// </summary>
        private void SaveSelectedTab(SelectedInspectionTab selectedInspectionTab)
        {
            var editor = settings.Edit();
            editor.Remove("selectedInspectionTab");
            editor.PutString("selectedInspectionTab", selectedInspectionTab.ToString()).Commit();
        }

        /// <summary>
        /// This is only wired on the locked information layout. A new dialog is built on each tap,
        /// showing the configured device name, the sync URL and the executing assembly's version.
        /// </summary>
        private void InfoTextViewClick(object sender, EventArgs e)
        {
            infoDialog = new Dialog(this);
            infoDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            infoDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            infoDialog.SetContentView(Resource.Layout.Info);
            infoDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            closeTextView = (TextView) infoDialog.FindViewById(Resource.Id.xTextView);
            closeTextView.Click += CloseTextViewClick;

            deviceNameTextView = (TextView) infoDialog.FindViewById(Resource.Id.deviceNameTextView);
            deviceNameTextView.Text = $"Device Name: {configurationProvider.GetConfiguration("DeviceName", null)}";

            syncServiceUrlTextView = (TextView) infoDialog.FindViewById(Resource.Id.syncServiceUrlTextView);
            syncServiceUrlTextView.Text = $"Sync Service URL: {syncUrl.GetSyncUrl(Resources, configurationProvider)}";

            appVersionTextView = (TextView) infoDialog.FindViewById(Resource.Id.appVersionTextView);
            appVersionTextView.Text = $"Application Version: {Assembly.GetExecutingAssembly().GetName().Version}";

            infoDialog.Show();
        }

        private void CloseTextViewClick(object sender, EventArgs e)
        {
            infoDialog.Dismiss();
        }

        /// <summary>
        /// This switches to the pre-arrival tab. When entering from another tab, no pre-arrival
        /// list is visible yet, so only OrderBySelection becomes "Room" and PreOrderBySelection
        /// keeps its value. The spinner then gets the pre-arrival options with that saved choice.
        /// </summary>
        private void PreArrivalInspectionsButtonClick(object sender, EventArgs e)
        {
            SetOrderBySelection("Room");

            var preOrderBySelection = settings.GetString("PreOrderBySelection", "Room");
            orderBySpinner = FindViewById<Spinner>(Resource.Id.orderBySpinner);
            BuildPreOrderBySpinner(orderBySpinner, preOrderBySelection);

            // With a search active, the due and completed adapters are rebuilt unfiltered.
            if (!string.IsNullOrEmpty(editText.Text))
            {
                dueListView.Invalidate();
                dueListAdapter = new DueInspectionListAdapter(this, string.Empty, GetSortOrder(), GetSortDirection());
                dueListView.Adapter = dueListAdapter;

                completedListView.Invalidate();
                completedListAdapter = new CompletedInspectionListAdapter(this, string.Empty);
                completedListView.Adapter = completedListAdapter;
            }
                
            dueListView.Visibility = ViewStates.Invisible;
            openListView.Visibility = ViewStates.Invisible;
            overdueListView.Visibility = ViewStates.Invisible;
            completedListView.Visibility = ViewStates.Invisible;
            adhocListView.Visibility = ViewStates.Invisible;
            openPreArrivalListView.Visibility = ViewStates.Invisible;
            donePreArrivalListView.Visibility = ViewStates.Invisible;
            // Of the three pre-arrival lists, only the due one is shown on entry, and the three
            // pre-arrival labels switch the others in.
            duePreArrivalListView.Visibility = ViewStates.Visible;

            dueInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            dueInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));

            adhocInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            adhocInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));

            completedInspectionsButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            completedInspectionsButton.SetTextColor(Color.Rgb(59, 59, 59));

            preArrivalInspectionsButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            preArrivalInspectionsButton.SetTextColor(Color.Rgb(255, 255, 255));

            dueTextView.Visibility = ViewStates.Invisible;
            openTextView.Visibility = ViewStates.Invisible;
            overdueTextView.Visibility = ViewStates.Invisible;
            duePreArrivalTextView.Visibility = ViewStates.Visible;
            openPreArrivalTextView.Visibility = ViewStates.Visible;
            donePreArrivalTextView.Visibility = ViewStates.Visible;

            var allButLayout = (LinearLayout) FindViewById(Resource.Id.allBut);
            allButLayout.Visibility = ViewStates.Invisible;
            var allButLayoutPreArrival = (LinearLayout) FindViewById(Resource.Id.allButPreArrival);
            allButLayoutPreArrival.Visibility = ViewStates.Visible;

            // The count comes from the due pre-arrival adapter as it already is, since it is not
            // rebuilt in this handler.
            inspectionTypeAndCount.Text = $"Total Pre-Arrival Inspections Due: {Convert.ToString(duePreArrivalListAdapter.Count)}";

            editText.Text = string.Empty;
            sortDirectionImage.Enabled = true;
            orderBySpinner.Enabled = true;

            SaveSelectedTab(SelectedInspectionTab.PreArrivalInspections);
        }

        /// <summary>
        /// The sort resets to ascending, and all three pre-arrival lists are rebuilt
        /// (refreshAllPreArrivalInspections true) before the due one is shown with its count.
        /// </summary>
        private void DuePreArrivalTextViewClick(object sender, EventArgs e)
        {
            SetSortDirection(SortDirection.Asc);
            SetSortImage();

            RefreshLists(editText.Text, this.GetSortDirection(), false, true);

            inspectionTypeAndCount.Text = $"Total Pre-Arrival Inspections Due: {Convert.ToString(duePreArrivalListAdapter.Count)}";
            openPreArrivalListView.Visibility = ViewStates.Invisible;
            donePreArrivalListView.Visibility = ViewStates.Invisible;
            duePreArrivalListView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// This follows the same steps, but shows the open pre-arrival list with its count.
        /// </summary>
        private void OpenPreArrivalTextViewClick(object sender, EventArgs e)
        {
            SetSortDirection(SortDirection.Asc);
            SetSortImage();

            RefreshLists(editText.Text, this.GetSortDirection(), false, true);

            inspectionTypeAndCount.Text = $"Total Pre-Arrival Inspections Open: {Convert.ToString(openPreArrivalListAdapter.Count)}";
            duePreArrivalListView.Visibility = ViewStates.Invisible;
            donePreArrivalListView.Visibility = ViewStates.Invisible;
            openPreArrivalListView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// This follows the same steps, but shows the done pre-arrival list with its count.
        /// </summary>
        private void DonePreArrivalTextViewClick(object sender, EventArgs e)
        {
            SetSortDirection(SortDirection.Asc);
            SetSortImage();

            RefreshLists(editText.Text, this.GetSortDirection(), false, true);

            inspectionTypeAndCount.Text = $"Total Pre-Arrival Inspections Completed: {Convert.ToString(donePreArrivalListAdapter.Count)}";
            duePreArrivalListView.Visibility = ViewStates.Invisible;
            openPreArrivalListView.Visibility = ViewStates.Invisible;
            donePreArrivalListView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Open pre-arrival rooms go to InspectionReviewStatic with the full set of room, student
        /// and academic-year extras. The overlay and thread work the same way as for the due list.
        /// </summary>
        private void OpenPreArrivalListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            room = openPreArrivalListAdapter.GetItemAtPosition(e.Position);

            AndHUD.Shared.Show(this, "Opening Inspection", -1, MaskType.Clear);
            new Thread(() =>
            {
                var intent = new Intent();
                intent.PutExtra("reviewId", $"{room.ReviewId}");
                intent.PutExtra("residentialRoomId", room.Id);
                intent.PutExtra("allocationId", room.AllocationId);
                intent.PutExtra("studentId", room.StudentId);
                intent.PutExtra("academicYear", academicYear.Name);
                intent.PutExtra("academicYearId", academicYear.Id);
                intent.PutExtra("studentName", room.StudentName);
                intent.PutExtra("inspectionId", room.InspectionId);
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetClass(this, typeof(InspectionReviewStatic));
                StartActivity(intent);
            }).Start();
        }

        /// <summary>
        /// Done pre-arrival rooms open PreviousInspectionSummary. The academic year name is passed,
        /// but its id is not.
        /// </summary>
        private void DonePreArrivalListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            room = donePreArrivalListAdapter.GetItemAtPosition(e.Position);

            AndHUD.Shared.Show(this, "Opening Inspection", -1, MaskType.Clear);
            new Thread(() =>
            {
                var intent = new Intent();
                intent.PutExtra("reviewId", $"{room.ReviewId}");
                intent.PutExtra("residentialRoomId", room.Id);
                intent.PutExtra("allocationId", room.AllocationId);
                intent.PutExtra("studentId", room.StudentId);
                intent.PutExtra("academicYear", academicYear.Name);
                intent.PutExtra("studentName", room.StudentName);
                intent.PutExtra("inspectionId", room.InspectionId);
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetClass(this, typeof(PreviousInspectionSummary));
                StartActivity(intent);
            }).Start();
        }
    }
}
