// Stand-in for the Android.Text and Android.Text.Style APIs (SpannableString, input filters, UnderlineSpan).
namespace Android.Text
{
    public enum SpanTypes
    {
        ExclusiveExclusive = 33
    }

    /// <summary>
    /// The text, and whether an UnderlineSpan was set on it (the only span the app uses).
    /// </summary>
    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string text;

        public SpannableString(string source)
        {
            text = source ?? string.Empty;
        }

        internal bool Underlined { get; private set; }

        public int Length() => text.Length;

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            Underlined |= what is Style.UnderlineSpan;
        }

        public override string ToString() => text;
    }

    public interface IInputFilter
    {
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        private readonly int max;

        public InputFilterLengthFilter(int max)
        {
            this.max = max;
        }

        internal string Filter(string text) => text.Length > max ? text.Substring(0, max) : text;
    }
}

namespace Android.Text.Style
{
    public class UnderlineSpan : Java.Lang.Object
    {
    }
}
