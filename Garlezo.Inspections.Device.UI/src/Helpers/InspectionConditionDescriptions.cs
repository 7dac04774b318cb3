using System.Linq;
using System.Collections.ObjectModel;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.UI.Helpers
{
    /// <summary>
    /// The condition names from the Condition table, read once when this is built, looked up by
    /// condition id for the condition labels of the inspection lists.
    /// </summary>
    public class InspectionConditionDescriptions
    {
        private readonly Collection<Condition> conditions;

        public InspectionConditionDescriptions(IConditionProvider conditionProvider)
        {
            conditions = conditionProvider.GetConditions();
        }

        /// <summary>
        /// An id with no row in the Condition table gives an empty description.
        /// </summary>
        public string GetConditionDescription(ConditionId conditionId)
        {
            var condition = conditions.FirstOrDefault(x => x.CurrentConditionID == (int)conditionId);

            return condition == null ? string.Empty : condition.CurrentConditionName;
        }
    }
}
