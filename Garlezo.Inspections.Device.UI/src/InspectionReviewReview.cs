/*
 * Shows the final review of an inspection before it is marked complete. OnCreate reads IDs from
 * the Intent, loads the review and its room through the providers, and only then binds the views,
 * because the header, notes and charge adapter all read the loaded Review. Three buttons act as
 * tabs over one screen area: each shows its own panel (charges, condition changes, or the two note
 * fields) and hides the others. Ticking the tenant checkbox opens a signature dialog, and its
 * SignatureData is read later when the user confirms completion. Confirming saves on a background
 * thread and returns to Main.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.UI.Adapters;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using ZXing;
using ZXing.Mobile;

namespace Garlezo.Inspections.Device.UI
{
    using InspectionType = Garlezo.Inspections.Device.Domain.Enums.InspectionType;
    /// <summary>
    /// NoHistory keeps this activity off the back stack once the user leaves it, so there is
    /// nothing to return to after completion opens Main.
    /// </summary>
    [Activity(Theme = "@style/Theme.Generic", NoHistory = true, ScreenOrientation = ScreenOrientation.SensorLandscape)]
    public class InspectionReviewReview : Activity
    {
        /// <summary>
        /// Android creates activities through the parameterless constructor, so the providers are
        /// built there; the view and data fields below stay null until OnCreate and its Bind
        /// methods assign them.
        /// </summary>
        private readonly IConditionProvider conditionProvider;
        private readonly IReviewProvider reviewProvider;
        private readonly IRoomProvider roomProvider;
        private readonly IInspectionProvider inspectionProvider;
        private readonly IErrorProvider errorProvider;
        private readonly IConfigurationProvider configurationProvider;
        TextView studentIdText;
        TextView studentNameText;
        TextView reportToStudentText;
        TextView staffUseText;
        TextView reviewInspectionSpacerText;
        TextView noChargesText;
        TextView noConditionsText;
        TextView completeText;
        TextView yesDialogText;
        TextView saveDialogText;
        TextView cancelDialogText;
        TextView noDialogText;
        Button chargesButton;
        Button conditionUpdatesButton;
        Button noteButton;
        EditText reportToStudentEditText;
        EditText staffUseEditText;
        ListView chargesListView;
        ListView conditionsListView;
        InspectionReviewListAdapterCharges inspectionReviewListAdapterCharges;
        InspectionReviewListAdapterConditionChanges inspectionReviewListAdapterConditionChanges;
        Dialog completeDialog;
        Dialog signatureDialog;
        CheckBox tenantPresentCheckbox;
        /// <summary>
        /// Loaded in OnCreate. Room is fetched separately from roomProvider and attached to it.
        /// </summary>
        Review review;
        Guid reviewId;
        int residentialRoomId;
        string studentId;
        string studentName;
        int allocationId;
        /// <summary>
        /// signatureView and signatureData are replaced each time the tenant checkbox is ticked.
        /// signatureData stays set after Save and is cleared by Cancel, and YesDialogTextClick
        /// turns it into a string only when it is not null.
        /// </summary>
        CaptureSignatureView signatureView;
        SignatureData signatureData;
        /// <summary>
        /// Falls back to 0 when the extra is missing. It is compared with InspectionType values to
        /// choose the pre-arrival load path and interim auto-completion.
        /// </summary>
        int inspectionTypeId;

        public InspectionReviewReview()
        {
            this.conditionProvider = new ConditionProvider();
            this.reviewProvider = new ReviewProvider();
            this.roomProvider = new RoomProvider();
            this.inspectionProvider = new InspectionProvider();
            this.errorProvider = new ErrorProvider();
            this.configurationProvider = new ConfigurationProvider();
        }

        /// <summary>
        /// Shows the progress HUD before the base call leaves this screen.
        /// </summary>
        public override void OnBackPressed()
        {
            AndHUD.Shared.Show(this, "Returning to Inspection", -1, MaskType.Clear);
            base.OnBackPressed();
        }

        protected override void OnResume()
        {
            // Clears any shared AndHUD still showing whenever this activity comes back to the
            // foreground.
            AndHUD.Shared.Dismiss(this);
            base.OnResume();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Guid.Parse throws if the reviewId extra is missing or is not a GUID, so callers must
            // send it as a string; the int extras default to 0.
            reviewId = Guid.Parse(Intent.GetStringExtra("reviewId"));
            residentialRoomId = Intent.GetIntExtra("residentialRoomId", 0);
            studentId = Intent.GetStringExtra("studentId");
            studentName = Intent.GetStringExtra("studentName");
            allocationId = Intent.GetIntExtra("allocationId", 0);
            inspectionTypeId = Intent.GetIntExtra("inspectionTypeId", 0);

            SetContentView(Resource.Layout.InspectionReviewReview);

            AndHUD.Shared.Dismiss(this);

            tenantPresentCheckbox = FindViewById<CheckBox>(Resource.Id.TenantPresentCheckbox);

            // Pre-arrival inspections load only the review and room records, without their related
            // data. The tenant checkbox is hidden because there is no tenant to sign.
            if (inspectionTypeId == (int)InspectionType.PreArrival)
            {
                review = reviewProvider.GetReviewOnlyById(reviewId);
                review.Room = roomProvider.GetRoomOnlyById(residentialRoomId);

                // Invisible keeps the checkbox's space in the layout, and its Click handler below
                // is still attached.
                tenantPresentCheckbox.Visibility = ViewStates.Invisible;
            }
            else
            {
                review = reviewProvider.GetById(reviewId);
                review.Room = roomProvider.GetById(residentialRoomId);
            }

            // The Bind steps run only after review and review.Room are set, because they read the
            // room name, notes and InspectionID.
            BindTextViews();

            // Click fires after the checked state has toggled, so DisplaySignatureDialog sees the
            // new state and opens only when the box becomes checked.
            tenantPresentCheckbox.Click += (a, b) =>
                                           {
                                               this.DisplaySignatureDialog();
                                           };

            BindButtons();
            BindEditTexts();
            BindCharges();
            BindConditions();
        }

        void BindTextViews()
        {
            studentIdText = FindViewById<TextView>(Resource.Id.StudentIdText);
            studentIdText.Text = this.studentId;

            studentNameText = FindViewById<TextView>(Resource.Id.StudentNameText);
            studentNameText.Text = this.studentName;

            reportToStudentText = FindViewById<TextView>(Resource.Id.ReportToStudentText);
            // The note labels and edits start hidden because the charges tab is the default;
            // NoteButtonClick shows them.
            reportToStudentText.Visibility = ViewStates.Invisible;

            staffUseText = FindViewById<TextView>(Resource.Id.StaffUseText);
            staffUseText.Visibility = ViewStates.Invisible;

            reviewInspectionSpacerText = FindViewById<TextView>(Resource.Id.ReviewInspectionSpacerText);
            // Builds the breadcrumb from the room name, inspection name and start date, the date
            // in the current culture's short form. For example, room B12 with inspection Move Out
            // gives "   B12  >  Review Inspection: Move Out, " followed by the date.
            reviewInspectionSpacerText.Text = string.Format("   {0}  >  Review Inspection: {1}, {2}"
                                                            , this.review.Room.Name
                                                            , this.review.InspectionName
                                                            , this.review.StartDate.ToShortDateString());

            // Its visibility is set in BindCharges once the charge count is known.
            noChargesText = FindViewById<TextView>(Resource.Id.NoChargesText);

            noConditionsText = FindViewById<TextView>(Resource.Id.NoConditionsText);
            noConditionsText.Visibility = ViewStates.Invisible;

            completeText = FindViewById<TextView>(Resource.Id.CompleteText);
            // Each tap builds and shows a new confirmation dialog.
            completeText.Click += (a, b) =>
                                  {
                                      this.CompleteTextClick();
                                  };
        }

        void BindButtons()
        {
            chargesButton = FindViewById<Button>(Resource.Id.ChargesButton);
            // A dark background with white text marks the selected tab. Charges starts selected,
            // and the other two buttons start in the light unselected style that the click
            // handlers also use.
            chargesButton.SetBackgroundColor(Android.Graphics.Color.Rgb(59, 59, 59));
            chargesButton.SetTextColor(Android.Graphics.Color.Rgb(255, 255, 255));
            chargesButton.Gravity = GravityFlags.Left;
            chargesButton.Click += this.ChargesButtonClick;

            conditionUpdatesButton = FindViewById<Button>(Resource.Id.ConditionUpdatesButton);
            conditionUpdatesButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237));
            // The line break wraps the label onto two lines.
            conditionUpdatesButton.Text = ("Condition" + System.Environment.NewLine + "Updates");
            conditionUpdatesButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59));
            conditionUpdatesButton.Gravity = GravityFlags.Left;
            conditionUpdatesButton.Click += this.ConditionUpdatesButtonClick;

            noteButton = FindViewById<Button>(Resource.Id.NoteButton);
            noteButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237));
            noteButton.Text = ("General" + System.Environment.NewLine + "Notes");
            noteButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59));
            noteButton.Gravity = GravityFlags.Left;
            noteButton.Click += this.NoteButtonClick;
        }

        void BindEditTexts()
        {
            reportToStudentEditText = FindViewById<EditText>(Resource.Id.ReportToStudentEditText);
            reportToStudentEditText.Visibility = ViewStates.Invisible;
            // Filled from the loaded review, so the stored notes appear when the notes tab opens.
            reportToStudentEditText.Text = this.review.SummaryNotes;

            staffUseEditText = FindViewById<EditText>(Resource.Id.StaffUseEditText);
            staffUseEditText.Visibility = ViewStates.Invisible;
            staffUseEditText.Text = this.review.OperationalNotes;
        }

        void BindCharges()
        {
            chargesListView = FindViewById<ListView>(Resource.Id.ChargesListView);
            // Count is read straight after the adapter is built to decide whether the
            // empty-charges message shows.
            inspectionReviewListAdapterCharges = new InspectionReviewListAdapterCharges(this, reviewId, residentialRoomId, review.InspectionID, inspectionTypeId);
            chargesListView.Adapter = inspectionReviewListAdapterCharges;

            noChargesText.Visibility = inspectionReviewListAdapterCharges.Count == 0 ? ViewStates.Visible : ViewStates.Invisible;
        }

        void BindConditions()
        {
            conditionsListView = FindViewById<ListView>(Resource.Id.ConditionsListView);
            inspectionReviewListAdapterConditionChanges = new InspectionReviewListAdapterConditionChanges(this, reviewId);
            conditionsListView.Adapter = inspectionReviewListAdapterConditionChanges;

            // The list starts hidden because charges is the default tab; noConditionsText also
            // stays hidden until the conditions tab is chosen.
            conditionsListView.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Switches to the charges tab. It shows the list when there are rows, or the empty message
        /// when Count is 0, hides every other panel, and restyles all three buttons so only this
        /// one looks selected.
        /// </summary>
        private void ChargesButtonClick(object sender, EventArgs e)
        {
            if (inspectionReviewListAdapterCharges.Count == 0) {
                chargesListView.Visibility = ViewStates.Invisible;
                noChargesText.Visibility = ViewStates.Visible;
            }
            else {
                chargesListView.Visibility = ViewStates.Visible;
                noChargesText.Visibility = ViewStates.Invisible;
            }
            conditionsListView.Visibility = ViewStates.Invisible;
            noConditionsText.Visibility = ViewStates.Invisible;

            reportToStudentText.Visibility = ViewStates.Invisible;
            reportToStudentEditText.Visibility = ViewStates.Invisible;
            staffUseText.Visibility = ViewStates.Invisible;
            staffUseEditText.Visibility = ViewStates.Invisible;

            chargesButton.SetBackgroundColor(Android.Graphics.Color.Rgb(59, 59, 59));
            chargesButton.SetTextColor(Android.Graphics.Color.Rgb(255, 255, 255));
            conditionUpdatesButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237));
            conditionUpdatesButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59));
            noteButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237));
            noteButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59));
        }

        private void ConditionUpdatesButtonClick(object sender, EventArgs e)
        {
            // Count is read on each tap rather than cached; otherwise this follows the same
            // pattern as ChargesButtonClick.
            if (inspectionReviewListAdapterConditionChanges.Count == 0)
            {
                conditionsListView.Visibility = ViewStates.Invisible;
                noConditionsText.Visibility = ViewStates.Visible;
            }
            else
            {
                conditionsListView.Visibility = ViewStates.Visible;
                noConditionsText.Visibility = ViewStates.Invisible;
            }
            chargesListView.Visibility = ViewStates.Invisible;
            noChargesText.Visibility = ViewStates.Invisible;

            reportToStudentText.Visibility = ViewStates.Invisible;
            reportToStudentEditText.Visibility = ViewStates.Invisible;
            staffUseText.Visibility = ViewStates.Invisible;
            staffUseEditText.Visibility = ViewStates.Invisible;

            chargesButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237));
            chargesButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59));
            conditionUpdatesButton.SetBackgroundColor(Android.Graphics.Color.Rgb(59, 59, 59));
            conditionUpdatesButton.SetTextColor(Android.Graphics.Color.Rgb(255, 255, 255));
            noteButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237));
            noteButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59));
        }

        /// <summary>
        /// The notes tab has no empty case: both labels and both edits are always shown, and both
        /// lists and their empty messages are hidden.
        /// </summary>
        private void NoteButtonClick(object sender, EventArgs e)
        {
            chargesListView.Visibility = ViewStates.Invisible;
            noChargesText.Visibility = ViewStates.Invisible;
            conditionsListView.Visibility = ViewStates.Invisible;
            noConditionsText.Visibility = ViewStates.Invisible;

            reportToStudentText.Visibility = ViewStates.Visible;
            reportToStudentEditText.Visibility = ViewStates.Visible;
            staffUseText.Visibility = ViewStates.Visible;
            staffUseEditText.Visibility = ViewStates.Visible;

            chargesButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237));
            chargesButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59));
            conditionUpdatesButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237));
            conditionUpdatesButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59));
            noteButton.SetBackgroundColor(Android.Graphics.Color.Rgb(59, 59, 59));
            noteButton.SetTextColor(Android.Graphics.Color.Rgb(255, 255, 255));
        }

        void CompleteTextClick()
        {
            this.completeDialog = new Dialog(this);
            // RequestFeature must come before SetContentView, because Android rejects window
            // features requested after content has been added.
            this.completeDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            this.completeDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            this.completeDialog.SetContentView(Resource.Layout.CompleteInspection);
            // A transparent window background means only the layout's own drawing shows.
            this.completeDialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent));

            yesDialogText = this.completeDialog.FindViewById<TextView>(Resource.Id.YesDialogText);
            yesDialogText.Click += this.YesDialogTextClick;

            noDialogText = this.completeDialog.FindViewById<TextView>(Resource.Id.NoDialogText);
            noDialogText.Click += this.NoDialogTextClick;

            completeDialog.Show();
            this.RunOnUiThread(() => OverridePendingTransition(Resource.Animation.popup_show, Resource.Animation.popup_hide));
        }

        void DisplaySignatureDialog()
        {
            // Unticking also raises Click. Returning here leaves any earlier signatureData in
            // place, but YesDialogTextClick stores a signature only while the box is checked.
            if (!tenantPresentCheckbox.Checked) {
                return;
            }

            // A fresh SignatureData on every tick, shared with the capture view, so ticking again
            // discards any earlier signature.
            this.signatureData = new SignatureData();

            this.signatureView = new CaptureSignatureView(this, this.signatureData);

            this.signatureDialog = new Dialog(this);
            this.signatureDialog.SetTitle("Tenant Signature");
            this.signatureDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            this.signatureDialog.SetContentView(Resource.Layout.SignatureCapture);

            var signatureLayout = this.signatureDialog.FindViewById<LinearLayout>(Resource.Id.SignatureLayout);
            // The capture view is created in code and added to the layout's container.
            signatureLayout.AddView(this.signatureView);

            saveDialogText = this.signatureDialog.FindViewById<TextView>(Resource.Id.SaveDialogText);
            saveDialogText.Click += this.SaveDialogTextClick;

            cancelDialogText = this.signatureDialog.FindViewById<TextView>(Resource.Id.CancelDialogText);
            cancelDialogText.Click += this.CancelDialogTextClick;

            this.signatureDialog.Show();
            this.RunOnUiThread(() => OverridePendingTransition(Resource.Animation.popup_show, Resource.Animation.popup_hide));
        }

        void YesDialogTextClick(object sender, EventArgs e)
        {
            this.completeDialog.Dismiss();
            AndHUD.Shared.Show(this, "Saving Inspection", -1, MaskType.Clear);

            // Taken here on the UI thread before the worker starts. It stays null when no
            // signature dialog was opened or it was cancelled.
            string signature = null;

            if (signatureData != null) {
                signature = signatureData.GetSignatureAsString();
            }

            // The tenant-present, completion and condition-persistence writes run on a background
            // thread in this order. Nothing waits for them, so the auto-completion, to-do update
            // and navigation below can run before they finish.
            var thd = new System.Threading.Thread(() =>
                                                  {
                                                      if (tenantPresentCheckbox.Checked) {
                                                          reviewProvider.SetAsTenantPresent(reviewId, signature);
                                                      }
                                                      reviewProvider.SetAsCompleted(reviewId, allocationId, review.InspectionID, true, "");
                                                      conditionProvider.PersistConditionData(reviewId, residentialRoomId);
                                                  });
            thd.Start();

            // The setting is compared in lower case, so "True" or "TRUE" enables it and any other
            // text, such as "1", does not. It applies only to interim inspections.
            if (inspectionTypeId == (int)InspectionType.Interim && configurationProvider.GetConfiguration("AutoCompleteInterimInspections", null).ToLower() == "true") {
                this.AutoCompleteInterimInspections();
            }

            // After auto-completion, whose query takes only to-dos that are not open, so not this one.
            reviewProvider.SetToDoAsCompleted(review.Id);

            // Main opens as a new task; with NoHistory set, this activity is not kept to come back
            // to.
            var intent = new Intent();
            intent.AddFlags(ActivityFlags.NewTask);
            intent.SetClass(this, typeof(Main));
            this.StartActivity(intent);
        }

        void NoDialogTextClick(object sender, EventArgs e)
        {
            completeDialog.Dismiss();
        }

        void SaveDialogTextClick(object sender, EventArgs e)
        {
            // An empty signature keeps the dialog open. Otherwise the data is kept for
            // YesDialogTextClick and only the view reference is dropped.
            if (signatureData.Length == 0) {
                return;
            }

            signatureDialog.Dismiss();
            signatureView = null;
        }

        /// <summary>
        /// Cancel discards the signature but leaves the checkbox ticked, so completion still calls
        /// SetAsTenantPresent, with a null signature.
        /// </summary>
        void CancelDialogTextClick(object sender, EventArgs e)
        {
            signatureDialog.Dismiss();
            signatureData = null;
            signatureView = null;
        }

        /// <summary>
        /// Fetches the to-dos for the same allocation and, if there are any, passes them to
        /// SetupAndCompletePendingReview with the user ID and local time. Any exception is caught,
        /// shown for three seconds, written to the error store and logged, so YesDialogTextClick
        /// still marks the to-do complete and opens Main.
        /// </summary>
        private void AutoCompleteInterimInspections()
        {
            try {
                List<InspectionToDo> inspectionToDos = inspectionProvider.GetInspectionToDoByAllocationId(allocationId);

                if (inspectionToDos.Count > 0) {
                    var preferences = PreferenceManager.GetDefaultSharedPreferences(this.ApplicationContext);
                    // UserId is stored as a string preference. Convert.ToInt32 gives 0 when it is
                    // null and throws FormatException for non-numeric text, which the catch below
                    // handles.
                    int userId = Convert.ToInt32(preferences.GetString("UserId", null));

                    reviewProvider.SetupAndCompletePendingReview(inspectionToDos, userId, System.DateTime.Now);
                }
            } catch (Exception ex) {
                AndHUD.Shared.ShowError(this, "Error while autocompleting previous inspection", MaskType.Black, TimeSpan.FromSeconds(3));
                errorProvider.WriteErrorToDB(ex);

                Log.Error(Main.ApplicationName, "Exception: " + ex.Message
                          + " : " + ex.InnerException
                          + " : " + ex.StackTrace);
            }
        }
    }
}
