using System;
using System.Linq;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Enums;
using Xunit;

namespace Garlezo.Inspections.Device.Tests.Business
{
	/// <summary>
	/// The rules the inspection jobs rest on, through the providers and connectors on a database
	/// made from the seed SQL.
	/// </summary>
	public class ReviewRulesTests
	{
		readonly ReviewProvider reviews = new ReviewProvider();

		public ReviewRulesTests()
		{
			TestDatabase.Reset();
			TestDatabase.Execute(@"
INSERT INTO Condition VALUES (1, 'Unspecified'), (2, 'New'), (3, 'Good'), (4, 'Poor'), (5, 'Replace');
INSERT INTO InventoryItem VALUES (7, 'Desk', 'Wooden desk');
INSERT INTO InspectionsToDo (InspectionId, InspectionTypeId, AllocationId, ResidentialRoomId, AcademicYearId, RoomName, DisplayOrder,
  StartDate, IsAdhoc, IsOpen, IsCompleted, IsOverDue, ReviewId)
  VALUES (10, 1, 20, 30, 1, 'Room 1', 1, '1899-12-30 00:00:00', 0, 0, 0, 0, X'00000000000000000000000000000000');");
		}

		Guid StartReview()
		{
			return reviews.SetupNewReview(DateTime.Now, 10, 20, 5, 30, 1);
		}

		[Fact]
		public void NewReviewOpensItsToDo()
		{
			var reviewId = StartReview();

			Assert.Equal("True", TestDatabase.Scalar("SELECT isOpen FROM Review WHERE reviewId = @p0", reviewId.ToString()).ToString());
			Assert.Equal("True", TestDatabase.Scalar("SELECT IsOpen FROM InspectionsToDo").ToString());
			Assert.Equal(reviewId.ToString(), TestDatabase.Scalar("SELECT ReviewId FROM InspectionsToDo").ToString());
		}

		[Fact]
		public void ClearingReviewResetsItsToDo()
		{
			var reviewId = StartReview();

			reviews.ClearReview(reviewId);

			Assert.Equal("True", TestDatabase.Scalar("SELECT isDeleted FROM Review WHERE reviewId = @p0", reviewId.ToString()).ToString());
			Assert.Equal("False", TestDatabase.Scalar("SELECT IsOpen FROM InspectionsToDo").ToString());
			Assert.Equal(Guid.Empty, (Guid)TestDatabase.Scalar("SELECT ReviewId FROM InspectionsToDo"));
			Assert.Equal("1899-12-30 00:00:00", TestDatabase.Scalar("SELECT CAST(StartDate AS TEXT) FROM InspectionsToDo"));
		}

		[Fact]
		public void ConditionChangeWritesAndRevertsHistory()
		{
			var conditions = new ConditionProvider();
			var reviewId = StartReview();

			conditions.CreateInventoryItemConditionHistory(RoomType.ResidentialRoom, 30, reviewId, 7, 3, 4);
			Assert.Equal(4, conditions.GetInventoryItemUpdatedCondition(RoomType.Residential, 30, reviewId, 7));
			Assert.Equal("Poor", conditions.GetConditionsByReviewId(reviewId).Single().NewConditionName);

			conditions.DeleteInventoryItemConditionHistory(RoomType.Residential, 30, reviewId, 7);
			Assert.Equal(0, conditions.GetInventoryItemUpdatedCondition(RoomType.Residential, 30, reviewId, 7));
		}

		[Fact]
		public void CompletedConditionsCarryToTheRoom()
		{
			var conditions = new ConditionProvider();
			var reviewId = StartReview();
			conditions.CreateInventoryItemConditionHistory(RoomType.Residential, 30, reviewId, 7, 1, 5);

			conditions.PersistConditonData(reviewId, 30);

			Assert.Equal(5L, TestDatabase.Scalar("SELECT conditionId FROM InventoryItemCondition WHERE residentialRoomId = 30 AND inventoryItemId = 7"));
		}

		[Fact]
		public void ChargeTotalIsAmountTimesQuantity()
		{
			var reviewId = StartReview();
			var taskId = new TaskProvider().AddTaskToReview(reviewId, null, "Scratched top", "Repair", 7, RoomType.Residential, 30, false);
			var charges = new ChargeProvider();

			charges.EditChargeEntry(taskId, "Repair", "Scratched top", 2.50m, 3, reviewId);

			var charge = charges.GetChargesByReviewIdAndResidentialRoomID(reviewId, 30, 10, 1).Single();
			Assert.Equal(7.50m, charge.Total);
		}

		[Fact]
		public void NotesSavedWithReviewSyncAreQueuedForUpload()
		{
			var reviewId = StartReview();
			TestDatabase.Execute("UPDATE Review SET isSynced = 1");

			reviews.SaveNotes(reviewId, "staff", "student");
			Assert.Equal("True", TestDatabase.Scalar("SELECT isSynced FROM Review").ToString());

			reviews.SaveNotesWithReviewSync(reviewId, "staff 2", "student 2");
			Assert.Equal("False", TestDatabase.Scalar("SELECT isSynced FROM Review").ToString());
			Assert.Equal("staff 2", TestDatabase.Scalar("SELECT operationalNotes FROM Review"));
		}

		[Fact]
		public void StripForSyncKeepsOnlyUnsyncedRows()
		{
			var synced = StartReview();
			var pending = reviews.SetupNewReview(DateTime.Now, 11, 21, 5, 30, 1);
			TestDatabase.Execute("UPDATE Review SET isSynced = 1 WHERE reviewId = @p0", synced.ToString());
			System.IO.File.Copy(System.IO.Path.Combine(TestDatabase.Folder, "Inspections.s3db"), System.IO.Path.Combine(TestDatabase.Folder, "InspectionsForSync.s3db"), true);

			new DatabaseProvider().StripDataForSync();

			Assert.Equal(pending.ToString(), TestDatabase.ScalarIn("InspectionsForSync.s3db", "SELECT group_concat(reviewId) FROM Review"));
			Assert.Equal(0L, TestDatabase.ScalarIn("InspectionsForSync.s3db", "SELECT count(*) FROM sqlite_master WHERE name = 'InspectionsToDo'"));
		}

		[Fact]
		public void StripForSyncRunsAgainOnAStrippedCopy()
		{
			System.IO.File.Copy(System.IO.Path.Combine(TestDatabase.Folder, "Inspections.s3db"), System.IO.Path.Combine(TestDatabase.Folder, "InspectionsForSync.s3db"), true);
			var databases = new DatabaseProvider();
			databases.StripDataForSync();

			databases.StripDataForSync();
		}

		[Fact]
		public void FirstLoadOfACommunalRoomCarriesOverEveryAdHocTask()
		{
			TestDatabase.Execute(@"
INSERT INTO Application VALUES (20, 30, 40, NULL);
INSERT INTO ResidentialRoom VALUES (30, 'Room 1', 50, NULL, 1);
INSERT INTO Block (blockId, name) VALUES (50, 'Oak');
INSERT INTO Student (KxStudentId, StudentId) VALUES (40, 'S1');
INSERT INTO AcademicYear (academicYearId, name) VALUES (1, '2024');
INSERT INTO Inspection VALUES (10, 'Spring', NULL, NULL, 1, 1);
INSERT INTO User (userId, userName) VALUES (5, 'staff');
INSERT INTO RoomGroup VALUES (60);
INSERT INTO RoomGroupResidentialRoom VALUES (60, 30);
INSERT INTO CommunalRoom VALUES (70, 'Kitchen');
INSERT INTO Action VALUES (1, 'Clean oven'), (2, 'Mend tap');
INSERT INTO ActionInventoryItem (inventoryItemActionId, actionId, inventoryItemId, IsCustomAction) VALUES (3001, 1, 7, '1'), (3002, 2, 7, '1');
INSERT INTO Review (reviewId, startDate, inspectionId, allocationId, inspectedByUserId, isCompleted, isAdHoc, completedDate)
  VALUES ('11111111-1111-1111-1111-111111111111', '2024-01-01', 10, 20, 5, 1, 0, '2024-01-02');
INSERT INTO Task (taskId, reviewId, inventoryItemActionId, name) VALUES ('a1a1a1a1-0000-0000-0000-000000000001', '11111111-1111-1111-1111-111111111111', 3001, 'Clean oven'),
  ('a1a1a1a1-0000-0000-0000-000000000002', '11111111-1111-1111-1111-111111111111', 3002, 'Mend tap');
INSERT INTO CommunalRoomTask VALUES (70, 'a1a1a1a1-0000-0000-0000-000000000001'), (70, 'a1a1a1a1-0000-0000-0000-000000000002');");
			var reviewId = StartReview();

			new CommunalRoomProvider().GetById(70, 30, 10, true, reviewId, Guid.Empty);

			Assert.Equal("Clean oven,Mend tap", TestDatabase.Scalar("SELECT group_concat(name) FROM (SELECT name FROM Task WHERE reviewId = @p0 ORDER BY name)", reviewId.ToString()));
		}
	}
}
