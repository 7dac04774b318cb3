/*
 * Activity that reviews one inspection for a residential room. A column of buttons switches the
 * main area between the room's item list, the item list for a chosen communal room, and two note
 * boxes. OnCreate reads ids from the launching intent and loads the inspection and its review,
 * using the lighter "only" loads for pre-arrival inspections. It then binds buttons, text views,
 * lists and edit texts in that order, because the binders read review, inspection and
 * communalRooms. selectedButtonId tracks the highlighted button by view id, so each handler can
 * restore the previous button's colours. OnResume reloads the review and refreshes lists and notes
 * when the user comes back from the activities started by the inspect button or the
 * previous-inspections link.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidHUD;

using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.UI.Adapters;

using System;
using System.Collections.ObjectModel;
using System.Threading;

using Activity = Android.App.Activity;
using Convert = System.Convert;

namespace Garlezo.Inspections.Device.UI
{
  [Activity(Theme = "@style/Theme.Generic", ScreenOrientation = ScreenOrientation.Landscape)]
	public class InspectionReviewStatic : Activity
	{
		private readonly ICommunalRoomProvider communalRoomProvider;
		private readonly IInspectionProvider inspectionProvider;
		private readonly IReviewProvider reviewProvider;
		private readonly IRoomProvider roomProvider;
		
		Button studentRoomButton;
		Button noteButton;
		Button inspectButton;
		
		TextView studentIdText;
		TextView studentNameText;
		TextView reportToStudentText;
		TextView staffUseText;
		TextView previousInspectionsText;
		
		InspectionReviewListAdapterResidentialRoom residentialRoomListAdapter;
		InspectionReviewListAdapterCommunalRoom    communalRoomListAdapter;
		
		ListView residentialRoomListView;
		ListView communalRoomListView;
		
		EditText reportToStudentEditText;
		EditText staffUseEditText;
		
		/// <summary>
		/// Reloaded in OnResume, so it reflects whatever the edit activity saved before this
		/// activity came back to the front.
		/// </summary>
		private Review review;
		private Guid reviewId;
		private int residentialRoomId;
		private string studentId;
		private string studentName;
		private string academicYear;
		private int academicYearId;
		private int allocationId;
		private int inspectionId;
		/// <summary>
		/// View id of the highlighted button: the residential room id, a communal room id, or
		/// int.MaxValue for the notes button.
		/// </summary>
		private int selectedButtonId;
		/// <summary>
		/// Re-entry flag for CommunalRoomButtonClick; it is set and cleared within one synchronous
		/// call.
		/// </summary>
		private bool alreadyServicingButtonPress;
		private Inspection inspection;
		/// <summary>
		/// Loaded once in OnCreate; the buttons are not rebuilt on resume, so the column reflects
		/// the rooms found at creation.
		/// </summary>
		private Collection<CommunalRoom> communalRooms;

		public InspectionReviewStatic()
		{
			communalRoomProvider = new CommunalRoomProvider();
			inspectionProvider   = new InspectionProvider();
			reviewProvider       = new ReviewProvider();
			roomProvider         = new RoomProvider();
		}

		/// <summary>
		/// Base is not called, so back starts Main in a new task with the inspection type, rather
		/// than only finishing this activity.
		/// </summary>
		public override void OnBackPressed()
		{
			AndHUD.Shared.Show(this, "Closing Inspection", -1, MaskType.Clear);

			Android.Content.Intent intent = new Android.Content.Intent();

			intent.AddFlags(Android.Content.ActivityFlags.NewTask);
			intent.SetClass(this, typeof(Main));
			intent.PutExtra("inspectionTypeId", inspection.InspectionType.Id);

			this.StartActivity(intent);
		}
		
		protected override void OnResume()
		{
			base.OnResume();

			// Dismisses any HUD shown by the inspect button, the previous-inspections link or a
			// back press once this activity returns to the front.
			AndHUD.Shared.Dismiss(this);

			// Both adapters are told their data changed, so the lists show item results saved
			// elsewhere; the communal adapter exists only after a communal button has been
			// pressed.
			residentialRoomListAdapter.NotifyDataSetInvalidated();
			residentialRoomListAdapter.NotifyDataSetChanged();
			
			if(communalRoomListAdapter != null)
			{
			  communalRoomListAdapter.NotifyDataSetInvalidated();
			  communalRoomListAdapter.NotifyDataSetChanged();
			}
			
			reportToStudentEditText.Invalidate();
			staffUseEditText.Invalidate();
			
			// Mirrors OnCreate: pre-arrival uses the lighter review and room loads, and the note
			// boxes are then refilled from the freshly loaded review.
			if(inspection.InspectionType.Id == (int)Inspection.InspectionTypes.PreArrival)
			{
			  review = reviewProvider.GetReviewOnlyById(reviewId);
			  review.Room = roomProvider.GetRoomOnlyById(residentialRoomId);
			}
			else
			{
			  review = reviewProvider.GetById(reviewId);
			  review.Room = roomProvider.GetById(residentialRoomId);
			}			
			
			reportToStudentEditText.Text = review.SummaryNotes;
			staffUseEditText.Text = review.OperationalNotes;
		}

    protected override void OnCreate(Bundle bundle)
    {
			base.OnCreate(bundle);
			
			// Guid.Parse throws if reviewId is missing or malformed, while the int extras default
			// to 0 when absent.
			reviewId           = Guid.Parse(Intent.GetStringExtra("reviewId"));
			residentialRoomId  = Intent.GetIntExtra("residentialRoomId",0);
			studentId          = Intent.GetStringExtra("studentId");
			studentName        = Intent.GetStringExtra("studentName");
			academicYear       = Intent.GetStringExtra("academicYear");
			academicYearId     = Intent.GetIntExtra("academicYearId", 0);
			allocationId	   = Intent.GetIntExtra("allocationId",0);
			inspectionId       = Intent.GetIntExtra("inspectionId",0);
			
			AndHUD.Shared.Dismiss(this);

			// The layout must be set before any FindViewById call in the Bind methods.
			SetContentView(Resource.Layout.InspectionReviewStatic);
			
			inspection = inspectionProvider.GetByID(inspectionId);
			
			if(inspection.InspectionType.Id == (int)Inspection.InspectionTypes.PreArrival)
			{
				review = reviewProvider.GetReviewOnlyById(reviewId);
				review.Room = roomProvider.GetRoomOnlyById(residentialRoomId);
				// For pre-arrival inspections the name heading shows the room name instead of the
				// passed student name.
				studentName = review.Room.Name;
			}
			else
			{
			  review = reviewProvider.GetById(reviewId);
			  review.Room = roomProvider.GetById(residentialRoomId);
			}
			
			// Communal rooms are found from the loaded room's Id rather than the passed
			// residentialRoomId, and each one gets its own button in BindButtons.
			communalRooms = communalRoomProvider.GetByResidentialRoomId(review.Room.Id);

			// Order matters: BindButtons needs review and communalRooms, BindTextViews reads
			// inspection, and BindEditTexts fills the boxes from review.
			BindButtons();
			BindTextViews();
			BindListViews();
			BindEditTexts();
    }

		private void BindButtons()
		{
			// Sizes are given in dp and scaled to pixels by ConvertDptoPixels.
			int buttonHeight = ConvertDptoPixels(80);
			int buttonWidth = ConvertDptoPixels(133);

			RelativeLayout rootViewLayout = (RelativeLayout)FindViewById(Resource.Id.RootView);
			
			studentRoomButton = new Button(this);
			// The room id doubles as the view id, so handlers can find this button again through
			// selectedButtonId. Because it is added without layout rules, it sits at the layout's
			// top left, and it starts out highlighted in the dark colours.
			studentRoomButton.Id = residentialRoomId;
			studentRoomButton.SetBackgroundColor(Android.Graphics.Color.Rgb(59, 59, 59));
			studentRoomButton.Text = review.Room.Name;
			studentRoomButton.SetTextColor(Android.Graphics.Color.Rgb(255, 255, 255)); 
			studentRoomButton.Gravity = Android.Views.GravityFlags.Left;
			studentRoomButton.SetWidth(buttonWidth);
			studentRoomButton.SetHeight(buttonHeight);
			studentRoomButton.Click += new EventHandler(StudentRoomButtonClick);
			rootViewLayout.AddView(studentRoomButton); 
			selectedButtonId = studentRoomButton.Id;
			
			int previousViewId = studentRoomButton.Id;

		  // Each communal button is placed below the previous one, forming a column: with
		  // residential room 12 and communal rooms 5 and 7, button 5 sits below 12, button 7 below
		  // 5, and Notes below 7.
		  foreach(CommunalRoom communalRoom in communalRooms)
		  {
		  	Button tmpButton = new Button(this);
				
				tmpButton.Text = communalRoom.Name;
				tmpButton.Id = communalRoom.Id;
				tmpButton.Gravity = Android.Views.GravityFlags.Left;
				tmpButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237));
				tmpButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59)); 
				tmpButton.SetWidth(buttonWidth);
				tmpButton.SetHeight(buttonHeight);
				// The foreach variable is fresh on each pass, so each handler passes its own
				// room's Id.
				tmpButton.Click += delegate
				{
				  CommunalRoomButtonClick(communalRoom.Id, reviewId);
				};
				
				RelativeLayout.LayoutParams relativeLayoutParams = new RelativeLayout.LayoutParams(buttonWidth, buttonHeight);

				relativeLayoutParams.AddRule(LayoutRules.Below, previousViewId);
				rootViewLayout.AddView(tmpButton, relativeLayoutParams);
				
				previousViewId = tmpButton.Id;
		  }

			noteButton = new Button(this);
			noteButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237));
			noteButton.Text = "General" + System.Environment.NewLine + "Notes";
			noteButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59));
			noteButton.Gravity = Android.Views.GravityFlags.Left;
			noteButton.SetWidth(buttonWidth);
			noteButton.SetHeight(buttonHeight);
			// int.MaxValue gives the notes button a fixed id for the selectedButtonId lookup.
			noteButton.Id = int.MaxValue;
			noteButton.Click += new EventHandler(NoteButtonClick);

			RelativeLayout.LayoutParams noteLayoutParams = new RelativeLayout.LayoutParams(buttonWidth, buttonHeight);

			// With no communal rooms, Notes sits directly below the residential room button.
			noteLayoutParams.AddRule(LayoutRules.Below, previousViewId);
			rootViewLayout.AddView(noteButton, noteLayoutParams);

			inspectButton = (Button)FindViewById(Resource.Id.InspectButton);
			inspectButton.Click += new EventHandler(InspectButtonClick);
		}
		
		private void BindTextViews()
		{
			studentIdText = (TextView)FindViewById(Resource.Id.StudentIdText);
			studentIdText.Text = studentId;

			studentNameText = (TextView)FindViewById(Resource.Id.StudentNameText);
			studentNameText.Text = studentName;

			reportToStudentText = (TextView)FindViewById(Resource.Id.ReportToStudentText);
			// The note headings start hidden; only NoteButtonClick shows them.
			reportToStudentText.Visibility = Android.Views.ViewStates.Invisible;

			staffUseText = (TextView)FindViewById(Resource.Id.StaffUseText);
			staffUseText.Visibility = Android.Views.ViewStates.Invisible;
			
			previousInspectionsText = (TextView)FindViewById(Resource.Id.PreviousInspectionsText);
			previousInspectionsText.Click += new EventHandler(PreviousInspectionsTextClick);
			// Gone rather than Invisible, so pre-arrival inspections do not keep the link's space.
			previousInspectionsText.Visibility = inspection.InspectionType.Id == (int)Inspection.InspectionTypes.PreArrival ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
		}
		
		private void BindEditTexts()
		{
			reportToStudentEditText = (EditText)FindViewById(Resource.Id.ReportToStudentNotesEditText);
			reportToStudentEditText.Visibility = Android.Views.ViewStates.Invisible;
			reportToStudentEditText.Text = review.SummaryNotes;

			staffUseEditText = (EditText)FindViewById(Resource.Id.StaffUseEditText);
			staffUseEditText.Visibility = Android.Views.ViewStates.Invisible;
			staffUseEditText.Text = review.OperationalNotes;
		}
		
		private void BindListViews()
		{
			residentialRoomListView = (ListView)FindViewById(Resource.Id.InspectionItemsListView);
			// The residential list is the one shown first, while the communal list stays hidden
			// and has no adapter until a communal button is pressed.
			residentialRoomListAdapter = new InspectionReviewListAdapterResidentialRoom(this, residentialRoomId, reviewId, inspectionId);
			residentialRoomListView.Adapter = residentialRoomListAdapter;

			communalRoomListView = (ListView)FindViewById(Resource.Id.CommunalInspectionItemsListView);
			communalRoomListView.Visibility = Android.Views.ViewStates.Invisible;
		}

		/// <summary>
		/// Passes the student id, name and room id to PreviousInspections; the link is Gone for
		/// pre-arrival inspections, so this runs only for other types.
		/// </summary>
		private void PreviousInspectionsTextClick(object sender, EventArgs e)
		{
			// The worker thread only builds and sends the intent; the HUD is shown first, on the
			// calling thread.
			ThreadStart backgroundThread = delegate
			{
				Android.Content.Intent intent = new Android.Content.Intent();

				intent.PutExtra("studentId", studentId);
				intent.PutExtra("studentName", studentName);
				intent.PutExtra("residentialRoomId", residentialRoomId);
				intent.AddFlags(Android.Content.ActivityFlags.NewTask);
				intent.SetClass(this, typeof(PreviousInspections));

				this.StartActivity(intent);
			};

			AndHUD.Shared.Show(this, "Loading Previous Inspections", -1, MaskType.Clear);

			new Thread(backgroundThread).Start();
		}

		/// <summary>
		/// Each selection handler hides the other panels, resets the previously selected button to
		/// the light colours and darkens the new one.
		/// </summary>
		private void StudentRoomButtonClick(object sender, EventArgs e)
		{
		  residentialRoomListView.Visibility = Android.Views.ViewStates.Visible;
		  communalRoomListView.Visibility = Android.Views.ViewStates.Invisible;
		  reportToStudentText.Visibility = Android.Views.ViewStates.Invisible;
		  reportToStudentEditText.Visibility = Android.Views.ViewStates.Invisible;
		  staffUseText.Visibility = Android.Views.ViewStates.Invisible;
		  staffUseEditText.Visibility = Android.Views.ViewStates.Invisible;

		  var previouslySelectedButton = (Button)FindViewById(selectedButtonId);
		  previouslySelectedButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237)); 
		  previouslySelectedButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59));

		  this.studentRoomButton.SetBackgroundColor(Android.Graphics.Color.Rgb(59, 59, 59)); 
		  this.studentRoomButton.SetTextColor(Android.Graphics.Color.Rgb(237, 237, 237)); 
		  
		  selectedButtonId = studentRoomButton.Id;
		}
		
		private void CommunalRoomButtonClick(int communalRoomId, Guid newReviewId)
		{
			if (!alreadyServicingButtonPress)
			{
			  alreadyServicingButtonPress = true;
			  // A new adapter is created on every press, so the list shows the pressed room
			  // together with this review.
			  communalRoomListView = (ListView)FindViewById(Resource.Id.CommunalInspectionItemsListView);
			  communalRoomListAdapter = new InspectionReviewListAdapterCommunalRoom(this, communalRoomId, newReviewId, inspectionId, residentialRoomId);
			  communalRoomListView.Adapter = communalRoomListAdapter;

			  residentialRoomListView.Visibility = Android.Views.ViewStates.Invisible;
			  communalRoomListView.Visibility = Android.Views.ViewStates.Visible;
			  reportToStudentText.Visibility = Android.Views.ViewStates.Invisible;
			  reportToStudentEditText.Visibility = Android.Views.ViewStates.Invisible;
			  staffUseText.Visibility = Android.Views.ViewStates.Invisible;
			  staffUseEditText.Visibility = Android.Views.ViewStates.Invisible;

			  var previouslySelectedButton = (Button)FindViewById(selectedButtonId);
			  previouslySelectedButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237));
			  previouslySelectedButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59));

			  // Setting the id before the second lookup is what makes the pressed button turn
			  // dark, rather than the old one.
			  selectedButtonId = communalRoomId;

			  var selectedButton = (Button)FindViewById(selectedButtonId);
			  selectedButton.SetBackgroundColor(Android.Graphics.Color.Rgb(59, 59, 59)); 
			  selectedButton.SetTextColor(Android.Graphics.Color.Rgb(237, 237, 237));

			  alreadyServicingButtonPress = false;
			}
		}
		
		private void NoteButtonClick(object sender, EventArgs e)
		{
			residentialRoomListView.Visibility = Android.Views.ViewStates.Invisible;

			if(communalRoomListView != null)
				communalRoomListView.Visibility = Android.Views.ViewStates.Invisible;

			// The boxes already hold the review's notes, filled by BindEditTexts or by the last
			// OnResume.
			reportToStudentText.Visibility = Android.Views.ViewStates.Visible;
			reportToStudentEditText.Visibility = Android.Views.ViewStates.Visible;
			staffUseText.Visibility = Android.Views.ViewStates.Visible;
			staffUseEditText.Visibility = Android.Views.ViewStates.Visible;

			var previouslySelectedButton = (Button)FindViewById(selectedButtonId);
		  previouslySelectedButton.SetBackgroundColor(Android.Graphics.Color.Rgb(237, 237, 237)); 
		  previouslySelectedButton.SetTextColor(Android.Graphics.Color.Rgb(59, 59, 59)); 

			this.noteButton.SetBackgroundColor(Android.Graphics.Color.Rgb(59, 59, 59)); 
			this.noteButton.SetTextColor(Android.Graphics.Color.Rgb(237, 237, 237)); 

		  selectedButtonId = noteButton.Id;

		  // For pre-arrival inspections only the staff note box can be edited.
		  if(inspection.InspectionType.Id == (int)Inspection.InspectionTypes.PreArrival)
		  {
				// Nothing here re-enables it, so it stays disabled for the rest of this activity.
				reportToStudentEditText.Enabled = false;
			}
		}

		private void InspectButtonClick(object sender, EventArgs e)
		{
			AndHUD.Shared.Show(this, "Starting Inspection", -1, MaskType.Clear);
			
		  // if we have a reviewId from the previous activity, simply open the edit review activity with it
		  if (reviewId != Guid.Empty)
		  {
		    ThreadStart backgroundThread = delegate
		    {
		      Android.Content.Intent intent = new Android.Content.Intent();

		      intent.PutExtra("reviewId", Convert.ToString(reviewId));
		      intent.PutExtra("allocationId", allocationId);
		      intent.PutExtra("residentialRoomId", residentialRoomId);
		      intent.PutExtra("studentId", studentId);
		      intent.PutExtra("roomName", review.Room.Name);
		      intent.PutExtra("academicYear", academicYear);
		      intent.PutExtra("studentName", studentName);
		      intent.PutExtra("inspectionId", inspectionId);
		      // firstTimeLoad false tells the edit activity that the review already exists; the
		      // new-review branch below sends true.
		      intent.PutExtra("firstTimeLoad", false);
					intent.PutExtra("inspectionTypeId", inspection.InspectionType.Id);
		      intent.AddFlags(Android.Content.ActivityFlags.NewTask);
		      intent.SetClass(this, typeof(InspectionReviewEdit));

		      this.StartActivity(intent);
		    };

		    // The launch runs on a worker thread, and the HUD shown above covers the switch.
		    new Thread(backgroundThread).Start();
		  }
		  else // if no reviewId was supplied from the previous activity, set up a review and open the edit review activity
		  {
		    // Get current user's Id
		    var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
			  // Convert.ToInt32 of a null string returns 0, so a missing UserId becomes user 0.
			  int inspectedByUserId = Convert.ToInt32(prefs.GetString("UserId", null));

		    ThreadStart backgroundThread = delegate
		    {
		      // Pre-arrival inspections pass allocation -1 and the room id; other types pass the
		      // allocation id and room -1. The last argument is true only for ad hoc. reviewId is
		      // replaced on this worker thread before the intent carries it.
		      reviewId = reviewProvider.SetupNewReview(DateTime.Now, inspectionId, inspection.InspectionType.Id == (int)Inspection.InspectionTypes.PreArrival ? - 1 : allocationId, inspectedByUserId, 
					            inspection.InspectionType.Id == (int)Inspection.InspectionTypes.PreArrival ? residentialRoomId : - 1, academicYearId, inspection.InspectionType.Id == (int)Inspection.InspectionTypes.AdHoc);

		      Android.Content.Intent intent = new Android.Content.Intent();

		      // Unlike the first branch, this intent carries the id that SetupNewReview has just
		      // returned.
		      intent.PutExtra("reviewId", Convert.ToString(reviewId));
		      intent.PutExtra("allocationId", allocationId);
		      intent.PutExtra("residentialRoomId", residentialRoomId);
		      intent.PutExtra("studentId", studentId);
		      intent.PutExtra("roomName", review.Room.Name);
		      intent.PutExtra("academicYear", academicYear);
		      intent.PutExtra("studentName", studentName);
		      intent.PutExtra("inspectionId", inspectionId);
		      intent.PutExtra("firstTimeLoad", true);
					intent.PutExtra("inspectionTypeId", inspection.InspectionType.Id);
		      intent.AddFlags(Android.Content.ActivityFlags.NewTask);
		      intent.SetClass(this, typeof(InspectionReviewEdit));

		      this.StartActivity(intent);
		    };

		    new Thread(backgroundThread).Start();
		  }
		}
		
		/// <summary>
		/// Multiplies by the display density and truncates: 133 dp at density 1.5 is 199.5, which
		/// gives 199 pixels.
		/// </summary>
		private int ConvertDptoPixels(int dpValue)
    {
        float scale = this.Resources.DisplayMetrics.Density;
        return (int)( dpValue * scale );
    }
	}
}
