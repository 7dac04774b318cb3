/*
 * Drives the app through a scripted phone session. App.Inspecting(n) opens the inspection for due
 * row n. Command sends one gesture and returns a text dump of the screen, whose first line names
 * the active screen in brackets and marks an open dialog. App.Device and App.Store then query the
 * device database and the store that sync uploads to. The tests walk saving, reviewing,
 * completing, signing and cancelling, and check both the screen and the stored Review and
 * InspectionsToDo flags. Every test ends by asserting that no crash was recorded.
 */
using Device;
using Xunit;

namespace Garlezo.Inspections.Device.Tests.Jobs
{
	/// <summary>
	/// Saving, reviewing and completing (with the tenant's signature) and cancelling an inspection.
	/// Due row 0 is Amelia Hughes (allocation 1001, room 101), whose sample review is open.
	/// </summary>
	public class CompleteInspectionTests
	{
		[Fact]
		public void SavingAsOpenAppendsTheNoteToTheStaffNotesAndKeepsTheInspectionOpen()
		{
			var phone = App.Inspecting(0);
			// Opens the general-notes panel so the staff-notes box can be typed into.
			phone.Command("tap 2147483647");
			phone.Command("type staffUseEditText Mould");
			Assert.StartsWith("[InspectionSave]", phone.Command("tap saveText"));
			// A bare newline after the header means no dialog is open. So SaveTextView opens a
			// dialog, and Cancel closes it without saving.
			Assert.StartsWith("[InspectionSave] dialog", phone.Command("tap SaveTextView"));
			Assert.StartsWith("[InspectionSave]\n", phone.Command("tap CancelTextView"));
			// Return goes back to editing; the save is then repeated for real.
			Assert.StartsWith("[InspectionReviewEdit]", phone.Command("tap ReturnToInspectionTextView"));
			phone.Command("tap saveText");
			phone.Command("tap SaveTextView");
			// The note typed in the open-notes dialog is appended to the existing staff notes on a
			// new line, giving "Mould\nFixed".
			phone.Command("type OpenNotesEditText Fixed");

			Assert.StartsWith("[Main]", phone.Command("tap OkTextView"));
			var screen = phone.Command("tap openTextView");

			Assert.Contains("#openList", screen);
			Assert.Contains("\"Amelia Hughes\"", screen);
			Assert.Equal("Mould\nFixed", App.Device("SELECT operationalNotes FROM Review WHERE allocationId = 1001"));
			// Saving as open leaves the review open, not completed, and unsynced so it will
			// upload.
			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM Review WHERE allocationId = 1001 AND isOpen = 1 AND isCompleted = 0 AND isSynced = 0"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void TheReviewShowsWhatWasRecordedAndCompletingMovesTheRowToCompleted()
		{
			var phone = App.Inspecting(0);
			// Marks the first item, the bed, as Poor before opening its actions.
			phone.Command("tap residentialRoomExpandableListView 0 inventoryItemPoorCondition");
			phone.Command("expand residentialRoomExpandableListView 0");
			// After expanding group 0, row 1 is that item's first action, which opens the
			// NewAction screen.
			Assert.StartsWith("[NewAction]", phone.Command("tap residentialRoomExpandableListView 1"));
			phone.Command("type textChargeDescription Deep clean");
			phone.Command("tap textApplyGuidePrice");
			phone.Command("tap textApplyAction");
			phone.Command("tap 2147483647");
			phone.Command("type reportToStudentEditText Tidy room");
			phone.Command("tap saveText");

			var screen = phone.Command("tap ReviewAndCompleteTextView");
			Assert.StartsWith("[InspectionReviewReview]", screen);
			Assert.Contains("#charge_name TextView \"Clean\"", screen);
			Assert.Contains("#charge_amount TextView \"£25.00\"", screen);
			Assert.Contains("#charge_description TextView \"Deep clean\"", screen);
			screen = phone.Command("tap ConditionUpdatesButton");
			Assert.Contains("#item_name TextView \"Bed\"", screen);
			Assert.Contains("#previous_condition TextView \"Good\"", screen);
			Assert.Contains("#updated_condition TextView \"Poor\"", screen);
			Assert.Contains("#ReportToStudentEditText EditText \"Tidy room\"", phone.Command("tap NoteButton"));
			phone.Command("tap CompleteText");
			// No closes the confirmation without completing; only the second Complete followed by
			// Yes completes the inspection.
			Assert.StartsWith("[InspectionReviewReview]\n", phone.Command("tap NoDialogText"));
			phone.Command("tap CompleteText");

			screen = phone.Command("tap YesDialogText");
			// Gives completion time to finish before the stored rows are read.
			phone.Command("wait 1");

			Assert.StartsWith("[Main]", screen);
			Assert.DoesNotContain("\"Amelia Hughes\"", screen);
			Assert.Contains("\"Amelia Hughes\"", phone.Command("tap completedInspectionsButton"));
			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM Review WHERE allocationId = 1001 AND isCompleted = 1 AND isOpen = 0 AND isSynced = 0 AND completedDate IS NOT NULL"));
			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM InspectionsToDo WHERE AllocationId = 1001 AND IsCompleted = 1 AND IsOpen = 0"));
			// The Poor condition (4) recorded during the inspection is carried into the room's
			// InventoryItemCondition for item 1.
			Assert.Equal(4L, App.Device("SELECT conditionId FROM InventoryItemCondition WHERE inventoryItemId = 1 AND residentialRoomId = 101"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void CompletingAnInterimInspectionWithAutoCompleteOnCompletesTheAllocationsPendingOnes()
		{
			var phone = App.SignedIn();
			// The flag is set straight in the device Configuration table before the inspection is
			// opened.
			App.Device("UPDATE Configuration SET Value = 'true' WHERE Name = 'AutoCompleteInterimInspections'");
			Assert.Contains("\"Emily Foster\"", phone.Command("tap dueList 4"));
			phone.Command("tap InspectButton");
			phone.Command("tap saveText");
			phone.Command("tap ReviewAndCompleteTextView");
			phone.Command("tap CompleteText");

			phone.Command("tap YesDialogText");
			phone.Command("wait 1");

			var screen = phone.Command("tap overdueTextView");
			Assert.Contains("#overdueList", screen);
			Assert.DoesNotContain("\"Emily Foster\"", screen);
			// All of allocation 1005's to-do rows must end completed and closed, not only the
			// interim one.
			Assert.Equal(0L, App.Device("SELECT COUNT(*) FROM InspectionsToDo WHERE AllocationId = 1005 AND (IsCompleted = 0 OR IsOpen = 1)"));
			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM Review WHERE allocationId = 1005 AND inspectionId = 2 AND isCompleted = 1 AND isSynced = 0"));
			// Exactly one review exists for inspection 1 of the same allocation after
			// auto-completion.
			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM Review WHERE allocationId = 1005 AND inspectionId = 1"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void TheTenantsSignatureIsStoredWithTheCompletedReviewAndUploadedBySync()
		{
			var phone = App.Inspecting(0);
			phone.Command("tap saveText");
			phone.Command("tap ReviewAndCompleteTextView");
			// Ticking tenant present opens the signature dialog straight away.
			Assert.StartsWith("[InspectionReviewReview] dialog \"Tenant Signature\"", phone.Command("check TenantPresentCheckbox"));
			// Saving with nothing drawn keeps the dialog open.
			Assert.StartsWith("[InspectionReviewReview] dialog", phone.Command("tap SaveDialogText"));
			// Each draw is one stroke. It is stored as its points separated by spaces, with
			// strokes joined by a semicolon, which is the Signature constant below.
			phone.Command("draw CaptureSignatureView 10,10 30,20 50,40 50,40");
			phone.Command("draw CaptureSignatureView 60,10 60,30 60,30");
			// Saving with strokes closes the dialog and leaves the checkbox ticked.
			Assert.Contains("#TenantPresentCheckbox CheckBox \"Tenant present\" checked", phone.Command("tap SaveDialogText"));
			phone.Command("tap CompleteText");
			phone.Command("tap YesDialogText");
			phone.Command("wait 1");
			const string Signature = "10,10 30,20 50,40 50,40;60,10 60,30 60,30";
			Assert.Equal(Signature, App.Device("SELECT signatureData FROM Review WHERE allocationId = 1001 AND isCompleted = 1 AND tennantPresent = 1"));

			phone.Command("tap syncTextView");
			phone.Command("tap btnSyncAll");

			Assert.Contains("Sync Successful", phone.Command("wait"));
			// After sync the store holds the same signature, on a review that is completed and
			// closed.
			Assert.Equal(Signature, App.Store("SELECT signatureData FROM Review WHERE allocationId = 1001 AND isCompleted = 1 AND isOpen = 0 AND tennantPresent = 1"));
			Assert.Equal(1L, App.Store("SELECT COUNT(*) FROM InspectionsToDo WHERE AllocationId = 1001 AND IsCompleted = 1"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void CancellingTheSignatureCompletesWithTheTenantPresentAndNoSignature()
		{
			var phone = App.Inspecting(0);
			phone.Command("tap saveText");
			phone.Command("tap ReviewAndCompleteTextView");
			phone.Command("check TenantPresentCheckbox");
			// A stroke is drawn but then discarded by Cancel.
			phone.Command("draw CaptureSignatureView 10,10 30,20 30,20");

			// Cancel keeps the tick but stores no signature, so completion records the tenant as
			// present with signatureData NULL.
			Assert.StartsWith("[InspectionReviewReview]\n", phone.Command("tap CancelDialogText"));
			phone.Command("tap CompleteText");
			phone.Command("tap YesDialogText");
			phone.Command("wait 1");

			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM Review WHERE allocationId = 1001 AND isCompleted = 1 AND tennantPresent = 1 AND signatureData IS NULL"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void CancellingTheInspectionClearsTheReviewAndItsToDoIsDueAgain()
		{
			var phone = App.Inspecting(0);
			phone.Command("tap residentialRoomExpandableListView 0 inventoryItemPoorCondition");
			// The recorded condition change gives one history row for the review, which cancelling
			// must remove.
			var reviewId = App.Device("SELECT reviewId FROM Review WHERE allocationId = 1001");
			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM InventoryItemConditionHistory WHERE reviewId = @p0", reviewId));
			Assert.StartsWith("[InspectionCancel]", phone.Command("tap cancelInspectionText"));
			// Continue returns to editing without cancelling.
			Assert.StartsWith("[InspectionReviewEdit]", phone.Command("tap continueInspectionText"));
			phone.Command("tap cancelInspectionText");
			phone.Command("tap cancelThisInspectionText");
			// No leaves the cancel screen as it was.
			Assert.StartsWith("[InspectionCancel]\n", phone.Command("tap noDialogText"));
			phone.Command("tap cancelThisInspectionText");

			var screen = phone.Command("tap yesDialogText");

			Assert.StartsWith("[Main]", screen);
			Assert.Contains("\"Amelia Hughes\"", screen);
			screen = phone.Command("tap openTextView");
			Assert.Contains("#openList", screen);
			Assert.DoesNotContain("\"Amelia Hughes\"", screen);
			// The review is soft-deleted, closed and queued for sync.
			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM Review WHERE allocationId = 1001 AND isDeleted = 1 AND isOpen = 0 AND isSynced = 0"));
			// The to-do is reopened as unstarted: closed, unlinked from the review and with its
			// start date back to the unstarted value, so it shows as due again.
			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM InspectionsToDo WHERE AllocationId = 1001 AND IsOpen = 0 AND ReviewId = zeroblob(16) AND StartDate LIKE '1899-12-30%'"));
			Assert.Equal(0L, App.Device("SELECT COUNT(*) FROM InventoryItemConditionHistory WHERE reviewId = @p0", reviewId));
			Assert.Empty(phone.Crashes);
		}
	}
}
