namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// The Main tab that is remembered in pref "selectedInspectionTab". The names are stored and
    /// compared as text, so they must not change.
    /// </summary>
    public enum SelectedInspectionTab
    {
        DueInspections,
        AdhocInspections,
        PreArrivalInspections
    }
}
