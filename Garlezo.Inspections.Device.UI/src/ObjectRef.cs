namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// Wraps a managed value in a Java.Lang.Object so it can pass where a Java object is
    /// required, such as the group and child items of the expandable list adapters. Value is set
    /// once, in the constructor.
    /// </summary>
    public class ObjectRef<T> : Java.Lang.Object
    {
        public ObjectRef(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
