// Stand-in for the Android.Views and Android.Views.InputMethods APIs (View, ViewGroup, LayoutInflater, Window, key and touch events).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Center = 17,
        Left = 3
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    [Flags]
    public enum WindowManagerFlags
    {
        LayoutInScreen = 0x100,
        LayoutNoLimits = 0x200,
        Fullscreen = 0x400
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public enum Keycode
    {
        Back = 4,
        Num0 = 7,
        Num1 = 8,
        Num2 = 9,
        Num3 = 10,
        Num4 = 11,
        Num5 = 12,
        Num6 = 13,
        Num7 = 14,
        Num8 = 15,
        Num9 = 16,
        Enter = 66,
        Del = 67
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    public interface IViewParent
    {
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float x;
        private readonly float y;

        internal MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public MotionEventActions Action { get; }

        public float GetX() => x;

        public float GetY() => y;
    }

    public class View : Java.Lang.Object
    {
        private static readonly Dictionary<Type, bool> Draws = new Dictionary<Type, bool>();
        private int width;
        private int height;
        private bool invalidated = true;

        public View(Context context)
        {
            Context = context;
        }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<KeyEventArgs> KeyPress;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public Java.Lang.Object Tag { get; set; }

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Clickable { get; set; }

        public bool Focusable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public IViewParent Parent => ParentView;

        public int Height => height;

        public bool HasFocus => Window?.Focused == this;

        public IBinder WindowToken => Window?.Token;

        internal int Width => width;

        internal bool HasClickHandler => Click != null;

        internal ViewGroup ParentView { get; set; }

        internal ViewGroup.LayoutParams LayoutParameters { get; set; }

        internal Color? BackgroundColor { get; private set; }

        /// <summary>
        /// The window the view is attached to, through its root.
        /// </summary>
        internal virtual Window Window => ParentView?.Window;

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        /// <summary>
        /// Padding is ignored in this stub, unlike Android, where it insets the view's content.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void Invalidate()
        {
            invalidated = true;
        }

        public View FindViewById(int id) => FindView(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        internal virtual View FindView(int id) => Id == id ? this : null;

        internal virtual bool PerformClick()
        {
            if (Click == null)
            {
                return false;
            }

            Click(this, EventArgs.Empty);
            return true;
        }

        internal bool PerformLongClick()
        {
            var args = new LongClickEventArgs(true);
            LongClick?.Invoke(this, args);
            return LongClick != null && args.Handled;
        }

        /// <summary>
        /// Gives the key to the KeyPress handlers; true when one of them handled it.
        /// </summary>
        internal bool DispatchKey(KeyEvent e)
        {
            if (KeyPress == null)
            {
                return false;
            }

            var args = new KeyEventArgs(true, e.KeyCode, e);
            KeyPress(this, args);
            return args.Handled;
        }

        internal void RaiseFocusChange(bool hasFocus)
        {
            FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
        }

        /// <summary>
        /// Layout: gives the view its size (calling OnSizeChanged when it changes) and draws it
        /// when it was invalidated.
        /// </summary>
        internal virtual void Layout(int w, int h)
        {
            if (w != width || h != height)
            {
                var oldw = width;
                var oldh = height;
                width = w;
                height = h;
                invalidated = true;
                OnSizeChanged(w, h, oldw, oldh);
            }

            if (invalidated)
            {
                invalidated = false;
                if (w > 0 && h > 0 && DrawsItself())
                {
                    // OnDraw gets a new blank bitmap of the view's size each time, and what it
                    // draws is neither kept nor shown anywhere.
                    OnDraw(new Canvas(Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888)));
                }
            }
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>
        /// Only views that override OnDraw are drawn (onto a bitmap of their size).
        /// </summary>
        private bool DrawsItself()
        {
            lock (Draws)
            {
                if (!Draws.TryGetValue(GetType(), out var draws))
                {
                    draws = GetType().GetMethod(nameof(OnDraw), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).DeclaringType != typeof(View);
                    Draws[GetType()] = draws;
                }

                return draws;
            }
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }

            public Keycode KeyCode { get; }

            public KeyEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        protected ViewGroup(Context context) : base(context)
        {
        }

        internal List<View> Children { get; } = new List<View>();

        public void AddView(View child)
        {
            AddView(child, null);
        }

        public void AddView(View child, LayoutParams @params)
        {
            if (child.ParentView != null)
            {
                // Android throws IllegalStateException with this message; this stub throws
                // InvalidOperationException.
                throw new InvalidOperationException("The specified child already has a parent.");
            }

            if (@params != null)
            {
                child.LayoutParameters = @params;
            }

            Children.Add(child);
            child.ParentView = this;
        }

        internal void RemoveChildren()
        {
            Children.ForEach(c => c.ParentView = null);
            Children.Clear();
        }

        internal override View FindView(int id)
        {
            if (Id == id)
            {
                return this;
            }

            foreach (var child in Children)
            {
                var found = child.FindView(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Children fill their parent unless the layout gives a size in dp or px.
        /// </summary>
        internal override void Layout(int w, int h)
        {
            base.Layout(w, h);
            foreach (var child in Children.ToList())
            {
                if (child.Visibility != ViewStates.Gone)
                {
                    var p = child.LayoutParameters;
                    // WrapContent and MatchParent are both below zero, so a wrap_content child
                    // gets its parent's full size, unlike Android, which measures it.
                    child.Layout(p != null && p.Width > 0 ? p.Width : w, p != null && p.Height > 0 ? p.Height : h);
                }
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    /// <summary>
    /// Builds views from the layout XML files; ids are resolved through the app's Resource.Id.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var file = AppResources.File("Layout", "layout", resource);
            var view = Create(XDocument.Load(file).Root, file);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }

            return view;
        }

        private static string Attr(XElement e, string name) => (string)e.Attribute(AndroidNs + name);

        private static int Size(string value)
        {
            // A missing size counts as match_parent, unlike Android, where inflating an element
            // without layout_width or layout_height fails.
            if (value == null || value == "match_parent" || value == "fill_parent")
            {
                return ViewGroup.LayoutParams.MatchParent;
            }

            if (value == "wrap_content")
            {
                return ViewGroup.LayoutParams.WrapContent;
            }

            // Any unit is dropped and the leading digits are taken as pixels with no density
            // scaling: "48dp" gives 48 and "1.5dp" gives 1, while Android scales dp by the screen
            // density.
            return int.TryParse(new string(value.TakeWhile(char.IsDigit).ToArray()), out var size) ? size : ViewGroup.LayoutParams.MatchParent;
        }

        private static string Text(string value)
        {
            if (value == null || !value.StartsWith("@string/"))
            {
                return value;
            }

            var name = value.Substring("@string/".Length);
            var dir = System.IO.Path.Combine(AppResources.AppDir, "Resources", "values");
            return Directory.GetFiles(dir, "*.xml")
                .SelectMany(f => XDocument.Load(f).Root.Elements("string"))
                .FirstOrDefault(s => (string)s.Attribute("name") == name)?.Value ?? throw new KeyNotFoundException($"No string resource {name}");
        }

        private static Type ViewType(string tag, string file)
        {
            var type = tag.Contains(".")
                ? AppResources.App.GetType(tag) ?? typeof(View).Assembly.GetType(tag)
                : typeof(View).Assembly.GetType("Android.Widget." + tag) ?? typeof(View).Assembly.GetType("Android.Views." + tag);
            if (type == null || type.IsAbstract || !typeof(View).IsAssignableFrom(type))
            {
                throw new InvalidOperationException($"{file}: Error inflating class {tag}");
            }

            return type;
        }

        private View Create(XElement e, string file)
        {
            View view;
            if (e.Name.LocalName == "include")
            {
                var layout = ((string)e.Attribute("layout")).Substring("@layout/".Length);
                view = Inflate(AppResources.Value("Layout", layout), null, false);
            }
            else
            {
                view = (View)Activator.CreateInstance(ViewType(e.Name.LocalName, file), context);
                foreach (var child in e.Elements())
                {
                    var group = view as ViewGroup ?? throw new InvalidOperationException($"{file}: {e.Name.LocalName} cannot have children");
                    group.AddView(Create(child, file));
                }
            }

            var id = Attr(e, "id");
            if (id != null && !id.StartsWith("@android:"))
            {
                view.Id = AppResources.Value("Id", id.Substring(id.IndexOf('/') + 1));
            }

            // Layout parameters are set from the XML even when the view is inflated without a
            // root, unlike Android, which drops the root element's layout attributes in that case.
            view.LayoutParameters = new ViewGroup.LayoutParams(Size(Attr(e, "layout_width")), Size(Attr(e, "layout_height")));
            switch (Attr(e, "visibility"))
            {
                case "invisible": view.Visibility = ViewStates.Invisible; break;
                case "gone": view.Visibility = ViewStates.Gone; break;
            }

            if (Attr(e, "enabled") == "false")
            {
                view.Enabled = false;
            }

            if (view is TextView text)
            {
                if (Attr(e, "text") != null)
                {
                    text.Text = Text(Attr(e, "text"));
                }

                text.Hint = Text(Attr(e, "hint"));
            }

            if (view is CheckBox check)
            {
                check.Checked = Attr(e, "checked") == "true";
            }

            if (view is ImageView image && Attr(e, "src") != null)
            {
                image.Image = Attr(e, "src").Substring(Attr(e, "src").IndexOf('/') + 1);
            }

            return view;
        }
    }

    /// <summary>
    /// The window of an activity or a dialog: a root frame holding the content view.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            Content = new Root(context, this);
        }

        internal ViewGroup Content { get; }

        internal IBinder Token { get; } = new BinderToken();

        internal View Focused { get; private set; }

        /// <summary>
        /// Always true, and it never throws when called after the content is set, unlike Android.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;

        /// <summary>
        /// The flags are ignored here.
        /// </summary>
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
        }

        /// <summary>
        /// The background drawable is ignored here.
        /// </summary>
        public void SetBackgroundDrawable(Drawable drawable)
        {
        }

        internal void SetContentView(int layoutResID)
        {
            Focus(null);
            Content.RemoveChildren();
            new LayoutInflater(Content.Context).Inflate(layoutResID, Content, true);
        }

        /// <summary>
        /// Moves the focus, telling the view that loses it and the one that gains it.
        /// </summary>
        internal void Focus(View view)
        {
            var old = Focused;
            if (old == view)
            {
                return;
            }

            Focused = view;
            old?.RaiseFocusChange(false);
            view?.RaiseFocusChange(true);
        }

        private sealed class BinderToken : IBinder
        {
        }

        private sealed class Root : FrameLayout
        {
            private readonly Window window;

            internal Root(Context context, Window window) : base(context)
            {
                this.window = window;
            }

            internal override Window Window => window;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    /// <summary>
    /// There is no soft keyboard; hiding it always succeeds.
    /// </summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}
