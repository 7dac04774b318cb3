// Stand-in for the Android.Widget API (text views, buttons, images, layouts, lists, spinners and their adapters).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public enum LayoutRules
    {
        Below = 3
    }

    public class TextView : View
    {
        private string text = string.Empty;
        private Java.Lang.ICharSequence formatted;
        private IInputFilter[] filters = new IInputFilter[0];

        public TextView(Context context) : base(context)
        {
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2
        }

        /// <summary>
        /// Set text passes through the input filters (e.g. the length limit).
        /// </summary>
        public string Text
        {
            get => text;
            set
            {
                var t = value ?? string.Empty;
                // Only length filters are applied and any other filter is ignored, unlike Android,
                // whose SetText runs every filter.
                foreach (var lengthFilter in filters.OfType<InputFilterLengthFilter>())
                {
                    t = lengthFilter.Filter(t);
                }

                text = t;
                formatted = null;
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => formatted ?? new SpannableString(text);
            set
            {
                Text = value?.ToString();
                formatted = value;
            }
        }

        public GravityFlags Gravity { get; set; }

        internal string Hint { get; set; }

        internal bool Underlined => formatted is SpannableString s && s.Underlined;

        internal Color? TextColor { get; private set; }

        /// <summary>
        /// The buffer type is ignored.
        /// </summary>
        public void SetText(string text, BufferType type)
        {
            Text = text;
        }

        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            TextFormatted = text;
        }

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        /// <summary>
        /// Single-line mode is ignored here.
        /// </summary>
        public void SetSingleLine(bool singleLine)
        {
        }

        public void SetFilters(IInputFilter[] filters)
        {
            this.filters = filters ?? new IInputFilter[0];
        }

        public void SetWidth(int pixels)
        {
            // The width goes into the layout parameters, unlike Android, which fixes the
            // TextView's minimum and maximum width and leaves the layout parameters alone.
            LayoutParameters = new ViewGroup.LayoutParams(pixels, LayoutParameters?.Height ?? ViewGroup.LayoutParams.WrapContent);
        }

        public void SetHeight(int pixels)
        {
            LayoutParameters = new ViewGroup.LayoutParams(LayoutParameters?.Width ?? ViewGroup.LayoutParams.WrapContent, pixels);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
            FocusableInTouchMode = true;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
        }
    }

    public class CheckBox : Button
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public bool Checked { get; set; }

        /// <summary>
        /// A click toggles the box before the Click handlers run.
        /// </summary>
        internal override bool PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
            // Always true, unlike Android, whose CompoundButton returns whether a click listener
            // ran.
            return true;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>
        /// What the view shows: a drawable name or "bitmap WxH".
        /// </summary>
        internal string Image { get; set; }

        public void SetImageResource(int resId)
        {
            Image = Host.AppResources.Name("Drawable", resId) ?? $"0x{resId:x8}";
        }

        public void SetImageBitmap(Bitmap bm)
        {
            Image = bm == null ? null : $"bitmap {bm.Width}x{bm.Height}";
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
            Clickable = true;
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            internal Dictionary<LayoutRules, int> Rules { get; } = new Dictionary<LayoutRules, int>();

            public void AddRule(LayoutRules verb, int anchor)
            {
                Rules[verb] = anchor;
            }
        }
    }

    public interface IAdapter
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }

        int GetChildrenCount(int groupPosition);

        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();

        public void NotifyDataSetInvalidated() => Changed?.Invoke();
    }

    /// <summary>
    /// Rows are the given layout (a TextView) showing each item's ToString().
    /// </summary>
    public class ArrayAdapter<T> : BaseAdapter
    {
        private readonly Context context;
        private readonly int resource;
        private readonly List<T> objects;

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects)
        {
            this.context = context;
            resource = textViewResourceId;
            this.objects = objects.ToList();
        }

        public override int Count => objects.Count;

        public override Java.Lang.Object GetItem(int position) => new Java.Lang.Object(objects[position]);

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? new LayoutInflater(context).Inflate(resource, parent, false));
            view.Text = objects[position]?.ToString();
            return view;
        }
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        internal event Action Changed;

        public abstract int GroupCount { get; }

        public abstract bool HasStableIds { get; }

        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);

        public abstract long GetChildId(int groupPosition, int childPosition);

        public abstract int GetChildrenCount(int groupPosition);

        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        public abstract Java.Lang.Object GetGroup(int groupPosition);

        public abstract long GetGroupId(int groupPosition);

        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        public abstract bool IsChildSelectable(int groupPosition, int childPosition);

        public virtual void NotifyDataSetChanged() => Changed?.Invoke();

        public void NotifyDataSetInvalidated() => Changed?.Invoke();
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal void RaiseItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
        }

        internal void RaiseItemSelected(View view, int position, long id)
        {
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, id));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    /// <summary>
    /// A shown row of a list: for an expandable list, Child is -1 on a group row.
    /// </summary>
    internal sealed class ListRow
    {
        internal View View { get; set; }

        internal int Group { get; set; }

        internal int Child { get; set; } = -1;
    }

    /// <summary>
    /// Rows are asked from the adapter when the list is laid out after a change.
    /// </summary>
    public class ListView : AdapterView
    {
        private IListAdapter adapter;

        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                {
                    old.Changed -= MarkChanged;
                }

                adapter = value;
                if (adapter is BaseAdapter now)
                {
                    now.Changed += MarkChanged;
                }

                MarkChanged();
            }
        }

        public int Count => adapter?.Count ?? 0;

        internal List<ListRow> Rows { get; } = new List<ListRow>();

        internal bool RowsChanged { get; set; } = true;

        internal void MarkChanged()
        {
            RowsChanged = true;
        }

        internal virtual void BuildRows()
        {
            Rows.Clear();
            for (var i = 0; i < Count; i++)
            {
                // All rows are made at once with no convertView, unlike Android, which makes rows
                // only as they come on screen and may pass a recycled one.
                Rows.Add(new ListRow { View = Adopt(adapter.GetView(i, null, this)), Group = i });
            }
        }

        /// <summary>
        /// A tap on a row without a view id: an item click.
        /// </summary>
        internal virtual void TapRow(ListRow row)
        {
            RaiseItemClick(row.View, row.Group, adapter.GetItemId(row.Group));
        }

        internal View Adopt(View row)
        {
            if (row != null)
            {
                row.ParentView = this;
            }

            return row;
        }

        internal override void Layout(int w, int h)
        {
            if (RowsChanged)
            {
                RowsChanged = false;
                BuildRows();
            }

            base.Layout(w, h);
            foreach (var row in Rows.ToList())
            {
                row.View?.Layout(w, row.View.LayoutParameters != null && row.View.LayoutParameters.Height > 0 ? row.View.LayoutParameters.Height : h);
            }
        }
    }

    public class ExpandableListView : ListView
    {
        private IExpandableListAdapter expandableAdapter;

        public ExpandableListView(Context context) : base(context)
        {
        }

        internal HashSet<int> Expanded { get; } = new HashSet<int>();

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            if (expandableAdapter is BaseExpandableListAdapter old)
            {
                old.Changed -= MarkChanged;
            }

            expandableAdapter = adapter;
            Expanded.Clear();
            if (adapter is BaseExpandableListAdapter now)
            {
                now.Changed += MarkChanged;
            }

            MarkChanged();
        }

        internal void Toggle(int group)
        {
            if (!Expanded.Remove(group))
            {
                Expanded.Add(group);
            }

            MarkChanged();
        }

        internal override void BuildRows()
        {
            Rows.Clear();
            if (expandableAdapter == null)
            {
                return;
            }

            for (var g = 0; g < expandableAdapter.GroupCount; g++)
            {
                var expanded = Expanded.Contains(g);
                Rows.Add(new ListRow { View = Adopt(expandableAdapter.GetGroupView(g, expanded, null, this)), Group = g });
                if (expanded)
                {
                    var count = expandableAdapter.GetChildrenCount(g);
                    for (var c = 0; c < count; c++)
                    {
                        Rows.Add(new ListRow { View = Adopt(expandableAdapter.GetChildView(g, c, c == count - 1, null, this)), Group = g, Child = c });
                    }
                }
            }
        }

        /// <summary>
        /// A tap on a group row opens or closes the group; a tap on a child row does nothing.
        /// </summary>
        internal override void TapRow(ListRow row)
        {
            if (row.Child < 0)
            {
                Toggle(row.Group);
            }
        }
    }

    /// <summary>
    /// The selected item is shown; ItemSelected fires on layout when the selection changed.
    /// </summary>
    public class Spinner : AdapterView
    {
        private ISpinnerAdapter adapter;
        private ISpinnerAdapter shownAdapter;
        private int shownPosition = -1;
        private int notifiedPosition = -1;

        public Spinner(Context context) : base(context)
        {
        }

        public ISpinnerAdapter Adapter
        {
            get => adapter;
            set
            {
                // The spinner does not listen to the adapter's change notifications, unlike
                // Android, so after NotifyDataSetChanged the shown view is rebuilt only when the
                // position or the adapter itself changes.
                adapter = value;
                SelectedItemPosition = adapter != null && adapter.Count > 0 ? 0 : -1;
                notifiedPosition = -1;
            }
        }

        public int SelectedItemPosition { get; private set; } = -1;

        public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 ? adapter.GetItem(SelectedItemPosition) : null;

        internal View SelectedView { get; private set; }

        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
        }

        internal override void Layout(int w, int h)
        {
            if (shownPosition != SelectedItemPosition || shownAdapter != adapter)
            {
                shownPosition = SelectedItemPosition;
                shownAdapter = adapter;
                SelectedView = SelectedItemPosition >= 0 ? adapter.GetView(SelectedItemPosition, null, this) : null;
            }

            base.Layout(w, h);
            if (SelectedItemPosition != notifiedPosition)
            {
                notifiedPosition = SelectedItemPosition;
                if (SelectedItemPosition >= 0)
                {
                    RaiseItemSelected(SelectedView, SelectedItemPosition, adapter.GetItemId(SelectedItemPosition));
                }
            }
        }
    }
}
