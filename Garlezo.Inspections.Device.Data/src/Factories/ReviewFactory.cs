/*
 * Turns rows from a SqliteDataReader into Review or ReviewFullDetails objects. Parse hands the
 * reader to ParseList and keeps the first review it returns. ParseList and ParseListOfFullDetails
 * each walk the reader forward once and skip rows by their ReviewId. Required columns are
 * converted without checks, while optional ones go through HasColumn tests with fallback values.
 * Both list methods close the reader when they finish, so a reader serves exactly one call and
 * cannot be read again afterwards.
 */
using System;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;
using System.Collections.Generic;
namespace Garlezo.Inspections.Device.Data.Factories
{
	/// <summary>
	/// Review factory.
	/// </summary>
	internal class ReviewFactory
	{
		/// <summary>
		/// Parse the specified dataReader.
		/// </summary>
		/// <param name="dataReader">Data reader.</param>
		public static Review Parse(SqliteDataReader dataReader)
		{
			// Empty reader gives a blank Review, as does a reader whose rows all carry the
			// empty-Guid ReviewId, since ParseList skips those rows.
			if(!dataReader.HasRows){
				return new Review();
			}

			// ParseList drains every remaining row and closes the reader, so any rows after the
			// first kept one are read and then discarded.
			var reviewList = ParseList(dataReader);
			return reviewList.Count > 0 ? reviewList[0] : new Review();
		}

		public static List<Review> ParseList(SqliteDataReader dataReader)
		{
			var reviewList = new List<Review>();
			while(dataReader.Read()){
			   Review review = new Review();
			   // Rows whose ReviewId text equals the all-zero Guid are skipped, so the returned
			   // list can be shorter than the row count.
			   if(dataReader["ReviewId"].ToString() != Guid.Empty.ToString())
				{
                    // ReviewID, InspectionID and StartDate are required. A missing column or a
                    // DBNull value makes the conversion throw, which aborts the whole list rather
                    // than skipping just that row.
                    review.Id = System.Guid.Parse(System.Convert.ToString(dataReader["ReviewID"]));
					review.InspectionID = System.Convert.ToInt32(dataReader["InspectionID"]);
                    review.StartDate = System.Convert.ToDateTime(dataReader["StartDate"]);

					// Only the exact text "True" counts here, while IsAdHoc below compares
					// case-insensitively.
					review.TenantPresent = dataReader.GetOrdinal("TenantPresent") != -1 && dataReader["TenantPresent"].ToString() == "True" ? true : false;
                    

                    // Room details are filled only when the query includes ResidentialRoomID. Then
                    // all the listed room columns must be present too, or the indexer fails.
                    if(dataReader.HasColumn("ResidentialRoomID"))
                    {
                        // The nested Room is built from the same row as its review. Only
                        // AllocationID has a fallback when its column is absent; every other room
                        // column here is read directly.
                        Room reviewRoom = new Room();
                        reviewRoom.Id = System.Convert.ToInt32(dataReader["ResidentialRoomID"]);
                        reviewRoom.Name = System.Convert.ToString(dataReader["RoomName"]);
                        reviewRoom.Block = System.Convert.ToString(dataReader["BlockName"]);
						reviewRoom.KxStudentId = System.Convert.ToInt32(dataReader["KxStudentId"]);
						reviewRoom.StudentId = System.Convert.ToString(dataReader["StudentId"]);
						reviewRoom.StudentName = System.Convert.ToString(dataReader["StudentName"]);
                        // An empty ReviewID would give Guid.Empty here, but it would already have
                        // failed Guid.Parse when review.Id was set above.
                        reviewRoom.ReviewId = string.IsNullOrEmpty(System.Convert.ToString(dataReader["ReviewID"])) ? Guid.Empty : System.Guid.Parse(System.Convert.ToString(dataReader["ReviewID"]));
                        reviewRoom.DisplayOrder = System.Convert.ToInt32(dataReader["DisplayOrder"]);
                        // The fallback here is 0, whereas RoomFactory.ParseList uses -1 for a
                        // missing AllocationID. A column that is present but DBNull still throws.
                        reviewRoom.AllocationId = dataReader.HasColumn("AllocationID") ? System.Convert.ToInt32(dataReader["AllocationID"]) : 0;
                        // Copied from the review so that the room and its review carry the same
                        // inspection id.
                        reviewRoom.InspectionId = review.InspectionID;
                        review.Room = reviewRoom;
                    }                   
				   
					// The value is lowercased before the comparison, so "True" and "TRUE" both
					// match, but a stored "1" gives false.
					review.IsAdHoc = (dataReader.HasColumn("IsAdHoc") && dataReader["IsAdHoc"].ToString().ToLower() == "true") ? true : false;
					
					// Overwrites the StartDate set above. The DateTime.Now fallback applies only
					// when the column is absent.
					review.StartDate = dataReader.HasColumn("StartDate") ? System.Convert.ToDateTime(dataReader["StartDate"])
						                                          : System.DateTime.Now;
					// DBNull converts to empty text, so an absent column, a NULL and an empty
					// string all end up as string.Empty. These text properties are therefore never
					// null.
					review.OperationalNotes = dataReader.HasColumn("OperationalNotes") && !string.IsNullOrEmpty(dataReader["OperationalNotes"].ToString()) ? dataReader["OperationalNotes"].ToString() : string.Empty;
					review.SummaryNotes = dataReader.HasColumn("SummaryNotes") && !string.IsNullOrEmpty(dataReader["SummaryNotes"].ToString()) ? dataReader["SummaryNotes"].ToString() : string.Empty;
					review.AcademicYear = dataReader.HasColumn("AcademicYearName") && !string.IsNullOrEmpty(dataReader["AcademicYearName"].ToString()) ? dataReader["AcademicYearName"].ToString() : string.Empty;
					review.InspectionName = dataReader.HasColumn("InspectionName") && !string.IsNullOrEmpty(dataReader["InspectionName"].ToString()) ? dataReader["InspectionName"].ToString() : string.Empty;
					review.InspectedByName = dataReader.HasColumn("InspectedByName") && !string.IsNullOrEmpty(dataReader["InspectedByName"].ToString()) ? dataReader["InspectedByName"].ToString() : string.Empty;
					// -1 marks an unknown inspector.
					review.InspectedByUserID = dataReader.HasColumn("InspectedByUserID") && !string.IsNullOrEmpty(dataReader["InspectedByUserID"].ToString()) ? System.Convert.ToInt32(dataReader["InspectedByUserID"]) : -1;
                    // Only rows that passed the ReviewId check reach the list.
                    reviewList.Add(review);
				}
			}

			// Closes the reader, so the caller cannot reuse it after this call.
			dataReader.Close();

			return reviewList;
		}

