/*
 * Offers three choices once an inspection is left: save it as open with a note, go on to review
 * and complete it, or return to it. OnCreate reads IDs from the Intent, loads the review and room,
 * then binds the header text and the three click handlers. Review and Complete forwards the Intent
 * extras to InspectionReviewReview. Save gathers a note in a dialog, stores it with the review's
 * existing notes and opens Main.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using ZXing;
using ZXing.Mobile;

namespace Garlezo.Inspections.Device.UI
{
    using InspectionType = Garlezo.Inspections.Device.Domain.Enums.InspectionType;
    [Activity(Theme = "@style/Theme.Generic", NoHistory = true, ScreenOrientation = ScreenOrientation.SensorLandscape)]
    public class InspectionSave : Activity
    {
        readonly IReviewProvider reviewProvider;
        readonly IRoomProvider roomProvider;

        TextView saveTextView;
        TextView reviewAndCompleteTextView;
        TextView returnToInspectionTextView;
        TextView studentNameText;
        TextView roomNameText;
        TextView inspectionNameText;
        TextView reviewStartDateText;
        TextView okTextView;
        TextView cancelTextView;

        Review review;
        Guid reviewId;
        int residentialRoomId;
        string studentName;
        string studentId;
        string roomName;
        string academicYear;
        int allocationId;
        Dialog saveAsOpenNotesDialog;
        EditText openNotesEditText;

        int inspectionTypeId;

        public InspectionSave()
        {
            this.reviewProvider = new ReviewProvider();
            this.roomProvider = new RoomProvider();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Clears any shared AndHUD still showing when this screen opens.
            AndHUD.Shared.Dismiss(this);

            SetContentView(Resource.Layout.InspectionSave);

            // Guid.Parse throws if reviewId is missing or malformed; the int extras default to 0.
            reviewId = Guid.Parse(Intent.GetStringExtra("reviewId"));
            residentialRoomId = Intent.GetIntExtra("residentialRoomId", 0);
            studentName = Intent.GetStringExtra("studentName");
            studentId = Intent.GetStringExtra("studentId");
            roomName = Intent.GetStringExtra("roomName");
            academicYear = Intent.GetStringExtra("academicYear");
            allocationId = Intent.GetIntExtra("allocationId", 0);
            inspectionTypeId = Intent.GetIntExtra("inspectionTypeId", 0);

            // Pre-arrival inspections have no tenant, so the header shows "Room" in place of a student
            // name and only the base review and room records are loaded.
            if (inspectionTypeId == (int)InspectionType.PreArrival) {
                review = reviewProvider.GetReviewOnlyById(reviewId);
                review.Room = roomProvider.GetRoomOnlyById(residentialRoomId);
                // studentName is overwritten with "Room" for the header, so
                // ReviewAndCompleteTextViewClick sends roomName instead in this case.
                studentName = "Room";
            }
            else {
                review = reviewProvider.GetById(reviewId);
                review.Room = roomProvider.GetById(residentialRoomId);
            }
            BindTextViews();
        }

        void BindTextViews()
        {
            saveTextView = FindViewById<TextView>(Resource.Id.SaveTextView);
            reviewAndCompleteTextView = FindViewById<TextView>(Resource.Id.ReviewAndCompleteTextView);
            returnToInspectionTextView = FindViewById<TextView>(Resource.Id.ReturnToInspectionTextView);
            studentNameText = FindViewById<TextView>(Resource.Id.StudentNameText);
            roomNameText = FindViewById<TextView>(Resource.Id.RoomNameText);
            inspectionNameText = FindViewById<TextView>(Resource.Id.InspectionNameText);
            reviewStartDateText = FindViewById<TextView>(Resource.Id.ReviewStartDateText);

            saveTextView.Click += this.SaveTextViewClick;
            reviewAndCompleteTextView.Click += this.ReviewAndCompleteTextViewClick;
            returnToInspectionTextView.Click += this.ReturnToInspectionTextViewClick;

            studentNameText.Text = studentName;
            // The leading " - " separates the value from the text beside it; for example, room B12
            // shows " - B12".
            roomNameText.Text = $" - {review.Room.Name}";
            inspectionNameText.Text = review.InspectionName;
            reviewStartDateText.Text = $" - {review.StartDate.ToShortDateString()}";

        }

        /// <summary>
        /// The HUD is shown after OnBackPressed has been called; clearing it is left to the screen
        /// that appears next.
        /// </summary>
        private void ReturnToInspectionTextViewClick(object sender, EventArgs e)
        {
            this.OnBackPressed();

            AndHUD.Shared.Show(this, "Returning to Inspection", -1, MaskType.Clear);
        }

        private void ReviewAndCompleteTextViewClick(object sender, EventArgs e)
        {
            var intent = new Intent();
            // reviewId is sent as a string because InspectionReviewReview reads it with
            // GetStringExtra and Guid.Parse; residentialRoomId, studentId, allocationId and
            // inspectionTypeId use the key names it reads.
            intent.PutExtra("reviewId", Convert.ToString(this.reviewId));
            intent.PutExtra("residentialRoomId", this.residentialRoomId);
            intent.PutExtra("studentId", this.studentId);
            // For pre-arrival inspections studentName holds "Room", so the room name is sent
            // instead and becomes the name on the review screen.
            intent.PutExtra("studentName", inspectionTypeId == (int)InspectionType.PreArrival ? this.roomName : studentName);
            intent.PutExtra("roomName", this.roomName);
            intent.PutExtra("academicYear", this.academicYear);
            intent.PutExtra("allocationId", this.allocationId);
            intent.PutExtra("inspectionTypeId", this.inspectionTypeId);
            intent.SetFlags(ActivityFlags.NewTask);
            intent.SetClass(this, typeof(InspectionReviewReview));
            this.StartActivity(intent);

            this.RunOnUiThread(() => OverridePendingTransition(Resource.Animation.animation_enter, Resource.Animation.animation_leave));
        }

        void OkTextViewClick(object sender, EventArgs e)
        {
            this.saveAsOpenNotesDialog.Dismiss();

            AndHUD.Shared.Show(this, "Saving Inspection", -1, MaskType.Clear);

            // The typed note is appended to the existing operational notes on a new line. For
            // example, "Leak noted" plus "Call back" becomes "Leak noted", a newline, then "Call
            // back". With no existing notes only the typed text is sent, and summary notes pass
            // through unchanged.
            reviewProvider.SaveNotesWithReviewSync(review.Id
                                                   , !string.IsNullOrEmpty(this.review.OperationalNotes)
                                                   ? this.review.OperationalNotes + System.Environment.NewLine + openNotesEditText.Text
                                                   : openNotesEditText.Text
                                                   , this.review.SummaryNotes
                                                  );

            // Main opens as a new task only after the save call returns.
            var intent = new Intent();
            intent.SetFlags(ActivityFlags.NewTask);
            intent.SetClass(this, typeof(Main));
            this.StartActivity(intent);
        }

        /// <summary>
        /// Each tap builds a new dialog, and openNotesEditText is reassigned to that dialog's
        /// field, which OkTextViewClick reads.
        /// </summary>
        void SaveTextViewClick(object sender, EventArgs e)
        {
            this.saveAsOpenNotesDialog = new Dialog(this);
            // Must come before SetContentView, because Android rejects window features requested
            // after content has been added.
            this.saveAsOpenNotesDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            this.saveAsOpenNotesDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            this.saveAsOpenNotesDialog.SetContentView(Resource.Layout.SaveOpenNotes);
            this.saveAsOpenNotesDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            okTextView = this.saveAsOpenNotesDialog.FindViewById<TextView>(Resource.Id.OkTextView);
            okTextView.Click += this.OkTextViewClick;

            cancelTextView = this.saveAsOpenNotesDialog.FindViewById<TextView>(Resource.Id.CancelTextView);
            cancelTextView.Click += this.CancelTextViewClick;

            openNotesEditText = saveAsOpenNotesDialog.FindViewById<EditText>(Resource.Id.OpenNotesEditText);

            this.saveAsOpenNotesDialog.Show();
        }

        /// <summary>
        /// Only closes the dialog; nothing is saved and this screen stays open.
        /// </summary>
        void CancelTextViewClick(object sender, EventArgs e)
        {
            this.saveAsOpenNotesDialog.Dismiss();
        }
    }
}
