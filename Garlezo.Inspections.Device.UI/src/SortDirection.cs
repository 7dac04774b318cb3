namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// Main stores the direction by name (pref "SortDirection"), so Asc and Desc are the names
    /// that are written and parsed.
    /// </summary>
    public enum SortDirection
    {
        Asc,
        Desc
    }
}
