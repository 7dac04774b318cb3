namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// The key a list is sorted by. Main offers the first five names; the list adapters spell
    /// the same keys in other ways, so each other spelling is an alias of the same value.
    /// </summary>
    public enum SortOrder
    {
        StudentName,
        Room,
        SubArea,
        Block,
        Site,
        NAME = StudentName,
        Name = StudentName,
        APARTMENT_NO = Room,
        Number = Room,
        RoomNumber = Room,
        SubBlock = SubArea,
        SUB_BLOCK = SubArea,
        BLOCK = Block,
        Area = Site,
        AREA = Site
    }
}
