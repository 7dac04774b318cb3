/*
 * Exercises syncing between the phone and the back office through the sign-in, selection and Main
 * screens, checking the screens and the rows on both sides. App.Device queries the device's
 * database and App.Store the back office's, so a test can compare what was copied each way. Tests
 * start from a fresh, synced, signed-in or mid-inspection phone as each needs. BackToMain and
 * Resume replay the screen steps for leaving and reopening an inspection, and the later tests
 * depend on that order of backs and waits.
 */
using Device;
using Mono.Data.Sqlite;
using Xunit;

namespace Garlezo.Inspections.Device.Tests.Jobs
{
	public class SyncTests
	{
		[Fact]
		public void FullSyncFromTheSignInScreenBringsUsersRoomsAndInspections()
		{
			var phone = App.Synced();

			var screen = phone.Command("screen");

			Assert.Contains("#userListView ListView (3 rows)", screen);
			Assert.Contains("\"Jane Smith\"", screen);
			Assert.Equal(8L, App.Device("SELECT COUNT(*) FROM ResidentialRoom"));
			// The full sync brings 3 users, 8 rooms and 10 to-do rows, the baselines the later
			// tests compare against.
			Assert.Equal(10L, App.Device("SELECT COUNT(*) FROM InspectionsToDo"));
			Assert.Equal("Test tablet", App.Device("SELECT Value FROM Configuration WHERE Name = 'DeviceName'"));
			// Signing in as the second user opens Main with a dialog; dismissing it shows the due
			// list with a total of 7.
			Assert.StartsWith("[Main] dialog", phone.Command("tap userListView 1"));
			screen = phone.Command("tap okMessagebutton");
			Assert.Contains("Total Inspections Due: 7", screen);
			Assert.Contains("\"Grace Hall\"", screen);
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void SelectiveSyncBringsOnlyTheChosenBlocksRooms()
		{
			var phone = App.SignedIn();

			Assert.StartsWith("[SyncSelection]", phone.Command("tap syncTextView"));
			Assert.Contains("\"Oak House\"", phone.Command("tap AreaList 0"));
			var screen = phone.Command("tap BlocksList 0");
			// The first area, then its first block, which lists two sub-blocks.
			Assert.Contains("#SubBlocksList ListView (2 rows)", screen);
			Assert.Contains("\"Oak Second Floor\"", screen);
			phone.Command("tap btnSyncSelective");
			Assert.Contains("Sync Successful", phone.Command("wait"));
			phone.Command("tap ContinueButton");
			screen = phone.Command("tap okMessagebutton");

			Assert.Contains("Total Inspections Due: 4", screen);
			Assert.DoesNotContain("Elm House", screen);
			Assert.Equal(4L, App.Device("SELECT COUNT(*) FROM ResidentialRoom WHERE blockId = 1"));
			// The device keeps only the chosen block's 4 rooms, so a selective sync replaces the
			// device's rooms rather than adding to them, and the due total drops to 4.
			Assert.Equal(0L, App.Device("SELECT COUNT(*) FROM ResidentialRoom WHERE blockId <> 1"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void SyncSelectedWithNothingTickedShowsTheErrorDialog()
		{
			var phone = App.SignedIn();
			phone.Command("tap syncTextView");

			var screen = phone.Command("tap btnSyncSelective");

			Assert.StartsWith("[SyncSelection] dialog", screen);
			Assert.Contains("Please select at least one block to sync.", screen);
			Assert.StartsWith("[SyncSelection]\n", phone.Command("tap OkButton"));
			// The room count is still the full sync's 8, so no sync ran.
			Assert.Equal(8L, App.Device("SELECT COUNT(*) FROM ResidentialRoom"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void AnUnnamedDeviceIsNamedBeforeItSyncs()
		{
			var phone = App.Fresh();
			phone.Command("tap syncTextView");
			// The wait lets the naming prompt appear before Continue is tried.
			Assert.Contains("#NameDeviceEditText", phone.Command("wait"));

			var screen = phone.Command("tap ContinueButton");

			// An empty name is refused and the prompt stays open.
			Assert.Contains("#NoNameEnteredTextView TextView \"Please enter a device name\"", screen);
			Assert.Contains("#NameDeviceEditText", screen);
			phone.Command("type NameDeviceEditText Porters lodge");
			phone.Command("tap ContinueButton");
			Assert.Contains("Sync Successful", phone.Command("wait"));
			Assert.Equal("Porters lodge", App.Device("SELECT Value FROM Configuration WHERE Name = 'DeviceName'"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void BackCancelsARunningSync()
		{
			var phone = App.SignedIn();
			phone.Command("tap syncTextView");
			phone.Command("tap AreaList 0");
			phone.Command("tap BlocksList 0");

			// The back office is kept busy (its store locked) so the sync is still running at Back.
			using (var busy = new SqliteConnection("Data Source=" + App.StorePath))
			{
				busy.Open();
				new SqliteCommand("BEGIN EXCLUSIVE", busy).ExecuteNonQuery();
				Assert.Contains("#statusLabel", phone.Command("tap btnSyncSelective"));
				Assert.Contains("Cancel the sync?", phone.Command("back"));
				Assert.StartsWith("[Main]", phone.Command("tap YesButton"));
				// Rolling back before the using block ends releases the lock, so the cancelled
				// sync can finish winding down.
				new SqliteCommand("ROLLBACK", busy).ExecuteNonQuery();
			}

			Assert.StartsWith("[Main]", phone.Command("wait"));
			// The room count is still the full sync's 8, so the cancelled sync left the device's
			// rooms as they were.
			Assert.Equal(8L, App.Device("SELECT COUNT(*) FROM ResidentialRoom"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void AnInspectionStartedOnTheDeviceIsUploaded()
		{
			var phone = App.SignedIn();
			// Due row 6 must be this student, so the allocation ids queried below match the
			// inspection started here.
			Assert.Contains("\"Grace Hall\"", phone.Command("tap dueList 6"));
			phone.Command("tap InspectButton");
			Assert.StartsWith("[InspectionReviewEdit]", phone.Command("wait"));
			BackToMain(phone);
			// The device's review id is kept, so the upload can be checked as the same review
			// rather than a new one.
			var reviewId = App.Device("SELECT reviewId FROM Review WHERE allocationId = 1007 AND isOpen = 1");

			phone.Command("tap syncTextView");
			phone.Command("tap btnSyncAll");
			Assert.Contains("Sync Successful", phone.Command("wait"));

			Assert.Equal(1L, App.Store("SELECT COUNT(*) FROM Review WHERE isOpen = 1 AND allocationId = 1007 AND reviewId = @p0", reviewId));
			// The back office also marks its own to-do row for that inspection as open.
			Assert.True((bool)App.Store("SELECT IsOpen FROM InspectionsToDo WHERE InspectionId = 1 AND AllocationId = 1007"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void ASelectiveSyncKeepsAnInspectionStartedOnTheDevice()
		{
			var phone = App.SignedIn();
			Assert.Contains("\"Ben Carter\"", phone.Command("tap dueList 1"));
			phone.Command("tap InspectButton");
			BackToMain(phone);

			phone.Command("tap syncTextView");
			phone.Command("tap AreaList 0");
			phone.Command("tap BlocksList 0");
			phone.Command("tap btnSyncSelective");
			Assert.Contains("Sync Successful", phone.Command("wait"));
			phone.Command("tap ContinueButton");
			phone.Command("tap okMessagebutton");

			Assert.Contains("Current Inspection  >  Winter Interim", Resume(phone, "Ben Carter"));
			// After the selective sync the device still has exactly one open review for that
			// allocation and inspection.
			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM Review WHERE allocationId = 1002 AND inspectionId = 1 AND isOpen = 1"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void ConditionsRecordedByACompletedInspectionAreKeptBySync()
		{
			var phone = App.Inspecting(0);
			phone.Command("tap residentialRoomExpandableListView 0 inventoryItemPoorCondition");
			// Tapping 1 moves to the first communal room, whose item is then given a replace
			// condition before saving and completing.
			phone.Command("tap 1");
			phone.Command("tap communalRoomExpandableListView 1 replace_condition");
			phone.Command("tap saveText");
			phone.Command("tap ReviewAndCompleteTextView");
			phone.Command("tap CompleteText");
			phone.Command("tap YesDialogText");
			phone.Command("wait 1");

			phone.Command("tap syncTextView");
			phone.Command("tap btnSyncAll");
			Assert.Contains("Sync Successful", phone.Command("wait"));

			const string Bed = "SELECT conditionId FROM InventoryItemCondition WHERE inventoryItemId = 1 AND residentialRoomId = 101";
			const string Fridge = "SELECT conditionId FROM InventoryItemCondition WHERE inventoryItemId = 7 AND communalRoomId = 1";
			Assert.Equal(4L, App.Store(Bed));
			Assert.Equal(5L, App.Store(Fridge));
			// The back office and the device both hold the recorded conditions after the sync.
			Assert.Equal(4L, App.Device(Bed));
			Assert.Equal(5L, App.Device(Fridge));
			// The same item in room 102 keeps its value of 3, so only the inspected room's item
			// changed.
			Assert.Equal(3L, App.Store("SELECT conditionId FROM InventoryItemCondition WHERE inventoryItemId = 1 AND residentialRoomId = 102"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void AnAdHocChargeStaysOnItsItemInAnOpenInspectionAfterASync()
		{
			var phone = App.Inspecting(1);
			phone.Command("expand residentialRoomExpandableListView 0");
			phone.Command("tap residentialRoomExpandableListView 4");
			phone.Command("type titleEditText Headboard wobbly");
			phone.Command("tap chargeText");
			phone.Command("type chargeValueEditText 18");
			phone.Command("tap okChargeText");
			// A custom action titled and charged at 18 is added under row 4 of the expanded room
			// list.
			phone.Command("tap applyText");
			BackToMain(phone);

			phone.Command("tap syncTextView");
			phone.Command("tap btnSyncAll");
			Assert.Contains("Sync Successful", phone.Command("wait"));
			phone.Command("tap ContinueButton");
			phone.Command("tap okMessagebutton");

			Resume(phone, "Ben Carter");
			var screen = phone.Command("expand residentialRoomExpandableListView 0");
			// The typed charge of 18 comes back formatted as £18.00.
			Assert.Contains("#subItemName TextView \"Headboard wobbly    £18.00\"", screen);
			var row = App.Rows(screen, "residentialRoomExpandableListView").FindIndex(r => r.Contains("Headboard wobbly"));
			Assert.Contains("#titleEditText EditText \"Headboard wobbly\"", phone.Command($"tap residentialRoomExpandableListView {row}"));
			// The custom action still points at inventory item 1, so the charge stayed on its item
			// through the sync.
			Assert.Equal(1L, App.Device("SELECT a.inventoryItemId FROM ActionInventoryItem a JOIN Task t ON t.inventoryItemActionId = a.inventoryItemActionId WHERE t.name = 'Headboard wobbly' AND a.IsCustomAction = '1'"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void TheBackOfficeMessageShowsOnceAfterEachSync()
		{
			var phone = App.SignedIn();
			phone.Command("back");

			// Signing in again outside a sync shows a plain Main, with no back-office message
			// dialog.
			Assert.StartsWith("[Main]\n", phone.Command("tap userListView 0"));
			phone.Command("tap syncTextView");
			phone.Command("tap btnSyncAll");
			phone.Command("wait");
			var screen = phone.Command("tap ContinueButton");

			Assert.StartsWith("[Main] dialog", screen);
			// After the sync the back office's message is shown once more, and OK closes it.
			Assert.Contains("\"Winter interim inspections\"", screen);
			Assert.StartsWith("[Main]\n", phone.Command("tap okMessagebutton"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void ALockedDeviceShowsOnlyTheInformationScreenUntilASyncUnlocksIt()
		{
			var phone = App.SignedIn();
			// The lock flag is set in the back office, so the next sync carries it to the device.
			App.Store("UPDATE Configuration SET Value = 'true' WHERE Name = 'SyncLockDevice'");
			phone.Command("tap syncTextView");
			phone.Command("tap btnSyncAll");
			phone.Command("wait");
			phone.Command("tap ContinueButton");

			var screen = phone.Command("tap okMessagebutton");

			Assert.Contains("This device is locked until it has been synced.", screen);
			Assert.DoesNotContain("#dueList", screen);
			// A locked device's Main shows neither the due list nor the context view.
			Assert.DoesNotContain("#contextTextView", screen);
			screen = phone.Command("tap infoTextView");
			Assert.Contains("\"Device Name: Test tablet\"", screen);
			Assert.Contains("\"Sync Service URL: http://127.0.0.1:8085/SyncService.asmx\"", screen);
			Assert.Contains("\"Application Version: 1.0.0.0\"", screen);
			phone.Command("tap xTextView");
			// The flag is cleared in the back office, and a second sync restores the due list.
			App.Store("UPDATE Configuration SET Value = 'false' WHERE Name = 'SyncLockDevice'");
			phone.Command("tap syncTextView");
			phone.Command("tap btnSyncAll");
			phone.Command("wait");
			phone.Command("tap ContinueButton");
			Assert.Contains("#dueList", phone.Command("tap okMessagebutton"));
			Assert.Empty(phone.Crashes);
		}

		/// <summary>
		/// From the edit screen, once its work is done: back through the inspection's page to Main.
		/// </summary>
		private static void BackToMain(Phone phone)
		{
			// The first wait lets the edit screen finish its work before Back is pressed.
			phone.Command("wait");
			phone.Command("back");
			phone.Command("wait");
			phone.Command("back");
			Assert.StartsWith("[Main]", phone.Command("wait"));
		}

		/// <summary>
		/// From Main: the student's row on the Open tab, then Inspect. Returns the edit screen.
		/// </summary>
		private static string Resume(Phone phone, string student)
		{
			// The row is found on the Open tab by the student's quoted name.
			var row = App.Rows(phone.Command("tap openTextView"), "openList").FindIndex(r => r.Contains($"\"{student}\""));
			phone.Command($"tap openList {row}");
			phone.Command("tap InspectButton");
			return phone.Command("wait");
		}
	}
}
