/*
 * Shows a read-only summary of one completed inspection, opened from the previous-inspections list
 * with the review id, room id, student id and student name passed as intent extras. OnCreate first
 * looks up the inspection type for the review, because that decides how the review is loaded. It
 * then binds the header, the tab buttons, the notes fields and the two list adapters, in that
 * order. Three tab buttons (charges, condition updates, general notes) switch which panel is
 * visible. Each click handler sets every panel and button explicitly, so the screen never depends
 * on which tab was shown before.
 */
using Android.App;
using Android.OS;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Android.Widget;
using Garlezo.Inspections.Device.UI.Adapters;
using Android.Graphics;
using Android.Views;
using AndroidHUD;
using Environment = System.Environment;
using Android.Content;
using Garlezo.Inspections.Device.Domain.Entities;
using System;
using Android.Content.PM;

namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// SensorLandscape keeps the screen in landscape but lets the sensor flip it between the two
    /// landscape directions.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.SensorLandscape, Theme = "@style/Theme.Generic")]
    public class PreviousInspectionSummary : Activity
    {
        /// <summary>
        /// Both providers are created directly in the constructor and used only during OnCreate.
        /// </summary>
        private readonly IReviewProvider reviewProvider;
        private readonly IRoomProvider roomProvider;

        private ListView chargesListView;
        private ListView conditionsListView;

        private PreviousInspectionListAdapterCharges previousInspectionListAdapterCharges;
        private PreviousInspectionListAdapterConditionChanges previousInspectionListAdapterConditionChanges;

        private TextView studentIdText;
        private TextView studentNameText;
        private TextView reportToStudentText;
        private TextView staffUseText;
        private TextView previousInspectionSpacerText;
        private TextView noChargesText;
        private TextView noConditionsText;

        private Button chargesButton;
        private Button conditionUpdatesButton;
        private Button noteButton;

        private EditText reportToStudentEditText;
        private EditText staffUseEditText;

        /// <summary>
        /// Loaded once in OnCreate before any Bind method runs; BindTextViews, BindEditTexts and
        /// BindCharges all read from it.
        /// </summary>
        private Review review;

        private Guid reviewId;

        private string studentId;
        private string studentName;

        /// <summary>
        /// Falls back to 0 when the caller sent no "residentialRoomId" extra.
        /// </summary>
        private int residentialRoomId;
        /// <summary>
        /// Compared against the PreArrival inspection type to choose how the review is loaded, and
        /// passed on to the charges adapter.
        /// </summary>
        private int inspectionTypeId;

        private CheckBox tenantPresentCheckBox;

        public PreviousInspectionSummary()
        {
            this.reviewProvider = new ReviewProvider();
            this.roomProvider = new RoomProvider();
        }

        /// <summary>
        /// Shows a "Closing Inspection" HUD before leaving; PreviousInspections dismisses it again
        /// in its OnResume.
        /// </summary>
        public override void OnBackPressed()
        {
            AndHUD.Shared.Show(this, "Closing Inspection", -1, MaskType.Clear);
            base.OnBackPressed();
        }

        /// <summary>
        /// The review must be loaded before the Bind calls, since each of them dereferences
        /// this.review.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.CompletedInspectionSummary);

            // Clears the "Opening Inspection" HUD that the list screen shows while it launches
            // this activity.
            AndHUD.Shared.Dismiss(this);

            // Guid.Parse throws if the extra is missing or is not a Guid string; the list screen
            // sends review.Id.ToString().
            this.reviewId = Guid.Parse(Intent.GetStringExtra("reviewId"));
            this.residentialRoomId = Intent.GetIntExtra("residentialRoomId", 0);
            this.studentId = Intent.GetStringExtra("studentId");
            this.studentName = Intent.GetStringExtra("studentName");
            // The type is looked up on its own first, because it decides which of the two review
            // queries runs below.
            this.inspectionTypeId = this.reviewProvider.GetInspectionTypeIdByReviewId(this.reviewId);

            this.tenantPresentCheckBox = (CheckBox)FindViewById(Resource.Id.TenantPresentCheckBox);

            // For a pre-arrival inspection only the review row is loaded, and its room is fetched
            // separately and attached. BindTextViews reads review.Room.Name, so the room must be
            // set before it runs. The tenant checkbox is hidden in this case.
            if (this.inspectionTypeId == (int)Inspection.InspectionTypes.PreArrival)
            {
                this.review = this.reviewProvider.GetReviewOnlyById(this.reviewId);
                this.review.Room = this.roomProvider.GetRoomOnlyById(this.residentialRoomId);

                // Invisible rather than Gone, so the checkbox still takes up its place in the
                // layout.
                this.tenantPresentCheckBox.Visibility = ViewStates.Invisible;
            }
            else
            {
                this.review = this.reviewProvider.GetById(this.reviewId);
            }

            // BindTextViews must run before BindCharges, because BindCharges sets the visibility
            // of noChargesText, which BindTextViews looks up.
            this.BindTextViews();
            this.BindButtons();
            this.BindEditTexts();
            this.BindCharges();
            this.BindConditions();

            // The checkbox only displays the stored TenantPresent value; disabling it stops the
            // user from changing it.
            this.tenantPresentCheckBox.Enabled = false;
            this.tenantPresentCheckBox.Checked = this.review.TenantPresent;
        }

        /// <summary>
        /// Fills the student header and builds the breadcrumb line as "   {room name}  &gt;
        /// Completed Inspection: {inspection name}, {start date}". The date uses ToShortDateString,
        /// so its format follows the device culture. The note labels and the empty-conditions
        /// message start hidden, matching the charges tab that is selected first.
        /// </summary>
        private void BindTextViews()
        {
            this.studentIdText = (TextView)this.FindViewById(Resource.Id.StudentIdText);
            this.studentIdText.Text = this.studentId;

            this.studentNameText = (TextView)this.FindViewById(Resource.Id.StudentNameText);
            this.studentNameText.Text = this.studentName;

            this.reportToStudentText = (TextView)this.FindViewById(Resource.Id.ReportToStudentText);
            this.reportToStudentText.Visibility = ViewStates.Invisible;

            this.staffUseText = (TextView)this.FindViewById(Resource.Id.StaffUseOnlyText);
            this.staffUseText.Visibility = ViewStates.Invisible;

            this.previousInspectionSpacerText = (TextView)this.FindViewById(Resource.Id.PreviousInspectionSpacerText);
            this.previousInspectionSpacerText.Text = string.Format("   {0}  >  Completed Inspection: {1}, {2}",
                                                            this.review.Room.Name,
                                                            this.review.InspectionName,
                                                            this.review.StartDate.ToShortDateString());

            // Its visibility is decided later in BindCharges, once the charges count is known.
            this.noChargesText = (TextView)this.FindViewById(Resource.Id.NoCharges);
            this.noConditionsText = (TextView)FindViewById(Resource.Id.NoConditionChanges);
            this.noConditionsText.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Charges starts as the selected tab: dark grey background (59,59,59) with white text. The
        /// other two buttons get the unselected style, light grey (237,237,237) with dark grey
        /// text. The two-word labels are split over two lines with Environment.NewLine.
        /// </summary>
        private void BindButtons()
        {
            this.chargesButton = (Button)this.FindViewById(Resource.Id.PreviousChargesButton);
            this.chargesButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            this.chargesButton.SetTextColor(Color.Rgb(255, 255, 255));
            this.chargesButton.Gravity = GravityFlags.Left;
            this.chargesButton.Click += this.ChargesButtonClick;

            this.conditionUpdatesButton = (Button)this.FindViewById(Resource.Id.PreviousConditionUpdatesButton);
            this.conditionUpdatesButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.conditionUpdatesButton.Text = "Condition" + Environment.NewLine + "Updates";
            this.conditionUpdatesButton.SetTextColor(Color.Rgb(59, 59, 59));
            this.conditionUpdatesButton.Gravity = GravityFlags.Left;
            this.conditionUpdatesButton.Click += this.ConditionUpdatesButtonClick;

            this.noteButton = (Button)this.FindViewById(Resource.Id.PreviousNoteButton);
            this.noteButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.noteButton.Text = "General" + Environment.NewLine + "Notes";
            this.noteButton.SetTextColor(Color.Rgb(59, 59, 59));
            this.noteButton.Gravity = GravityFlags.Left;
            this.noteButton.Click += this.NoteButtonClick;
        }

        /// <summary>
        /// The fields are filled from the review's SummaryNotes and OperationalNotes but stay
        /// hidden until the notes tab is chosen.
        /// </summary>
        private void BindEditTexts()
        {
            this.reportToStudentEditText = (EditText)this.FindViewById(Resource.Id.ReportToStudentNotes);
            this.reportToStudentEditText.Visibility = ViewStates.Invisible;
            this.reportToStudentEditText.Text = this.review.SummaryNotes;

            this.staffUseEditText = (EditText)this.FindViewById(Resource.Id.StaffUseOnlyNotes);
            this.staffUseEditText.Visibility = ViewStates.Invisible;
            this.staffUseEditText.Text = this.review.OperationalNotes;
        }

        /// <summary>
        /// The charges adapter gets the review, room, inspection and inspection type ids. Its Count
        /// decides whether the "no charges" message shows on first display. The list's own
        /// visibility is left as the layout sets it.
        /// </summary>
        private void BindCharges()
        {
            this.chargesListView = (ListView)this.FindViewById(Resource.Id.PreviousChargesList);
            this.previousInspectionListAdapterCharges = new PreviousInspectionListAdapterCharges(this, reviewId, this.residentialRoomId, this.review.InspectionID, this.inspectionTypeId);
            this.chargesListView.Adapter = this.previousInspectionListAdapterCharges;
            this.noChargesText.Visibility = this.previousInspectionListAdapterCharges.Count == 0
                                         ? ViewStates.Visible
                                         : ViewStates.Invisible;
        }

        /// <summary>
        /// The conditions list starts hidden because charges is the default tab. Its empty message
        /// is handled only when the condition updates tab is clicked.
        /// </summary>
        private void BindConditions()
        {
            this.conditionsListView = (ListView)this.FindViewById(Resource.Id.PreviousConditionUpdatesList);
            this.previousInspectionListAdapterConditionChanges = new PreviousInspectionListAdapterConditionChanges(this, reviewId);
            this.conditionsListView.Adapter = this.previousInspectionListAdapterConditionChanges;
            this.conditionsListView.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Shows the charges list when the adapter has items, otherwise the "no charges" text. It
        /// then hides the conditions and notes panels and restyles the charges button as selected.
        /// </summary>
        private void ChargesButtonClick(Object sender, EventArgs e)
        {
            if (this.previousInspectionListAdapterCharges.Count == 0)
            {
                this.chargesListView.Visibility = ViewStates.Invisible;
                this.noChargesText.Visibility = ViewStates.Visible;
            }
            else
            {
                this.chargesListView.Visibility = ViewStates.Visible;
                this.noChargesText.Visibility = ViewStates.Invisible;
            }
            this.conditionsListView.Visibility = ViewStates.Invisible;
            this.noConditionsText.Visibility = ViewStates.Invisible;
            this.reportToStudentText.Visibility = ViewStates.Invisible;
            this.reportToStudentEditText.Visibility = ViewStates.Invisible;
            this.staffUseText.Visibility = ViewStates.Invisible;
            this.staffUseEditText.Visibility = ViewStates.Invisible;
            this.chargesButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            this.chargesButton.SetTextColor(Color.Rgb(255, 255, 255));
            this.conditionUpdatesButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.conditionUpdatesButton.SetTextColor(Color.Rgb(59, 59, 59));
            this.noteButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.noteButton.SetTextColor(Color.Rgb(59, 59, 59));
        }

        /// <summary>
        /// Same pattern as the charges tab: the condition list or its empty message is chosen by
        /// the adapter's Count, and all other panels are hidden.
        /// </summary>
        private void ConditionUpdatesButtonClick(Object sender, EventArgs e)
        {
            if (this.previousInspectionListAdapterConditionChanges.Count == 0)
            {
                this.conditionsListView.Visibility = ViewStates.Invisible;
                this.noConditionsText.Visibility = ViewStates.Visible;
            }
            else
            {
                this.conditionsListView.Visibility = ViewStates.Visible;
                this.noConditionsText.Visibility = ViewStates.Invisible;
            }
            this.chargesListView.Visibility = ViewStates.Invisible;
            this.noChargesText.Visibility = ViewStates.Invisible;
            this.reportToStudentText.Visibility = ViewStates.Invisible;
            this.reportToStudentEditText.Visibility = ViewStates.Invisible;
            this.staffUseText.Visibility = ViewStates.Invisible;
            this.staffUseEditText.Visibility = ViewStates.Invisible;
            this.chargesButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.chargesButton.SetTextColor(Color.Rgb(59, 59, 59));
            this.conditionUpdatesButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            this.conditionUpdatesButton.SetTextColor(Color.Rgb(255, 255, 255));
            this.noteButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.noteButton.SetTextColor(Color.Rgb(59, 59, 59));
        }

        /// <summary>
        /// The notes tab has no empty check. Both labels and both edit texts are shown even when
        /// the notes are null or empty.
        /// </summary>
        private void NoteButtonClick(Object sender, EventArgs e)
        {
            this.chargesListView.Visibility = ViewStates.Invisible;
            this.noChargesText.Visibility = ViewStates.Invisible;
            this.conditionsListView.Visibility = ViewStates.Invisible;
            this.noConditionsText.Visibility = ViewStates.Invisible;
            this.reportToStudentText.Visibility = ViewStates.Visible;
            this.reportToStudentEditText.Visibility = ViewStates.Visible;
            this.staffUseText.Visibility = ViewStates.Visible;
            this.staffUseEditText.Visibility = ViewStates.Visible;
            this.chargesButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.chargesButton.SetTextColor(Color.Rgb(59, 59, 59));
            this.conditionUpdatesButton.SetBackgroundColor(Color.Rgb(237, 237, 237));
            this.conditionUpdatesButton.SetTextColor(Color.Rgb(59, 59, 59));
            this.noteButton.SetBackgroundColor(Color.Rgb(59, 59, 59));
            this.noteButton.SetTextColor(Color.Rgb(255, 255, 255));
        }
    }
}
