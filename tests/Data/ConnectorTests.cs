/*
 * Checks connectors directly on a database reset before each test. Rows a connector needs for
 * context are inserted with raw SQL. Each case pins one edge: an empty table, a null room id, a
 * charge with no quantity, and a review stored under the empty Guid.
 */
using System;
using System.Linq;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using Xunit;

namespace Garlezo.Inspections.Device.Tests.Data
{
	/// <summary>
	/// Connectors and the factories behind them on a database made from the seed SQL.
	/// </summary>
	public class ConnectorTests
	{
		public ConnectorTests()
		{
			TestDatabase.Reset();
		}

		[Fact]
		public void MaxActionIdOfAnEmptyTableIsZero()
		{
			// GetMaxId on the empty Action table yields 0, with no null or exception.
			Assert.Equal(0, ActionConnector.GetMaxId());
		}

		[Fact]
		public void ANoteKeepsItsIdAndRoomIdsMayBeNull()
		{
			var notes = new InventoryItemConditionNoteConnector();
			var note = new InventoryItemConditionNote { Id = Guid.NewGuid(), InventoryItemId = 7, ResidentialRoomId = 30, Note = "Chipped", ReviewId = Guid.NewGuid() };
			// The note is inserted and then updated through the same object, so the stored row
			// must keep the Id set here.
			notes.InsertConditionNote(note);
			note.Note = "Chipped leg";
			notes.UpdateConditionNote(note);
			// CommunalRoomId is nulled outside the connector, so the read must cope with a null
			// room id column.
			TestDatabase.Execute("UPDATE InventoryItemConditionNote SET CommunalRoomId = NULL");

			var stored = notes.GetByRoomRoomTypeAndInventoryItemId(30, RoomType.Residential, 7).Single();
			Assert.Equal(note.Id, stored.Id);
			Assert.Equal("Chipped leg", stored.Note);
		}

		[Fact]
		public void AChargeWithoutQuantityCountsOne()
		{
			var reviewId = Guid.NewGuid();
			TestDatabase.Execute("INSERT INTO Review (reviewId) VALUES (@p0)", reviewId.ToString());
			var taskId = TaskConnector.AddToResidentialReview(reviewId, 3001, "Repair", 7, "Scratched top", 30, false);
			// The charge is inserted without a Quantity; the connector must report it as 1.
			TestDatabase.Execute("INSERT INTO Charge (chargeId, taskId, reviewId, amount) VALUES ('c1', @p0, @p1, 5)", taskId.ToString(), reviewId.ToString());

			Assert.Equal(1, TaskConnector.GetByActionIdReviewIdInventoryItemIdAndResidentialRoomId(3001, reviewId, 30).Quantity);
		}

		[Fact]
		public void AReviewWithTheEmptyIdReadsAsBlank()
		{
			TestDatabase.Execute(TestDatabase.Allocation + @"
INSERT INTO Review (reviewId, inspectionId, allocationId, startDate) VALUES ('00000000-0000-0000-0000-000000000000', 10, 20, '2024-01-01');");

			// GetById must find the row stored under Guid.Empty and read its id back unchanged.
			Assert.Equal(Guid.Empty, ReviewConnector.GetById(Guid.Empty).Id);
		}
	}
}
