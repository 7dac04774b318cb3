/*
 * Reads inspections and to-do entries from the database behind the inherited ConnectionString,
 * binding parameters and passing each open reader to InspectionFactory or InspectionToDoFactory,
 * which turn rows into entities. Every method opens a fresh connection per attempt and makes up to
 * four attempts half a second apart. It turns the last failure into a SqliteException with no
 * message, so callers lose the original error. Several queries keep inspections whose start and
 * end bracket the current time. They split by inspectionTypeId, with 3 on one side and other types
 * on the other, and type 4 is also checked on its own.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;

namespace Garlezo.Inspections.Device.Data.Connectors {
	public class InspectionConnector : DataConnector {
		/// <summary>
		/// Returns whatever InspectionFactory.Parse builds from the joined row, which also carries
		/// the inspection type name; the fresh Inspection created first is replaced on every
		/// successful attempt.
		/// </summary>
		public static Inspection GetById(int inspectionId) {
			var inspection = new Inspection();

			for (int i = 0; i < 4; i++) {
				try {
					using (var connection = new SqliteConnection(ConnectionString)) {
						connection.Open();

						using (var command = new SqliteCommand(
							"SELECT i.inspectionId, i.name, i.endDate, i.startDate, it.inspectionTypeId, it.name AS inspectionTypeName " +
							"FROM Inspection i " +
							"JOIN InspectionType it ON i.inspectionTypeId = it.inspectionTypeId " +
							"WHERE inspectionId = @inspectionId", connection)) {

							command.Parameters.AddWithValue("InspectionId", inspectionId);

							using (var reader = command.ExecuteReader()) {
								inspection = InspectionFactory.Parse(reader);
								reader.Close();
							}
						}
						connection.Close();
					}
					return inspection;
				}
				catch {
					if (i == 3)
						throw new SqliteException();
					Thread.Sleep(500);
				}
			}
			return inspection;
		}

		/// <summary>
		/// Uses strict bounds, unlike the other date filters here: an inspection whose startDate
		/// equals the bound current time is left out, while the NotAdhoc query below uses &lt;= and
		/// &gt;= and would include it.
		/// </summary>
		public static List<Inspection> GetInspectionByAcademicYearAndDate(int academicYearId) {
			var inspections = new List<Inspection>();
			for (int i = 0; i < 4; i++) {
				try {
					using (var connection = new SqliteConnection(ConnectionString)) {
						connection.Open();
						using (var command = new SqliteCommand("SELECT inspectionId, name, endDate, startDate " +
						                                       "FROM Inspection " +
						                                       "WHERE (startDate < @CurrentDate " +
						                                       "AND endDate > @CurrentDate) " +
						                                       "AND academicYearId = @AcademicYearId " +
						                                       "AND inspectionTypeId = 3", connection)) {
							command.Parameters.AddWithValue("AcademicYearId", academicYearId);
							// DateTime.Now is read again on each attempt, so a retried query
							// compares against a slightly later time.
							command.Parameters.AddWithValue("CurrentDate", DateTime.Now);

							using (var reader = command.ExecuteReader()) {
								inspections = InspectionFactory.ParseList(reader);
								reader.Close();
							}
						}
						connection.Close();
					}
					return inspections;
				}
				catch {
					if (i == 3)
						throw new SqliteException();
					Thread.Sleep(500);
				}
			}
			return inspections;
		}

		/// <summary>
		/// Returns current inspections of the year with any type other than 3; this same condition
		/// is the subquery of GetPreviousInspectionsByAcademicYearAndInspections, so the two must
		/// change together to stay complementary.
		/// </summary>
		public static List<Inspection> GetInspectionByAcademicYearAndDateNotAdhoc(int academicYearId) {
			var inspections = new List<Inspection>();
			for (int i = 0; i < 4; i++) {
				try {
					using (var connection = new SqliteConnection(ConnectionString)) {
						connection.Open();

						using (var command = new SqliteCommand("SELECT inspectionId, name, endDate, startDate " +
						                                       "FROM Inspection " +
						                                       "WHERE (startDate <= @CurrentDate " +
						                                       "AND endDate >= @CurrentDate) " +
						                                       "AND academicYearId = @academicYearId " +
						                                       "AND inspectionTypeId != 3", connection)) {
							command.Parameters.AddWithValue("AcademicYearId", academicYearId);
							command.Parameters.AddWithValue("CurrentDate", DateTime.Now);
							using (var reader = command.ExecuteReader()) {
								inspections = InspectionFactory.ParseList(reader);
								reader.Close();
							}
						}

						connection.Close();
					}

					return inspections;
				}
				catch {
					if (i == 3)
						throw new SqliteException();
					Thread.Sleep(500);
				}
			}
			return inspections;

		}

		/// <summary>
		/// Returns every inspection of the year that the method above would not: past and future
		/// ones plus current type 3 ones. For a year holding a current type 1, a current type 3 and
		/// an ended type 2 inspection, the result is the type 3 and type 2 ones.
		/// </summary>
		public static List<Inspection> GetPreviousInspectionsByAcademicYearAndInspections(int academicYearId) {
			var inspections = new List<Inspection>();
			for (int i = 0; i < 4; i++) {
				try {
					using (var connection = new SqliteConnection(ConnectionString)) {
						connection.Open();

						using (var command = new SqliteCommand("SELECT inspectionId, name, endDate, startDate " +
						                                       " FROM Inspection " +
						                                       " WHERE AcademicYearId = @academicYearId" +
						                                       " AND inspectionId NOT IN " +
						                                       "(SELECT inspectionId " +
						                                       "FROM Inspection " +
						                                       "WHERE (startDate <= @CurrentDate " +
						                                       "AND endDate >= @CurrentDate) " +
						                                       "AND academicYearId = @academicYearId " +
						                                       "AND inspectionTypeId != 3)", connection)) {
							command.Parameters.AddWithValue("AcademicYearId", academicYearId);
							command.Parameters.AddWithValue("CurrentDate", DateTime.Now);

							using (var reader = command.ExecuteReader()) {
								inspections = InspectionFactory.ParseList(reader);
								reader.Close();
							}
						}
						connection.Close();
					}

					return inspections;
				}
				catch {
					if (i == 3)
						throw new SqliteException();
					Thread.Sleep(500);
				}
			}
			return inspections;
		}

		/// <summary>
		/// Returns from inside the using blocks, so disposal of the connection closes it without an
		/// explicit Close.
		/// </summary>
		public static List<Inspection> GetAdhocInspectionsByAcademicYear(int academicYearId) {
			for (var i = 0; i < 4; i++) {
				try {
					using (var connection = new SqliteConnection(ConnectionString)) {
						connection.Open();

						using (var command = new SqliteCommand("SELECT inspectionId, name, endDate, startDate " +
						                                       "FROM Inspection " +
						                                       "WHERE AcademicYearId = @AcademicYearId " +
						                                       "AND inspectionTypeId = 3 " +
						                                       "AND (startDate <= @CurrentDate " +
						                                       "AND endDate >= @CurrentDate)", connection)) {
							command.Parameters.AddWithValue("AcademicYearId", academicYearId);
							command.Parameters.AddWithValue("CurrentDate", DateTime.Now);

							using (var reader = command.ExecuteReader()) {
								var inspections = InspectionFactory.ParseList(reader);
								reader.Close();
								return inspections;
							}
						}
					}
				}
				catch (Exception) {
					if (i == 3)
						throw new SqliteException();
					Thread.Sleep(500);
				}
			}
			return new List<Inspection>();
		}

		/// <summary>
		/// Offers current inspections other than types 3 and 4 that have no Review row yet for the
		/// room's allocation, across all academic years.
		/// </summary>
		public static List<Inspection> GetInspectionsForAdhoc(Room room) {
			for (var i = 0; i < 4; i++) {
				try {
					using (var connection = new SqliteConnection(ConnectionString)) {
						connection.Open();

						using (var command = new SqliteCommand(
							"SELECT inspectionId, name, endDate, startDate FROM Inspection " +
							"WHERE inspectionId NOT IN (SELECT inspectionID FROM Review WHERE AllocationId = @AllocationId)" +
							" AND inspectionTypeId != 3 AND (startDate <= @CurrentDate AND endDate >= @CurrentDate)" +
							" AND inspectionTypeId != 4", connection)) {

							// A null room throws here inside the try, so it is retried like a
							// database error and surfaces as a SqliteException after about 1.5
							// seconds.
							command.Parameters.AddWithValue("allocationId", room.AllocationId);
							command.Parameters.AddWithValue("CurrentDate", DateTime.Now);

							using (var reader = command.ExecuteReader()) {
								var inspections = InspectionFactory.ParseList(reader);
								reader.Close();
								return inspections;
							}
						}
					}
				}
				catch (Exception) {
					if (i == 3)
						throw new SqliteException();
					Thread.Sleep(500);
				}
			}
			return new List<Inspection>();
		}

		/// <summary>
		/// Date parts only are compared, against the device's local date as with DateTime.Now used
		/// by the other queries.
		/// </summary>
		public static bool IsValidPreArrivalInspection() {
			var result = true;
			for (var i = 0; i < 4; i++) {
				try {
					using (var connection = new SqliteConnection(ConnectionString)) {
						connection.Open();

						// SELECT * only feeds HasRows; no column is read.
						using (var command = new SqliteCommand("SELECT * FROM Inspection i" +
						                                       " INNER JOIN InspectionType it ON i.inspectionTypeId = it.inspectionTypeId" +
						                                       " WHERE it.InspectionTypeId = 4 AND " +
						                                       " strftime('%Y-%m-%d', I.StartDate) <= date('now', 'localtime') and strftime('%Y-%m-%d', I.EndDate) >= date('now', 'localtime') ",
							connection)) {
							using (var reader = command.ExecuteReader()) {
								// True when at least one type 4 inspection covers today, false
								// when none does. An inspection ending today still counts, because
								// its end date equals today's date and the test is >=.
								result = reader.HasRows;
								reader.Close();
							}
						}
						connection.Close();
					}
					return result;
				}
				catch {
					if (i == 3)
						throw new SqliteException();
					Thread.Sleep(500);
				}
			}
			return result;
		}

		public static List<InspectionToDo> GetInspectionToDoByAllocationId(int allocationId) {
			for (var i = 0; i < 4; i++) {
				try {
					using (var connection = new SqliteConnection(ConnectionString)) {
						connection.Open();

						// isOpen<> 1 drops rows where isOpen is NULL as well as 1, because a
						// comparison with NULL is not true in SQL; only inspectionTypeId 1 rows
						// for the given allocation are returned.
						using (var command = new SqliteCommand("SELECT * FROM InspectionsToDo where inspectionTypeId = 1 and isOpen<> 1 and allocationId = @allocationId;",
							connection)) {
							command.Parameters.AddWithValue("allocationId", allocationId);

							using (var reader = command.ExecuteReader()) {
								var list = InspectionToDoFactory.ParseList(reader);
								reader.Close();
								return list;
							}
						}
					}
				}
				catch (Exception) {
					if (i == 3)
						throw new SqliteException();
					Thread.Sleep(500);
				}
			}
			return new List<InspectionToDo>();
		}

	}
}
