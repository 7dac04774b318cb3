// Stand-in for the Java.Lang API of the Android platform (Object, ICharSequence, Thread).
using System.Threading;

namespace Java.Lang
{
    /// <summary>
    /// Base of platform objects; wraps a plain value for the implicit conversions.
    /// </summary>
    public class Object : System.IDisposable
    {
        private readonly object value;

        public Object()
        {
        }

        internal Object(object value)
        {
            this.value = value;
        }

        public static implicit operator Object(int value) => new Object(value);

        public static implicit operator Object(long value) => new Object(value);

        public static implicit operator Object(bool value) => new Object(value);

        public static implicit operator Object(string value) => value == null ? null : new Object(value);

        public void Dispose()
        {
        }

        public override string ToString() => value != null ? value.ToString() : base.ToString();
    }

    public interface ICharSequence
    {
        int Length();
    }

    public class Thread : Object
    {
        public static void Sleep(long millis)
        {
            System.Threading.Thread.Sleep((int)millis);
        }
    }
}