        /// <summary>
        /// Follows the same row walk and skip rule as ParseList, but fills ReviewFullDetails. It
        /// adds status flags, pending notes and a completed date, and it builds no Room and reads
        /// no name columns.
        /// </summary>
        public static List<ReviewFullDetails> ParseListOfFullDetails (SqliteDataReader dataReader)
        {
            var reviewFullDetailsList = new List<ReviewFullDetails>();

            while (dataReader.Read()){
                ReviewFullDetails reviewFullDetails = new ReviewFullDetails();
                // Same empty-Guid skip as ParseList.
                if (dataReader["ReviewId"].ToString() != Guid.Empty.ToString())
                {
                    reviewFullDetails.Id = System.Guid.Parse(System.Convert.ToString(dataReader["ReviewID"]));
                    reviewFullDetails.InspectionID = System.Convert.ToInt32(dataReader["InspectionID"]);
                    // As in ParseList, this StartDate is overwritten a few lines below. The
                    // fallback applies only when the column is absent.
                    reviewFullDetails.StartDate = System.Convert.ToDateTime(dataReader["StartDate"]);

                    reviewFullDetails.TenantPresent = dataReader.GetOrdinal("TenantPresent") != -1 && dataReader["TenantPresent"].ToString() == "True" ? true : false;

                    reviewFullDetails.IsAdHoc = (dataReader.HasColumn("IsAdHoc") && dataReader["IsAdHoc"].ToString().ToLower() == "true") ? true : false;

                    reviewFullDetails.StartDate = dataReader.HasColumn("StartDate") ? System.Convert.ToDateTime(dataReader["StartDate"])
                                                                                : System.DateTime.Now;
                    reviewFullDetails.OperationalNotes = dataReader.HasColumn("OperationalNotes") && !string.IsNullOrEmpty(dataReader["OperationalNotes"].ToString()) ? dataReader["OperationalNotes"].ToString() : string.Empty;
                    reviewFullDetails.SummaryNotes = dataReader.HasColumn("SummaryNotes") && !string.IsNullOrEmpty(dataReader["SummaryNotes"].ToString()) ? dataReader["SummaryNotes"].ToString() : string.Empty;
                    // -1 stands for an inspector that is absent or empty, matching ParseList.
                    reviewFullDetails.InspectedByUserID = dataReader.HasColumn("InspectedByUserID") && !string.IsNullOrEmpty(dataReader["InspectedByUserID"].ToString()) ? System.Convert.ToInt32(dataReader["InspectedByUserID"]) : -1;

                    // All three flags use a case-insensitive text match. For example, "True"
                    // becomes "true" and gives true, while "1", an empty value or a missing column
                    // gives false.
                    reviewFullDetails.IsOpen = dataReader.HasColumn("IsOpen") && dataReader["IsOpen"].ToString().ToLower() == "true" ? true : false;
                    reviewFullDetails.IsCompleted = dataReader.HasColumn("IsCompleted") && dataReader["IsCompleted"].ToString().ToLower() == "true" ? true : false;
                    reviewFullDetails.IsSynced = dataReader.HasColumn("IsSynced") && dataReader["IsSynced"].ToString().ToLower() == "true" ? true : false;
                    // PendingNotes follows the same empty-to-string.Empty rule as the other text
                    // columns.
                    reviewFullDetails.PendingNotes = dataReader.HasColumn("PendingNotes") && !string.IsNullOrEmpty(dataReader["PendingNotes"].ToString()) ? dataReader["PendingNotes"].ToString() : string.Empty;
                    // A missing or empty CompletedDate becomes DateTime.MinValue rather than null.
                    reviewFullDetails.CompletedDate = dataReader.HasColumn("CompletedDate") && !string.IsNullOrEmpty(dataReader["CompletedDate"].ToString()) ? System.Convert.ToDateTime(dataReader["CompletedDate"]) : System.DateTime.MinValue;
                    // The row is added only once every field has been set; an exception on any
                    // conversion above ends the method before this point.
                    reviewFullDetailsList.Add(reviewFullDetails);
                }
            }

            // Closes the reader before returning.
            dataReader.Close();

            // The reader is already closed by the time this list is returned.
            return reviewFullDetailsList;
        }
	}
}
