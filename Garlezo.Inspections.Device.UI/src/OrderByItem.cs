namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// One entry of Main's order-by spinner. The spinner shows ToString, which is Text.
    /// </summary>
    public class OrderByItem
    {
        public SortOrder OrderBy { get; set; }

        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
