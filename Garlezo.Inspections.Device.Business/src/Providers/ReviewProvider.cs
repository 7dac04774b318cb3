/*
 * Gives the business layer review setup, lookups, note saving and completion by handing each call
 * to the static ReviewConnector, so all querying and persistence happens in the data layer. The
 * class has no fields, so instances share no state and can be created freely. Any order between
 * calls, such as setting up a review before saving notes or completing it, is left to callers and
 * the connector. Results, including whatever the connector returns for an unknown id, reach the
 * caller unchanged.
 */
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using System;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Business.Providers
{
    /// <summary>
    /// Business-layer facade over the static ReviewConnector; every member passes straight through.
    /// </summary>
    public class ReviewProvider : IReviewProvider
    {
        /// <summary>
        /// The parameter order differs from the connector's: isAdHocInspection moves ahead of
        /// residentialRoomId and academicYearId.
        /// </summary>
        public Guid SetupNewReview(DateTime startDate, int inspectionId, int allocationId, int inspectedByUserId, int residentialRoomId, int academicYearId, bool isAdHocInspection = false)
        {
            // The returned Guid is whatever the connector gives for the new review. Callers that
            // omit isAdHocInspection get false.
            return ReviewConnector.SetupNewReview(startDate, inspectionId, allocationId, inspectedByUserId, isAdHocInspection, residentialRoomId, academicYearId);
        }

        public List<Review> GetCompletedReviewsFiltered(string filter)
        {
            return ReviewConnector.GetCompletedReviewsFiltered(filter);
        }

        public Review GetById(Guid reviewID)
        {
            return ReviewConnector.GetById(reviewID);
        }

        public Review GetLastReviewInRoomGroup(int residentialRoomId, int inspectionId)
        {
            return ReviewConnector.GetLastReviewInRoomGroup(residentialRoomId, inspectionId);
        }

        public void SaveNotes(Guid reviewId, string operationalNotes, string summaryNotes)
        {
            // SaveNotesWithReviewSync takes the same three arguments and calls a different
            // connector method, so any difference between the two lies in the connector.
            ReviewConnector.SaveNotes(reviewId, operationalNotes, summaryNotes);
        }

        public void SaveNotesWithReviewSync(Guid reviewId, string operationalNotes, string summaryNotes)
        {
            ReviewConnector.SaveNotesWithReviewSync(reviewId, operationalNotes, summaryNotes);
        }

        public void SetToDoAsCompleted(Guid reviewId)
        {
            ReviewConnector.SetToDoAsCompleted(reviewId);
        }

        /// <summary>
        /// Always passes true and DateTime.Now to the connector, whatever isCompleted holds.
        /// </summary>
        public void SetAsCompleted(Guid reviewId, int allocationId, int inspectionId, bool isCompleted, string pendingNotes = "")
        {
            // The completion time comes from the device's local clock at the moment of the call.
            // Callers cannot set the three trailing connector flags, which are fixed at false. An
            // omitted pendingNotes reaches the connector as an empty string.
            ReviewConnector.SetAsCompleted(reviewId, allocationId, inspectionId, true, DateTime.Now, pendingNotes, false, false, false);
        }

        public void ClearReview(Guid reviewID)
        {
            ReviewConnector.ClearReview(reviewID);
        }

        public List<Review> GetPreviousByResidentialRoomId(int residentialRoomId)
        {
            return ReviewConnector.GetPreviousByResidentialRoomId(residentialRoomId);
        }

        public List<Review> GetPreviousByResidentialRoomIdAndStudentId(int residentialRoomId, string studentId)
        {
            // studentId is a string here and in GetPreviousByStudentId, so it is forwarded as
            // text, not as a number.
            return ReviewConnector.GetPreviousByResidentialRoomIdAndStudentId(residentialRoomId, studentId);
        }

        public List<Review> GetPreviousByStudentId(string studentId)
        {
            return ReviewConnector.GetPreviousByStudentId(studentId);
        }

        public void SetAsTenantPresent(Guid reviewID, string signature)
        {
            ReviewConnector.SetAsTenantPresent(reviewID, signature);
        }

        public List<Review> GetOpenInspections(string filter)
        {
            return ReviewConnector.GetOpenInspections(filter);
        }

        /// <summary>
        /// The connection string selects the database the sync hash is read from.
        /// </summary>
        public List<ReviewFullDetails> GetFullDetailsForSyncHash(string syncConnectionString)
        {
            // The caller's connection string goes to the connector unchanged. This layer checks
            // neither its format nor whether it is null.
            return ReviewConnector.GetFullDetailsForSyncHash(syncConnectionString);
        }

        public Review GetReviewOnlyById(Guid reviewID)
        {
            return ReviewConnector.GetReviewOnlyById(reviewID);
        }

        public Review GetLastReviewOnlyInRoomGroup(int residentialRoomId, int inspectionId)
        {
            return ReviewConnector.GetLastReviewOnlyInRoomGroup(residentialRoomId, inspectionId);
        }

        public int GetInspectionTypeIdByReviewId(Guid reviewID)
        {
            return ReviewConnector.GetInspectionTypeIdByReviewId(reviewID);
        }

        public void SetupAndCompletePendingReview(List<InspectionToDo> inspections, int inspectedByUserId, DateTime startDate)
        {
            // The whole list goes over in one call, so every inspection in it shares the same
            // inspecting user and start date.
            ReviewConnector.SetupAndCompletePendingReview(inspections, inspectedByUserId, startDate);
        }

        public List<Guid> GetCompletedReviewsIds()
        {
            // The connector method is named GetCompletedReviewIds, without the extra "s" this
            // member's name carries.
            return ReviewConnector.GetCompletedReviewIds();
        }
    }
}
