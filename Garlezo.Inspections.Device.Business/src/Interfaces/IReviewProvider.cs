/*
 * Declares the review operations callers depend on, where SetupNewReview hands back the Guid that
 * later calls take as reviewId or reviewID. Rooms, inspections, allocations, users and academic
 * years are named by int ids and students by string ids. Lookups return Review, List<Review> or
 * List<ReviewFullDetails>, and the setters return nothing.
 */
using System;
using System.Collections.Generic;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IReviewProvider
    {
        /// <summary>
        /// isAdHocInspection defaults to false, so callers that leave it out set up a review that
        /// is not ad hoc.
        /// </summary>
        Guid SetupNewReview(DateTime startDate, int inspectionId, int allocationId, int inspectedByUserId,
            int residentialRoomId, int academicYearId, bool isAdHocInspection = false);

        List<Review> GetCompletedReviewsFiltered(string filter);

        List<Guid> GetCompletedReviewsIds();

        Review GetById(Guid reviewID);

        Review GetLastReviewInRoomGroup(int residentialRoomId, int inspectionId);

        void SaveNotes(Guid reviewId, string operationalNotes, string summaryNotes);

        void SaveNotesWithReviewSync(Guid reviewId, string operationalNotes, string summaryNotes);

        /// <summary>
        /// pendingNotes defaults to an empty string when omitted, and isCompleted is passed
        /// explicitly, so this one call carries both true and false.
        /// </summary>
        void SetAsCompleted(Guid reviewID, int allocationId, int inspectionID, bool isCompleted, string pendingNotes = "");

        void ClearReview(Guid reviewID);

        List<Review> GetPreviousByResidentialRoomId(int residentialRoomId);

        List<Review> GetPreviousByResidentialRoomIdAndStudentId(int residentialRoomId, string studentId);

        List<Review> GetPreviousByStudentId(string studentId);

        void SetAsTenantPresent(Guid reviewID, string signature);

        void SetToDoAsCompleted(Guid reviewID);

        List<Review> GetOpenInspections(string filter);

        /// <summary>
        /// The caller supplies the connection string on each call, choosing which data source is
        /// read for the sync hash.
        /// </summary>
        List<ReviewFullDetails> GetFullDetailsForSyncHash(string syncConnectionString);

        Review GetReviewOnlyById(Guid reviewID);

        Review GetLastReviewOnlyInRoomGroup(int residentialRoomId, int inspectionId);

        int GetInspectionTypeIdByReviewId(Guid reviewID);

        /// <summary>
        /// One inspectedByUserId and one startDate go with the whole list, as no per-item user or
        /// date is passed.
        /// </summary>
        void SetupAndCompletePendingReview(List<InspectionToDo> inspections, int inspectedByUserId, DateTime startDate);
    }
}
