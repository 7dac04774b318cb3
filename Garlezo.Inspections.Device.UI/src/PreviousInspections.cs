/*
 * Lists a student's and room's previous inspections in three tabs: room and student together, room
 * only, and student only. The student id, student name and room id arrive as intent extras and
 * feed three list adapters. Only one list is visible at a time, and a shared "no inspections"
 * message stands in for an empty tab. Tapping a row opens PreviousInspectionSummary for that
 * review, with the same context extras. A loading HUD bridges the change of screens in both
 * directions.
 */
using Android.App;
using Android.OS;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Android.Content.PM;
using Android.Widget;
using Garlezo.Inspections.Device.UI.Adapters;
using Android.Content;
using System.Threading;
using AndroidHUD;
using System;
using Android.Views;
using Android.Graphics;
using Android.Views.InputMethods;

namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// Landscape-only, like the summary screen it opens.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.SensorLandscape, Theme = "@style/Theme.Generic")]
    public class PreviousInspections : Activity
    {
        private TextView studentIdTextView;
        private TextView studentNameTextView;
        private TextView noInspectionsTextView;

        private ListView roomStudentPreviousInspectionsListView;
        private ListView studentPreviousInspectionsListView;
        private ListView roomPreviousInspectionsListView;

        private Button roomStudentButton;
        private Button roomButton;
        private Button studentButton;

        /// <summary>
        /// Each adapter is bound to its own ListView and queried for Count when its tab is
        /// selected, and for the tapped review in the item click handlers.
        /// </summary>
        private PreviousInspectionsListAdapterRoom previousInspectionListAdapterRoom;
        private PreviousInspectionsListAdapterRoomStudent previousInspectionListAdapterRoomStudent;
        private PreviousInspectionsListAdapterStudent previousInspectionsListAdapterStudent;

        /// <summary>
        /// Filled from the intent by BindSessionData; the strings are null and the room id is 0 if
        /// the extras are absent.
        /// </summary>
        private string studentId;
        private string studentName;
        private int residentialRoomId;

        /// <summary>
        /// Shows a "Closing Inspections" HUD while the activity finishes.
        /// </summary>
        public override void OnBackPressed()
        {
            AndHUD.Shared.Show(this, "Closing Inspections", -1, MaskType.Clear);
            base.OnBackPressed();
        }
        /// <summary>
        /// Dismisses the "Closing Inspection" HUD that PreviousInspectionSummary shows when the
        /// user presses back from it.
        /// </summary>
        protected override void OnResume()
        {
            AndHUD.Shared.Dismiss(this);
            base.OnResume();
        }

        /// <summary>
        /// The order matters. BindSessionData must come first because the adapters are built from
        /// its ids. BindListViews must run before BindTextViews, which reads the room-and-student
        /// list's Count to decide on the empty message.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.CompletedInspections);

            // Clears any HUD still showing when this screen is first created.
            AndHUD.Shared.Dismiss(this);

            this.BindSessionData();
            this.BindListViews();
            this.BindButtons();
            this.BindTextViews();
        }

        private void BindTextViews()
        {
            this.studentIdTextView = (TextView)this.FindViewById(Resource.Id.StudentIdText);
            this.studentIdTextView.Text = this.studentId;

            this.studentNameTextView = (TextView)this.FindViewById(Resource.Id.StudentNameText);
            this.studentNameTextView.Text = this.studentName;

            this.noInspectionsTextView = (TextView)this.FindViewById(Resource.Id.NoPreviousInspectionsText);
            // ListView.Count returns the adapter's item count. The room-and-student tab is
            // selected first, so its count alone decides the initial empty message.
            this.noInspectionsTextView.Visibility = this.roomStudentPreviousInspectionsListView.Count > 0
                                                 ? ViewStates.Invisible
                                                : ViewStates.Visible;
        }

        /// <summary>
        /// Creates the three lists with their adapters and row-click handlers. Only the
        /// room-and-student list starts visible, matching the button styled as selected in
        /// BindButtons.
        /// </summary>
        private void BindListViews()
        {
            this.roomStudentPreviousInspectionsListView = (ListView)this.FindViewById(Resource.Id.RoomStudentCompletedInspectionsList);
            this.roomStudentPreviousInspectionsListView.Visibility = ViewStates.Visible;
            this.previousInspectionListAdapterRoomStudent = new PreviousInspectionsListAdapterRoomStudent(this, this.residentialRoomId, this.studentId);
            this.roomStudentPreviousInspectionsListView.Adapter = this.previousInspectionListAdapterRoomStudent;
            this.roomStudentPreviousInspectionsListView.ItemClick += this.RoomStudentItemClick;

            this.roomPreviousInspectionsListView = (ListView)this.FindViewById(Resource.Id.RoomCompletedInspectionsList);
            this.roomPreviousInspectionsListView.Visibility = ViewStates.Invisible;
            this.previousInspectionListAdapterRoom = new PreviousInspectionsListAdapterRoom(this, this.residentialRoomId);
            this.roomPreviousInspectionsListView.Adapter = this.previousInspectionListAdapterRoom;
            this.roomPreviousInspectionsListView.ItemClick += this.RoomItemClick;

            this.studentPreviousInspectionsListView = (ListView)this.FindViewById(Resource.Id.StudentCompletedInspectionsList);
            this.studentPreviousInspectionsListView.Visibility = ViewStates.Invisible;
            this.previousInspectionsListAdapterStudent = new PreviousInspectionsListAdapterStudent(this, this.studentId);
            this.studentPreviousInspectionsListView.Adapter = this.previousInspectionsListAdapterStudent;
            this.studentPreviousInspectionsListView.ItemClick += this.StudentItemClick;
        }

        /// <summary>
        /// The room-and-student button starts selected (dark grey with white text); the room and
        /// student buttons start unselected (light grey with dark text).
        /// </summary>
        private void BindButtons()
        {

            this.roomStudentButton = (Button)this.FindViewById(Resource.Id.BicStudentButton);
            this.roomStudentButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            this.roomStudentButton.SetTextColor(Color.Rgb(255, 255, 255));
            this.roomStudentButton.Click += this.RoomStudentButtonClick;

            this.roomButton = (Button)this.FindViewById(Resource.Id.RoomButton);
            this.roomButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.roomButton.SetTextColor(Color.Rgb(59, 59, 59));
            this.roomButton.Click += this.RoomButtonClick;

            this.studentButton = (Button)this.FindViewById(Resource.Id.StudentButton);
            this.studentButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.studentButton.SetTextColor(Color.Rgb(59, 59, 59));
            this.studentButton.Click += this.StudentButtonClick;
        }

        /// <summary>
        /// Intent.GetIntExtra returns the given default of 0 when "residentialRoomId" is missing.
        /// </summary>
        private void BindSessionData()
        {
            this.studentId = Intent.GetStringExtra("studentId");
            this.studentName = Intent.GetStringExtra("studentName");
            this.residentialRoomId = Intent.GetIntExtra("residentialRoomId", 0);
        }

        /// <summary>
        /// Each tab handler restyles all three buttons and hides the other two lists. It then shows
        /// either its own list or the shared empty message, depending on its adapter's Count.
        /// </summary>
        private void RoomStudentButtonClick(Object sender, EventArgs e)
        {
            this.roomStudentButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            this.roomStudentButton.SetTextColor(Color.Rgb(255, 255, 255));

            this.roomButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.roomButton.SetTextColor(Color.Rgb(59, 59, 59));

            this.studentButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.studentButton.SetTextColor(Color.Rgb(59, 59, 59));

            this.roomPreviousInspectionsListView.Visibility = ViewStates.Invisible;
            this.studentPreviousInspectionsListView.Visibility = ViewStates.Invisible;

            if (this.previousInspectionListAdapterRoomStudent.Count > 0)
            {
                this.roomStudentPreviousInspectionsListView.Visibility = ViewStates.Visible;
                this.noInspectionsTextView.Visibility = ViewStates.Invisible;
            }
            else
            {
                this.roomStudentPreviousInspectionsListView.Visibility = ViewStates.Invisible;
                this.noInspectionsTextView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Room tab: uses the room-only adapter's Count to choose between the list and the empty
        /// message.
        /// </summary>
        private void RoomButtonClick(Object sender, EventArgs e)
        {
            this.roomStudentButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.roomStudentButton.SetTextColor(Color.Rgb(59, 59, 59));

            this.roomButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            this.roomButton.SetTextColor(Color.Rgb(255, 255, 255));

            this.studentButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.studentButton.SetTextColor(Color.Rgb(59, 59, 59));

            this.roomStudentPreviousInspectionsListView.Visibility = ViewStates.Invisible;
            this.studentPreviousInspectionsListView.Visibility = ViewStates.Invisible;

            if (this.previousInspectionListAdapterRoom.Count > 0)
            {
                this.roomPreviousInspectionsListView.Visibility = ViewStates.Visible;
                this.noInspectionsTextView.Visibility = ViewStates.Invisible;
            }
            else
            {
                this.roomPreviousInspectionsListView.Visibility = ViewStates.Invisible;
                this.noInspectionsTextView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Student tab: uses the student-only adapter's Count to choose between the list and the
        /// empty message.
        /// </summary>
        private void StudentButtonClick(Object sender, EventArgs e)
        {
            this.roomStudentButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.roomStudentButton.SetTextColor(Color.Rgb(59, 59, 59));

            this.roomButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.roomButton.SetTextColor(Color.Rgb(59, 59, 59));

            this.studentButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            this.studentButton.SetTextColor(Color.Rgb(255, 255, 255));

            this.roomStudentPreviousInspectionsListView.Visibility = ViewStates.Invisible;
            this.roomPreviousInspectionsListView.Visibility = ViewStates.Invisible;

            if (this.previousInspectionsListAdapterStudent.Count > 0)
            {
                this.studentPreviousInspectionsListView.Visibility = ViewStates.Visible;
                this.noInspectionsTextView.Visibility = ViewStates.Invisible;
            }
            else
            {
                this.studentPreviousInspectionsListView.Visibility = ViewStates.Invisible;
                this.noInspectionsTextView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// The three item click handlers differ only in which adapter supplies the review. The
        /// review is read on the UI thread, then the intent is built and the summary activity
        /// started from a new thread while the HUD stays up. PreviousInspectionSummary dismisses
        /// that HUD in OnCreate.
        /// </summary>
        private void RoomStudentItemClick(Object sender, AdapterView.ItemClickEventArgs e)
        {
            AndHUD.Shared.Show(this, "Opening Inspection", -1, MaskType.Clear);

            var review = this.previousInspectionListAdapterRoomStudent.GetItemAtPosition(e.Position);

            var thread = new Thread(() =>
            {
                var intent = new Intent();
                // Sent as a string because PreviousInspectionSummary reads it with Guid.Parse.
                intent.PutExtra("reviewId", review.Id.ToString());
                // The room and student context of this screen is passed on unchanged, whichever
                // tab the row came from.
                intent.PutExtra("residentialRoomId", this.residentialRoomId);
                intent.PutExtra("studentId", this.studentId);
                intent.PutExtra("studentName", this.studentName);
                intent.SetClass(this, typeof(PreviousInspectionSummary));
                StartActivity(intent);
            });

            thread.Start();
        }

        /// <summary>
        /// Room tab rows: the review comes from the room-only adapter; otherwise the same as
        /// RoomStudentItemClick.
        /// </summary>
        private void RoomItemClick(Object sender, AdapterView.ItemClickEventArgs e)
        {
            AndHUD.Shared.Show(this, "Opening Inspection", -1, MaskType.Clear);

            var review = this.previousInspectionListAdapterRoom.GetItemAtPosition(e.Position);

            var thread = new Thread(() =>
            {
                var intent = new Intent();
                intent.PutExtra("reviewId", review.Id.ToString());
                intent.PutExtra("residentialRoomId", this.residentialRoomId);
                intent.PutExtra("studentId", this.studentId);
                intent.PutExtra("studentName", this.studentName);
                intent.SetClass(this, typeof(PreviousInspectionSummary));
                StartActivity(intent);
            });

            thread.Start();
        }

        /// <summary>
        /// Student tab rows: the review comes from the student-only adapter; otherwise the same as
        /// RoomStudentItemClick.
        /// </summary>
        private void StudentItemClick(Object sender, AdapterView.ItemClickEventArgs e)
        {
            AndHUD.Shared.Show(this, "Opening Inspection", -1, MaskType.Clear);

            var review = this.previousInspectionsListAdapterStudent.GetItemAtPosition(e.Position);

            var thread = new Thread(() =>
            {
                var intent = new Intent();
                intent.PutExtra("reviewId", review.Id.ToString());
                intent.PutExtra("residentialRoomId", this.residentialRoomId);
                intent.PutExtra("studentId", this.studentId);
                intent.PutExtra("studentName", this.studentName);
                intent.SetClass(this, typeof(PreviousInspectionSummary));
                StartActivity(intent);
            });

            thread.Start();
        }
    }
}
