namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// Where a recorded signature point lies in its stroke.
    /// </summary>
    public enum SignatureState
    {
        Start,
        Dragging,
        End
    }
}
