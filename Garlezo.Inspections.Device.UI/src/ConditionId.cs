namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// The condition ids of the Condition table. Unknown (0) is what the condition queries give
    /// when an item has no recorded condition.
    /// </summary>
    public enum ConditionId
    {
        Unknown = 0,
        Unspecified = 1,
        New = 2,
        Good = 3,
        Poor = 4,
        Replace = 5
    }
}
