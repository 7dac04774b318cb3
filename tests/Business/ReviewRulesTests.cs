/*
 * Exercises the business providers and static connectors against a fresh SQLite database rebuilt
 * for every test. The constructor resets the database and seeds five conditions, inventory item 7
 * and one InspectionsToDo row for inspection 10, allocation 20 and room 30. StartReview turns that
 * row into a review through SetupNewReview. Each test then drives a provider and reads the outcome
 * back with raw SQL through TestDatabase. xUnit builds a new class instance per Fact, so every
 * test starts from the same seed and cannot see another test's rows. Some tests add their own rows
 * or triggers before starting a review.
 */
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
		/// <summary>
		/// Shared by StartReview and the review assertions; there is a fresh instance per test
		/// because xUnit constructs the class once for each Fact.
		/// </summary>
		readonly ReviewProvider reviews = new ReviewProvider();

		public ReviewRulesTests()
		{
			// Reset comes before the seed so the inserts below land in empty tables and every test
			// sees the same ids.
			TestDatabase.Reset();
			// The to-do row starts closed, not completed and not overdue, with a fixed start date
			// and a blank ReviewId. ClearingReviewResetsItsToDo checks that clearing returns the
			// row to exactly these values.
			TestDatabase.Execute(@"
INSERT INTO Condition VALUES (1, 'Unspecified'), (2, 'New'), (3, 'Good'), (4, 'Poor'), (5, 'Replace');
INSERT INTO InventoryItem VALUES (7, 'Desk', 'Wooden desk');
INSERT INTO InspectionsToDo (InspectionId, InspectionTypeId, AllocationId, ResidentialRoomId, AcademicYearId, RoomName, DisplayOrder,
  StartDate, IsAdhoc, IsOpen, IsCompleted, IsOverDue, ReviewId)
  VALUES (10, 1, 20, 30, 1, 'Room 1', 1, '1899-12-30 00:00:00', 0, 0, 0, 0, X'00000000000000000000000000000000');");
		}

		/// <summary>
		/// The ids match the seeded to-do row: inspection 10, allocation 20, room 30 and academic
		/// year 1. The 5 is the user id that later tests insert into User.
		/// </summary>
		Guid StartReview()
		{
			return reviews.SetupNewReview(DateTime.Now, 10, 20, 5, 30, 1);
		}

		[Fact]
		public void NewReviewOpensItsToDo()
		{
			var reviewId = StartReview();

			// A new review must be open, and its to-do row must be opened too and point back at
			// the new review id. The three reads together pin that two-way link.
			Assert.Equal("True", TestDatabase.Scalar("SELECT isOpen FROM Review WHERE reviewId = @p0", reviewId.ToString()).ToString());
			Assert.Equal("True", TestDatabase.Scalar("SELECT IsOpen FROM InspectionsToDo").ToString());
			Assert.Equal(reviewId.ToString(), TestDatabase.Scalar("SELECT ReviewId FROM InspectionsToDo").ToString());
		}

		[Fact]
		public void ClearingReviewResetsItsToDo()
		{
			var reviewId = StartReview();

			reviews.ClearReview(reviewId);

			// Clearing marks the review deleted rather than removing it, so the row can still be
			// read by id.
			Assert.Equal("True", TestDatabase.Scalar("SELECT isDeleted FROM Review WHERE reviewId = @p0", reviewId.ToString()).ToString());
			Assert.Equal("False", TestDatabase.Scalar("SELECT IsOpen FROM InspectionsToDo").ToString());
			// The to-do must lose its link to the cleared review, or starting the inspection again
			// would find the old review.
			Assert.Equal(Guid.Empty, (Guid)TestDatabase.Scalar("SELECT ReviewId FROM InspectionsToDo"));
			// The start date is read back as text, so both the value and its stored format must
			// match the seed.
			Assert.Equal("1899-12-30 00:00:00", TestDatabase.Scalar("SELECT CAST(StartDate AS TEXT) FROM InspectionsToDo"));
		}

		[Fact]
		public void ConditionChangeWritesAndRevertsHistory()
		{
			var conditions = new ConditionProvider();
			var reviewId = StartReview();

			// The arguments are room type, room 30, the review, item 7, old condition 3 and new
			// condition 4. The updated condition then reads 4, and the history row's new condition
			// resolves to "Poor" through the seeded Condition table.
			conditions.CreateInventoryItemConditionHistory(RoomType.Residential, 30, reviewId, 7, 3, 4);
			Assert.Equal(4, conditions.GetInventoryItemUpdatedCondition(RoomType.Residential, 30, reviewId, 7));
			Assert.Equal("Poor", conditions.GetConditionsByReviewId(reviewId).Single().NewConditionName);

			conditions.DeleteInventoryItemConditionHistory(RoomType.Residential, 30, reviewId, 7);
			// Once the history row is deleted the lookup returns 0, meaning no change is recorded
			// for the item in this review.
			Assert.Equal(0, conditions.GetInventoryItemUpdatedCondition(RoomType.Residential, 30, reviewId, 7));
		}

		[Fact]
		public void CompletedConditionsCarryToTheRoom()
		{
			var conditions = new ConditionProvider();
			var reviewId = StartReview();
			conditions.CreateInventoryItemConditionHistory(RoomType.Residential, 30, reviewId, 7, 1, 5);

			// Persisting copies each history row's new condition into InventoryItemCondition for
			// the room. Here that is 5, from a change of 1 to 5. SQLite integers come back as
			// Int64, hence 5L.
			conditions.PersistConditionData(reviewId, 30);

			Assert.Equal(5L, TestDatabase.Scalar("SELECT conditionId FROM InventoryItemCondition WHERE residentialRoomId = 30 AND inventoryItemId = 7"));
		}

		[Fact]
		public void ChargeTotalIsAmountTimesQuantity()
		{
			var reviewId = StartReview();
			var taskId = new TaskProvider().AddTaskToReview(reviewId, null, "Scratched top", "Repair", 7, RoomType.Residential, 30, false);
			var charges = new ChargeProvider();

			// The amount 2.50 times quantity 3 gives a Total of 7.50, which the read below checks.
			charges.EditChargeEntry(taskId, "Repair", "Scratched top", 2.50m, 3, reviewId);

			var charge = charges.GetChargesByReviewIdAndResidentialRoomID(reviewId, 30, 10, 1).Single();
			Assert.Equal(7.50m, charge.Total);
		}

		[Fact]
		public void NotesSavedWithReviewSyncAreQueuedForUpload()
		{
			var reviewId = StartReview();
			// The review is forced to synced so the test can see which of the two saves clears the
			// flag.
			TestDatabase.Execute("UPDATE Review SET isSynced = 1");

			// SaveNotes stores the notes but must leave isSynced as it was.
			reviews.SaveNotes(reviewId, "staff", "student");
			Assert.Equal("True", TestDatabase.Scalar("SELECT isSynced FROM Review").ToString());

			// The sync variant resets isSynced to false, which queues the review for upload, and
			// stores the new operational notes.
			reviews.SaveNotesWithReviewSync(reviewId, "staff 2", "student 2");
			Assert.Equal("False", TestDatabase.Scalar("SELECT isSynced FROM Review").ToString());
			Assert.Equal("staff 2", TestDatabase.Scalar("SELECT operationalNotes FROM Review"));
		}

		[Fact]
		public void StripForSyncKeepsOnlyUnsyncedRows()
		{
			var synced = StartReview();
			// A second review that stays unsynced, for a different inspection and allocation but
			// the same room.
			var pending = reviews.SetupNewReview(DateTime.Now, 11, 21, 5, 30, 1);
			TestDatabase.Execute("UPDATE Review SET isSynced = 1 WHERE reviewId = @p0", synced.ToString());
			// StripDataForSync works on InspectionsForSync.s3db beside the main file, so the test
			// makes that copy itself and overwrites any leftover copy.
			System.IO.File.Copy(System.IO.Path.Combine(TestDatabase.Folder, "Inspections.s3db"), System.IO.Path.Combine(TestDatabase.Folder, "InspectionsForSync.s3db"), true);

			new DatabaseProvider().StripDataForSync();

			// Only the unsynced review survives in the copy; group_concat over a single row is
			// just that one id. The InspectionsToDo table is dropped from the copy altogether.
			Assert.Equal(pending.ToString(), TestDatabase.ScalarIn("InspectionsForSync.s3db", "SELECT group_concat(reviewId) FROM Review"));
			Assert.Equal(0L, TestDatabase.ScalarIn("InspectionsForSync.s3db", "SELECT count(*) FROM sqlite_master WHERE name = 'InspectionsToDo'"));
		}

		[Fact]
		public void ANewReviewWhoseToDoCannotBeUpdatedLeavesNoReviewRow()
		{
			// The trigger aborts any update of InspectionsToDo, so SetupNewReview fails at the
			// step that links the to-do to the review.
			TestDatabase.Execute("CREATE TRIGGER ToDoBusy BEFORE UPDATE ON InspectionsToDo BEGIN SELECT RAISE(ABORT, 'database is busy'); END");

			Assert.Throws<Mono.Data.Sqlite.SqliteException>(() => StartReview());
			// No Review row is left, so the review insert is undone along with the failed to-do
			// update.
			Assert.Equal(0L, TestDatabase.Scalar("SELECT count(*) FROM Review"));
		}

		[Fact]
		public void AReviewAndTheLastInItsRoomGroupKeepToTheirRooms()
		{
			// Rooms 29, 30 and 31 share block 1, but room group 1 holds only rooms 30 and 31. User
			// 5 is added so the reviews can be read with their inspector.
			TestDatabase.Execute(@"
INSERT INTO AcademicYear (academicYearId, name) VALUES (1, '2024');
INSERT INTO Inspection (inspectionId, name, inspectionTypeId, academicYearId) VALUES (10, 'Pre-arrival', 4, 1);
INSERT INTO Block (blockId, name) VALUES (1, 'Block A');
INSERT INTO ResidentialRoom VALUES (29, 'Room 0', 1, 0, 0), (30, 'Room 1', 1, 0, 1), (31, 'Room 2', 1, 0, 2);
INSERT INTO RoomGroup VALUES (1);
INSERT INTO RoomGroupResidentialRoom VALUES (1, 30), (1, 31);
INSERT INTO User (userId, userName, name) VALUES (5, 'tbrown', 'T Brown');");
			var reviewId = StartReview();
			var inGroup = reviews.SetupNewReview(DateTime.Now, 10, 21, 5, 31, 1);
			reviews.SetupNewReview(DateTime.Now, 10, 22, 5, 29, 1);
			// Completes every review except the room-30 one. The room-31 review gets an earlier
			// completed date than the room-29 review.
			TestDatabase.Execute("UPDATE Review SET isCompleted = 1, completedDate = CASE reviewId WHEN @p0 THEN '2024-01-01' ELSE '2024-02-01' END WHERE reviewId <> @p1", inGroup.ToString(), reviewId.ToString());

			// GetReviewOnlyById fills Room from the review's own room 30, "Room 1", and not from a
			// neighbouring room.
			Assert.Equal("Room 1", reviews.GetReviewOnlyById(reviewId).Room.Name);
			// The room-29 review was completed later but sits outside the group, and the room-30
			// review is not completed. That leaves the room-31 review as the last completed one in
			// room 30's group.
			Assert.Equal(inGroup, reviews.GetLastReviewOnlyInRoomGroup(30, 10).Id);
		}

		[Fact]
		public void ReviewItemsTakeTheirOwnRoomsConditionOnceAndTheCurrentReviewFirst()
		{
			// Three review ids; only current and previous are passed to the connectors below, so
			// history from older must be ignored.
			string current = Guid.NewGuid().ToString(), previous = Guid.NewGuid().ToString(), older = Guid.NewGuid().ToString();
			// Template 1 gives items 7 and 8 to residential rooms 30 and 31 and communal rooms 40
			// and 41. Base conditions are 3 and 2 in rooms 30 and 40, and 5 everywhere in rooms 31
			// and 41.
			TestDatabase.Execute(@"
INSERT INTO InventoryItem VALUES (8, 'Chair', 'Desk chair');
INSERT INTO InventoryTemplateItem VALUES (1, 1, 7, 1, 1), (2, 1, 8, 2, 1);
INSERT INTO InventoryTemplateResidentialRoom VALUES (1, 30), (1, 31);
INSERT INTO InventoryTemplateCommunalRoom VALUES (1, 40), (1, 41);
INSERT INTO InventoryItemCondition (inventoryItemId, residentialRoomId, communalRoomId, conditionId) VALUES
  (7, 30, NULL, 3), (7, 31, NULL, 5), (8, 30, NULL, 2), (8, 31, NULL, 5), (7, NULL, 40, 3), (7, NULL, 41, 5), (8, NULL, 40, 2), (8, NULL, 41, 5);
INSERT INTO InventoryItemConditionHistory (residentialRoomId, communalRoomId, inventoryItemId, newConditionId, reviewId) VALUES
  (30, NULL, 7, 2, @p1), (30, NULL, 7, 4, @p0), (31, NULL, 8, 5, @p0), (NULL, 41, 7, 5, @p0), (NULL, 40, 8, 4, @p2);", current, previous, older);
			Func<System.Collections.ObjectModel.Collection<Domain.Entities.InventoryItem>, string> conditions = items => string.Join(" ", items.Select(item => item.InventoryItemID + ":" + item.ConditionID));

			// For room 30, item 7 has history in both current (4) and previous (2); current wins
			// and the item appears once. Item 8's only history is for room 31, so it keeps its
			// base 2.
			Assert.Equal("7:4 8:2", conditions(InventoryItemConnector.GetByResidentialRoomIdAndReview(30, Guid.Parse(current), Guid.Parse(previous))));
			// For communal room 40, item 7's history belongs to room 41, so it keeps base 3. Item
			// 8's history is only in the older review, so it keeps base 2.
			Assert.Equal("7:3 8:2", conditions(InventoryItemConnector.GetByCommunalRoomIdAndReview(40, Guid.Parse(current), Guid.Parse(previous))));
		}

		[Fact]
		public void TasksWithoutAnActionAreFoundAndKeepTheirWholeName()
		{
			var reviewId = StartReview();
			var tasks = new TaskProvider();
			var adHoc = tasks.AddTaskToReview(reviewId, null, "Scuffed wall", "Paint", 7, RoomType.Residential, 30, false);
			var communal = tasks.AddTaskToReview(reviewId, null, "Broken blind", "Replace", 7, RoomType.Communal, 40, false);
			// Every task is flagged outstanding so GetOutStandingTasks has rows to return.
			TestDatabase.Execute("UPDATE Task SET outStandingTask = 1");

			// All three lookups must find tasks created with the null argument, and Title must
			// come back as the whole name "Paint".
			Assert.Equal("Paint", tasks.GetByTaskId(adHoc).Title);
			Assert.Contains(tasks.GetMostRecentTasks(40, 10, reviewId), task => task.Id == communal);
			Assert.Equal("Paint", tasks.GetOutStandingTasks(30, 2, RoomType.Residential).Single(task => task.Id == adHoc).Title);
		}

		[Fact]
		public void StripForSyncRunsAgainOnAStrippedCopy()
		{
			// The copy is made first because StripDataForSync works on InspectionsForSync.s3db.
			System.IO.File.Copy(System.IO.Path.Combine(TestDatabase.Folder, "Inspections.s3db"), System.IO.Path.Combine(TestDatabase.Folder, "InspectionsForSync.s3db"), true);
			var databases = new DatabaseProvider();
			databases.StripDataForSync();

			// The second strip runs on an already stripped copy and must not throw; there is no
			// assertion, because a throw alone fails the test.
			databases.StripDataForSync();
		}

		[Fact]
		public void FirstLoadOfACommunalRoomCarriesOverEveryAdHocTask()
		{
			// Communal room 70 is linked to two tasks from an earlier completed review, both on
			// custom actions for item 7. Room 30 is placed in room group 60.
			TestDatabase.Execute(TestDatabase.Allocation + @"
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

			// With the true flag, loading the communal room for the new review copies every one of
			// those tasks into it.
			new CommunalRoomProvider().GetById(70, 30, 10, true, reviewId, Guid.Empty);

			// The names are sorted before group_concat so the expected text does not depend on row
			// order.
			Assert.Equal("Clean oven,Mend tap", TestDatabase.Scalar("SELECT group_concat(name) FROM (SELECT name FROM Task WHERE reviewId = @p0 ORDER BY name)", reviewId.ToString()));
		}
	}
}
