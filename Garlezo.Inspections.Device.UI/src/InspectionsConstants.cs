namespace InspectionsConstants
{
    /// <summary>
    /// The resources some adapters reach by this name are the app's own. The row check box of
    /// area_fragment_item is the one SyncSelection looks up as ItemCheckBoxList, so both names
    /// give the same id.
    /// </summary>
    public class Resource : Garlezo.Inspections.Device.UI.Resource
    {
        public new class Id : Garlezo.Inspections.Device.UI.Resource.Id
        {
            public const int chkAreaSelected = ItemCheckBoxList;
        }
    }
}
