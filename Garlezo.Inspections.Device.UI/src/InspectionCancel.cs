/*
 * Shows a summary of an inspection and asks the user whether to cancel it. OnCreate reads the
 * review id, room id, student name and inspection type from the intent, loads the review, attaches
 * its room, then fills in the labels. Cancel opens a Yes/No dialog. Yes clears the review through
 * the review provider and starts Main in a new task, and No only closes the dialog. Continue and
 * Back both show the "Returning to Inspection" overlay before going back.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using System;


namespace Garlezo.Inspections.Device.UI
{
    [Activity(Theme = "@style/Theme.Generic",
  ScreenOrientation = ScreenOrientation.SensorLandscape)]
    public class InspectionCancel : Activity
    {
        /// <summary>
        /// Created in the constructor and used to load the review and room and to clear the review.
        /// </summary>
        readonly IReviewProvider reviewProvider;
        readonly IRoomProvider roomProvider;

        ///========================================================================
        #region [ Session Data ]
        //========================================================================
        Review review;
        Guid reviewId;
        int residentialRoomId;
        string studentName;
        /// <summary>
        /// Holds the dialog from the latest Cancel tap, which the Yes and No handlers dismiss.
        /// </summary>
        Dialog cancelConfirmationDialog;
        /// <summary>
        /// Compared with the PreArrival inspection type to choose how the review and room are
        /// loaded. It defaults to 0 when the extra is absent.
        /// </summary>
        int inspectionTypeId;
        #endregion

        ///========================================================================
        #region [ TextView ]
        //========================================================================
        TextView studentNameText;
        TextView roomNameText;
        TextView inspectionNameText;
        TextView reviewStartDateText;

        TextView cancelThisInspectionText;
        TextView continueInspectionText;
        TextView yesDialogText;
        TextView noDialogText;
        #endregion

        public InspectionCancel()
        {
            reviewProvider = new ReviewProvider();
            roomProvider = new RoomProvider();
        }

        public override void OnBackPressed()
        {
            AndHUD.Shared.Show(this, "Returning to Inspection");
            base.OnBackPressed();
        }

        #region [ UI ]

        #region [ Events ]
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The layout is set before BindTextViews looks up its views.
            SetContentView(Resource.Layout.InspectionCancel);

            // Clears any progress overlay still showing once the screen has a layout.
            AndHUD.Shared.Dismiss(this);

            // Guid.Parse throws if the reviewId extra is missing or malformed.
            reviewId = Guid.Parse(Intent.GetStringExtra("reviewId"));
            residentialRoomId = Intent.GetIntExtra("residentialRoomId", 0);
            studentName = Intent.GetStringExtra("studentName");
            inspectionTypeId = Intent.GetIntExtra("inspectionTypeId", 0);

            /// Get Review first then Room
            if(inspectionTypeId == (int)Inspection.InspectionTypes.PreArrival)
            {
                // PreArrival inspections load through the "Only" getters and other types through
                // GetById. Either way the room ends up on review.Room.
                review = reviewProvider.GetReviewOnlyById(reviewId);
                review.Room = roomProvider.GetRoomOnlyById(residentialRoomId);
            }
            else
            {
                review = reviewProvider.GetById(reviewId);
                review.Room = roomProvider.GetById(residentialRoomId);
            }

            // Must come after loading, because the labels read review.Room.Name, InspectionName
            // and StartDate.
            BindTextViews();
        }

        /// <summary> Get TextViews </summary>
        private void BindTextViews()
        {
            studentNameText = (TextView)FindViewById(Resource.Id.studentNameText);
            roomNameText = (TextView)FindViewById(Resource.Id.roomNameText);
            inspectionNameText = (TextView)FindViewById(Resource.Id.inspectionNameText);
            reviewStartDateText = (TextView)FindViewById(Resource.Id.reviewStartDateText);
            cancelThisInspectionText = (TextView)FindViewById(Resource.Id.cancelThisInspectionText);
            cancelThisInspectionText.Click += CancelThisInspectionTextClick;
            continueInspectionText = (TextView)FindViewById(Resource.Id.continueInspectionText);
            continueInspectionText.Click += ContinueInspectionTextClick;

            studentNameText.Text = studentName;
            // The room name and date are prefixed with " - " so they read on from the labels
            // beside them.
            roomNameText.Text = string.Format(" - {0}", review.Room.Name);
            inspectionNameText.Text = review.InspectionName;
            // ToShortDateString formats with the device's current culture.
            reviewStartDateText.Text = string.Format(" - {0}", review.StartDate.ToShortDateString()); 
        }

        /// <summary> COntinue Inspection Text Click Event </summary>
        private void ContinueInspectionTextClick(object sender, EventArgs e)
        {
            // Calls this class's OnBackPressed, so continuing shows the same overlay as pressing
            // Back.
            OnBackPressed();
        }

        /// <summary> Cancel this inspection Text Click Event </summary>
        private void CancelThisInspectionTextClick(object sender, EventArgs e)
        {
            // A new confirmation dialog is built on every tap, and the field then points at it.
            cancelConfirmationDialog = new Dialog(this);
            cancelConfirmationDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            cancelConfirmationDialog.Window.SetFlags(WindowManagerFlags.LayoutInScreen, WindowManagerFlags.LayoutInScreen);
            cancelConfirmationDialog.SetContentView(Resource.Layout.CancelInspectionConfirmation);
            cancelConfirmationDialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
            yesDialogText = (TextView)cancelConfirmationDialog.FindViewById(Resource.Id.yesDialogText);
            yesDialogText.Click += YesDialogTextClick;
            noDialogText = (TextView)cancelConfirmationDialog.FindViewById(Resource.Id.noDialogText);
            noDialogText.Click += NoDialogTextClick;

            // The fade transition is requested after the dialog is shown.
            cancelConfirmationDialog.Show();

            RunOnUiThread(() => OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.fade_out));
        }

        /// <summary> Yes Dialog Text Click Event </summary>
        private void YesDialogTextClick(object sender, EventArgs e)
        {
            // The dialog is closed and the overlay shown before the clear runs on the UI thread.
            cancelConfirmationDialog.Dismiss();
            AndHUD.Shared.Show(this, "Cancelling Inspection");

            // The review is cleared before Main starts, so Main loads without it.
            reviewProvider.ClearReview(reviewId);
            
            Intent intent = new Intent();
            // NewTask starts Main as the root of a new task.
            intent.AddFlags(ActivityFlags.NewTask);
            intent.SetClass(this, typeof(Main));
            this.StartActivity(intent);
        }

        /// <summary> No Dialog Text Click Event </summary>
        private void NoDialogTextClick(object sender, EventArgs e)
        {
            // Only closes the dialog and leaves the review untouched.
            cancelConfirmationDialog.Dismiss();
        }
        #endregion

        #endregion
    }
}
