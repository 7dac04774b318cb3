namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// Main stores the direction by name (pref "SortDirection"), so Asc and Desc are the names
    /// that are written and parsed. Ascending and ASCENDING are the adapters' spellings of Asc.
    /// </summary>
    public enum SortDirection
    {
        // ToString gives one of the names of a value that has several. On Mono that is the
        // second declared of these three (a binary search over the names sorted by value), so
        // Asc is declared second and Main stores "Asc".
        Ascending,
        Asc = Ascending,
        ASCENDING = Ascending,
        Desc
    }
}
