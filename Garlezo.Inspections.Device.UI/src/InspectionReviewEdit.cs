/*
 * Android activity for editing one inspection review: a student's residential room, the communal
 * rooms linked to it, and two free-text note fields. OnCreate reads the intent extras, loads the
 * review and room through the providers, fetches the communal rooms and then builds the views, so
 * the extras must be read before anything that uses the ids. A column of buttons picks which panel
 * is visible, and selectedButtonId holds the view id of the highlighted button so the next click
 * can restore its colours. Notes are written through reviewProvider.SaveNotes when either note
 * field loses focus, when Back is pressed with text present, and before Save. Save, Cancel and
 * Back each start another activity and pass the ids on as extras.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using Garlezo.Inspections.Device.Business.Cache;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.UI.Adapters;
using Plugin.CurrentActivity;
using Xamarin.Essentials;

namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// The screen follows the sensor between the two landscape orientations and never shows in
    /// portrait.
    /// </summary>
    [Activity(Theme = "@style/Theme.Generic", ScreenOrientation = ScreenOrientation.SensorLandscape)]
    public class InspectionReviewEdit : Activity
    {
        /// <summary>
        /// All three providers are created in the constructor and used directly; nothing is passed
        /// in from outside.
        /// </summary>
        private readonly ICommunalRoomProvider communalRoomProvider;
        private readonly IReviewProvider reviewProvider;
        private readonly IRoomProvider roomProvider;

        private Button studentRoomButton;
        private Button noteButton;

        private TextView studentIdText;
        private TextView studentNameText;
        private TextView spacerInformationText;
        private TextView reportToStudentText;
        private TextView staffUseText;
        private TextView saveText;
        private TextView cancelInspectionText;
        private TextView contextTextView;

        private InspectionReviewExpandableListAdapterResidentialRoom residentialRoomExpandableListAdapter;
        private InspectionReviewExpandableListAdapterCommunalRoom communalRoomExpandableListAdapter;
        private ExpandableListView residentialRoomExpandableListView;
        private ExpandableListView communalRoomExpandableListView;

        private EditText reportToStudentEditText;
        private EditText staffUseEditText;

        /// <summary>
        /// Set in OnCreate and read by OnBackPressed, BindButtons and BindText, so none of them may
        /// run before OnCreate has loaded it.
        /// </summary>
        private Review review;
        private Guid reviewId;
        private int residentialRoomId;
        private string studentId;
        private string studentName;
        private string roomName;
        private string academicYear;
        private int allocationId;
        /// <summary>
        /// Holds the Android view id of the highlighted button: the residential room id, a communal
        /// room id, or int.MaxValue for the notes button. The click handlers look it up with
        /// FindViewById.
        /// </summary>
        private int selectedButtonId;
        /// <summary>
        /// Taken from the intent with a default of true, then passed to the communal room provider
        /// and to each communal room adapter.
        /// </summary>
        private bool firstTimeLoad;
        private Collection<CommunalRoom> communalRooms;
        private int inspectionTypeId;


        public InspectionReviewEdit()
        {
            communalRoomProvider = new CommunalRoomProvider();
            reviewProvider = new ReviewProvider();
            roomProvider = new RoomProvider();
        }



        /// <summary>
        /// Shows a HUD, then starts InspectionReviewStatic from a new thread with the review's own
        /// id, room id, ad-hoc flag and inspection id plus the session values. The base method is
        /// not called, so this method itself does not finish the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            AndHUD.Shared.Show(this, "Closing Inspection", -1, MaskType.Clear);
            new Thread(() =>
             {
                 var intent = new Intent();
                 intent.AddFlags(ActivityFlags.NewTask);
                 intent.SetClass(this, typeof(InspectionReviewStatic));
                 intent.PutExtra("reviewId", review.Id.ToString());
                 intent.PutExtra("residentialRoomId", review.Room.Id);
                 intent.PutExtra("studentId", studentId);
                 intent.PutExtra("studentName", studentName);
                 intent.PutExtra("roomName", roomName);
                 intent.PutExtra("academicYear", academicYear);
                 intent.PutExtra("allocationId", allocationId);
                 intent.PutExtra("isAdhoc", review.IsAdHoc);
                 intent.PutExtra("inspectionId", review.InspectionID);
                 StartActivity(intent);
             }).Start();
        }

        /// <summary>
        /// Forwards the result to Xamarin.Essentials so that its pending permission requests can
        /// complete, then to the base activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Order matters: GetSessionData supplies reviewId, residentialRoomId and inspectionTypeId
        /// for the loads, and SetContentView must come before the Bind methods because they all use
        /// FindViewById.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Dismisses any HUD still shown for this activity, such as one started before
            // navigation.
            AndHUD.Shared.Dismiss(this);
            CrossCurrentActivity.Current.Init(this, bundle);

            GetSessionData();

            SetContentView(Resource.Layout.inspection_review_edit);

            // Pre-arrival inspections load the review and room without their related data. The room
            // name replaces the student name, so the header and adapters show the room.
            if (inspectionTypeId == (int)InspectionTypeCode.PreArrival)
            {
                review = reviewProvider.GetReviewOnlyById(reviewId);
                review.Room = roomProvider.GetRoomOnlyById(residentialRoomId);
                studentName = roomName;
            }
            else
            {
                review = reviewProvider.GetById(reviewId);
                review.Room = roomProvider.GetById(residentialRoomId);
            }

            // Must be loaded before BindButtons, which adds one button per communal room.
            communalRooms = communalRoomProvider.GetByResidentialRoomId(residentialRoomId);
            // BindListViews creates the residential adapter that OnResume relies on. The texts and
            // edit fields must also be bound before any button click, because the click handlers
            // change their visibility.
            BindListViews();
            BindButtons();
            BindText();
            BindEditText();
        }

        /// <summary>
        /// Both notify calls make the lists re-read their data when the screen returns to the
        /// front. The communal adapter stays null until a communal button is first clicked, hence
        /// the null-conditional calls.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            AndHUD.Shared.Dismiss(this);
            
            residentialRoomExpandableListAdapter.NotifyDataSetInvalidated();
            residentialRoomExpandableListAdapter.NotifyDataSetChanged();

            communalRoomExpandableListAdapter?.NotifyDataSetInvalidated();
            communalRoomExpandableListAdapter?.NotifyDataSetChanged();
        }

        /// <summary>
        /// Guid.Parse throws if reviewId is missing or not a valid GUID. The integer extras fall
        /// back to 0 when absent, and firstTimeLoad falls back to true.
        /// </summary>
        private void GetSessionData()
        {
            reviewId = Guid.Parse(Intent.GetStringExtra("reviewId"));
            residentialRoomId = Intent.GetIntExtra("residentialRoomId", 0);
            studentId = Intent.GetStringExtra("studentId");
            studentName = Intent.GetStringExtra("studentName");
            roomName = Intent.GetStringExtra("roomName");
            academicYear = Intent.GetStringExtra("academicYear");
            allocationId = Intent.GetIntExtra("allocationId", 0);
            firstTimeLoad = Intent.GetBooleanExtra("firstTimeLoad", true);
            inspectionTypeId = Intent.GetIntExtra("inspectionTypeId", 0);
        }

        /// <summary>
        /// The residential list starts visible. The communal list is hidden and has no adapter
        /// until a communal room button creates one. For pre-arrival inspections, studentName
        /// already holds the room name when it is passed here.
        /// </summary>
        private void BindListViews()
        {
            residentialRoomExpandableListView = FindViewById<ExpandableListView>(Resource.Id.residentialRoomExpandableListView);
            residentialRoomExpandableListAdapter = new InspectionReviewExpandableListAdapterResidentialRoom(this, review.Room.Id, reviewId, studentName, inspectionTypeId);
            residentialRoomExpandableListView.SetAdapter(residentialRoomExpandableListAdapter);
            communalRoomExpandableListView = FindViewById<ExpandableListView>(Resource.Id.communalRoomExpandableListView);
            communalRoomExpandableListView.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Builds a vertical column of buttons in a RelativeLayout. Each button's view id is a room
        /// id, and each new button is placed Below the previous id. For example, with residential
        /// room 12 and communal rooms 40 and 41, button 40 sits below 12, 41 below 40, and the
        /// notes button below 41.
        /// </summary>
        private void BindButtons()
        {
            // The Id of this last review is passed to the communal room provider for every
            // communal room in the loop below.
            var lastreview = reviewProvider.GetLastReviewInRoomGroup(residentialRoomId, review.InspectionID);

            // ConvertDptoPixels scales by screen density, so at density 2.0 the buttons are 160 px
            // high and 266 px wide.
            var buttonHeight = ConvertDptoPixels(80);
            var buttonWidth = ConvertDptoPixels(133);

            var layout = FindViewById<RelativeLayout>(Resource.Id.roomButtonsLayout);

            // This first button gets no layout params, so it sits at the top of the layout. Its
            // dark colours mark it as the selected button at start.
            studentRoomButton = new Button(this);
            studentRoomButton.Id = residentialRoomId;
            studentRoomButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            studentRoomButton.Text = review.Room.Name;
            studentRoomButton.SetTextColor(Color.Rgb(255, 255, 255));
            studentRoomButton.Gravity = GravityFlags.Left;
            studentRoomButton.SetWidth(buttonWidth);
            studentRoomButton.SetHeight(buttonHeight);
            studentRoomButton.Click += StudentRoomButtonClick;

            layout.AddView(studentRoomButton);

            // The residential button starts as the selected button, matching the residential list
            // being the visible panel.
            selectedButtonId = studentRoomButton.Id;
            var lastId = studentRoomButton.Id;

            foreach (var communalRoom in communalRooms)
            {
                var roomButton = new Button(this);

                roomButton.Text = communalRoom.Name;
                roomButton.Id = communalRoom.Id;
                roomButton.Gravity = GravityFlags.Left;
                roomButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
                roomButton.SetTextColor(Color.Rgb(59, 59, 59));
                roomButton.SetWidth(buttonWidth);
                roomButton.SetHeight(buttonHeight);
                // The foreach variable is fresh on each pass, so each lambda captures its own
                // room.
                roomButton.Click += (_, __) => CommunalRoomButtonClick(communalRoom.Id, reviewId);

                var roomButtonParams = new RelativeLayout.LayoutParams(buttonWidth, ViewGroup.LayoutParams.MatchParent);
                roomButtonParams.AddRule(LayoutRules.Below, lastId);

                layout.AddView(roomButton, roomButtonParams);

                lastId = roomButton.Id;

                // Called once for each communal room for its effect on the provider. Its return
                // value is not used here.
                communalRoomProvider.GetById(communalRoom.Id, residentialRoomId, review.InspectionID, firstTimeLoad, reviewId, lastreview.Id);
            }


            noteButton = new Button(this);
            noteButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            noteButton.Text = string.Format("General{0}Notes", System.Environment.NewLine);
            noteButton.SetTextColor(Color.Rgb(59, 59, 59));
            noteButton.Gravity = GravityFlags.Left;
            noteButton.SetWidth(buttonWidth);
            noteButton.SetHeight(buttonHeight);
            // The notes button uses int.MaxValue as its view id; selectedButtonId holds that value
            // while the notes are shown.
            noteButton.Id = int.MaxValue;
            noteButton.Click += NoteButtonClick;
            var noteButtonParams = new RelativeLayout.LayoutParams(buttonWidth, ViewGroup.LayoutParams.MatchParent);
            // Placed below the last communal button, or below the residential button when there
            // are no communal rooms.
            noteButtonParams.AddRule(LayoutRules.Below, lastId);
            layout.AddView(noteButton, noteButtonParams);
        }

        /// <summary>
        /// Fills the header and wires the Save and Cancel texts. The two note labels start hidden,
        /// and only NoteButtonClick shows them.
        /// </summary>
        private void BindText()
        {
            studentIdText = FindViewById<TextView>(Resource.Id.studentIdText);
            studentIdText.Text = studentId;

            studentNameText = FindViewById<TextView>(Resource.Id.studentNameText);
            studentNameText.Text = studentName;

            spacerInformationText = FindViewById<TextView>(Resource.Id.spacerInformationText);
            // The start date is formatted with the device's current culture.
            spacerInformationText.Text = $"   Current Inspection  >  {review.InspectionName}, {review.StartDate.ToShortDateString()}";
            spacerInformationText.SetTextColor(Color.Rgb(191, 0, 15));

            reportToStudentText = FindViewById<TextView>(Resource.Id.reportToStudentText);
            reportToStudentText.Visibility = ViewStates.Invisible;

            staffUseText = FindViewById<TextView>(Resource.Id.staffUseText);
            staffUseText.Visibility = ViewStates.Invisible;

            saveText = FindViewById<TextView>(Resource.Id.saveText);
            saveText.Click += SaveTextClick;

            cancelInspectionText = FindViewById<TextView>(Resource.Id.cancelInspectionText);
            cancelInspectionText.Click += CancelInspectionTextClick;

            var prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
            contextTextView = FindViewById<TextView>(Resource.Id.contextTextView);
            // The marker is shown only when the stored Context setting equals "test", ignoring
            // case. A missing setting defaults to "live", which keeps the marker hidden.
            contextTextView.Visibility = (prefs.GetString("Context", "live").ToLower() == "test") ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// Both fields start hidden and are filled from the loaded review. Focus loss and key
        /// presses both route to save logic below.
        /// </summary>
        private void BindEditText()
        {
            reportToStudentEditText = FindViewById<EditText>(Resource.Id.reportToStudentEditText);
            reportToStudentEditText.Visibility = ViewStates.Invisible;
            reportToStudentEditText.Text = review.SummaryNotes;
            reportToStudentEditText.FocusChange += ReportToStudentEditTextFocusChange;
            reportToStudentEditText.KeyPress += NotesUpdated;

            staffUseEditText = FindViewById<EditText>(Resource.Id.staffUseEditText);
            staffUseEditText.Visibility = ViewStates.Invisible;
            staffUseEditText.Text = review.OperationalNotes;
            staffUseEditText.FocusChange += StaffUseEditTextFocusChange;
            staffUseEditText.KeyPress += NotesUpdated;
        }

        /// <summary>
        /// First restores the light colours on the previously selected button, then highlights the
        /// residential button, so only one button is ever dark.
        /// </summary>
        private void StudentRoomButtonClick(object sender, EventArgs e)
        {
            residentialRoomExpandableListView.Visibility = ViewStates.Visible;
            communalRoomExpandableListView.Visibility = ViewStates.Invisible;
            reportToStudentText.Visibility = ViewStates.Invisible;
            reportToStudentEditText.Visibility = ViewStates.Invisible;
            staffUseText.Visibility = ViewStates.Invisible;
            staffUseEditText.Visibility = ViewStates.Invisible;
            var selected = (Button)FindViewById(selectedButtonId);
            selected.SetBackgroundColor(Color.Rgb(237, 237, 237));
            selected.SetTextColor(Color.Rgb(59, 59, 59));
            studentRoomButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            studentRoomButton.SetTextColor(Color.Rgb(237, 237, 237));
            selectedButtonId = studentRoomButton.Id;
        }

        /// <summary>
        /// A new adapter is built on every click, replacing the previous room's adapter.
        /// newReviewId is the activity's reviewId, captured when the button was bound.
        /// </summary>
        private void CommunalRoomButtonClick(int communalRoomId, Guid newReviewId)
        {
            communalRoomExpandableListView = FindViewById<ExpandableListView>(Resource.Id.communalRoomExpandableListView);
            communalRoomExpandableListAdapter = new InspectionReviewExpandableListAdapterCommunalRoom(this, communalRoomId, newReviewId, residentialRoomId, firstTimeLoad, studentName, inspectionTypeId);
            communalRoomExpandableListView.SetAdapter(communalRoomExpandableListAdapter);
            residentialRoomExpandableListView.Visibility = ViewStates.Invisible;
            communalRoomExpandableListView.Visibility = ViewStates.Visible;
            reportToStudentText.Visibility = ViewStates.Invisible;
            reportToStudentEditText.Visibility = ViewStates.Invisible;
            staffUseText.Visibility = ViewStates.Invisible;
            staffUseEditText.Visibility = ViewStates.Invisible;
            // The old button must be reset before selectedButtonId is overwritten, because after
            // that its id is lost.
            var oldbutton = (Button)FindViewById(selectedButtonId);
            oldbutton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            oldbutton.SetTextColor(Color.Rgb(59, 59, 59));
            selectedButtonId = communalRoomId;
            var newbutton = (Button)FindViewById(selectedButtonId);
            newbutton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            newbutton.SetTextColor(Color.Rgb(237, 237, 237));
        }

        /// <summary>
        /// Shows the two note fields and their labels in place of both room lists, and moves the
        /// highlight to the notes button.
        /// </summary>
        private void NoteButtonClick(object sender, EventArgs e)
        {
            residentialRoomExpandableListView.Visibility = ViewStates.Invisible;
            if (communalRoomExpandableListView != null)
                communalRoomExpandableListView.Visibility = ViewStates.Invisible;
            reportToStudentText.Visibility = ViewStates.Visible;
            reportToStudentEditText.Visibility = ViewStates.Visible;
            staffUseText.Visibility = ViewStates.Visible;
            staffUseEditText.Visibility = ViewStates.Visible;
            var oldbutton = (Button)FindViewById(selectedButtonId);
            oldbutton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            oldbutton.SetTextColor(Color.Rgb(59, 59, 59));
            noteButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            noteButton.SetTextColor(Color.Rgb(237, 237, 237));
            selectedButtonId = noteButton.Id;
            // For pre-arrival inspections the note to the student cannot be edited.
            if (inspectionTypeId == (int)InspectionTypeCode.PreArrival)
            {
                reportToStudentEditText.Enabled = false;
            }
        }

        /// <summary>
        /// Handles key presses in both note fields. Back with text in either field saves both notes
        /// before leaving. Back with both fields empty leaves without saving. Enter, Del and the
        /// digit keys set Handled to false so the field still processes them. Any other key keeps
        /// the event's default Handled value.
        /// </summary>
        private void NotesUpdated(object sender, View.KeyEventArgs e)
        {
            // This branch must be tested before the plain Back branch below; otherwise Back would
            // leave without saving.
            if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Back && (staffUseEditText.Text.Length > 0 || reportToStudentEditText.Text.Length > 0))
            {
                reviewProvider.SaveNotes(reviewId, staffUseEditText.Text, reportToStudentEditText.Text);
                OnBackPressed();
            }
            else if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
            {
                e.Handled = false;
            }
            else if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Del)
            {
                e.Handled = false;
            }
            else if (e.Event.Action == KeyEventActions.Down && (e.KeyCode == Keycode.Num0 || e.KeyCode == Keycode.Num1 || e.KeyCode == Keycode.Num2 || e.KeyCode == Keycode.Num3 || e.KeyCode == Keycode.Num4 || e.KeyCode == Keycode.Num5 || e.KeyCode == Keycode.Num6 || e.KeyCode == Keycode.Num7 || e.KeyCode == Keycode.Num8 || e.KeyCode == Keycode.Num9))
            {
                e.Handled = false;
            }
            else if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Back)
            {
                OnBackPressed();
            }
        }

        /// <summary>
        /// Saves both fields together when the report field loses focus, so a later save never
        /// writes a stale value for the other field.
        /// </summary>
        private void ReportToStudentEditTextFocusChange(object sender, EventArgs e)
        {
            if(!reportToStudentEditText.HasFocus)
                reviewProvider.SaveNotes(reviewId, staffUseEditText.Text, reportToStudentEditText.Text);
        }

        /// <summary>
        /// Mirrors the report field's handler: on losing focus, both notes are saved in one call.
        /// </summary>
        private void StaffUseEditTextFocusChange(object sender, EventArgs e)
        {
            if (!staffUseEditText.HasFocus)
                reviewProvider.SaveNotes(reviewId, staffUseEditText.Text, reportToStudentEditText.Text);
        }

        /// <summary>
        /// Saves the notes first so that InspectionSave starts with them stored, then opens it with
        /// the session values and a fade transition. This activity is not finished here.
        /// </summary>
        private void SaveTextClick(object sender, EventArgs e)
        {
            reviewProvider.SaveNotes(reviewId, staffUseEditText.Text, reportToStudentEditText.Text);

            var intent = new Intent();

            intent.PutExtra("reviewId", Convert.ToString(reviewId));
            intent.PutExtra("residentialRoomId", residentialRoomId);
            intent.PutExtra("studentName", studentName);
            intent.PutExtra("studentId", studentId);
            intent.PutExtra("academicYear", academicYear);
            intent.PutExtra("allocationId", allocationId);
            intent.PutExtra("roomName", roomName);
            intent.PutExtra("inspectionTypeId", inspectionTypeId);
            intent.SetFlags(ActivityFlags.NewTask);
            intent.SetClass(this, typeof(InspectionSave));

            StartActivity(intent);
            RunOnUiThread(() => OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.fade_out));
        }

        /// <summary>
        /// Opens InspectionCancel without saving the notes. It passes fewer extras than Save does:
        /// no student id, academic year or room name.
        /// </summary>
        private void CancelInspectionTextClick(object sender, EventArgs e)
        {
            var intent = new Intent();

            intent.PutExtra("reviewId", Convert.ToString(reviewId));
            intent.PutExtra("residentialRoomId", residentialRoomId);
            intent.PutExtra("allocationId", allocationId);
            intent.PutExtra("studentName", studentName);
            intent.PutExtra("inspectionTypeId", inspectionTypeId);
            intent.SetFlags(ActivityFlags.NewTask);
            intent.SetClass(this, typeof (InspectionCancel));

            StartActivity(intent);
            RunOnUiThread(() => OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.fade_out));
        }

        /// <summary>
        /// Multiplies by the display density and truncates the result. For example, 133 dp at
        /// density 1.5 gives 199.5, which becomes 199 px.
        /// </summary>
        private int ConvertDptoPixels(int dpValue)
        {
            var scale = Resources.DisplayMetrics.Density;
            return (int)(dpValue * scale);
        }
    }
}
