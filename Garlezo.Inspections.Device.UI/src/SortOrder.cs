namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// The key a list is sorted by.
    /// </summary>
    public enum SortOrder
    {
        StudentName,
        Room,
        SubBlock,
        Block,
        Area
    }
}
