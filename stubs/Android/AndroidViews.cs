// Stand-in for Android (Mono.Android): Android.Graphics(.Drawables), Android.Views, Android.Widget — views keep their state and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using AndroidStandIn;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(int r, int g, int b, int a = 255) { argb = (a << 24) | (r << 16) | (g << 8) | b; }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
        public static Color DarkGray => new Color(unchecked((int)0xFFA9A9A9));
        public static Color Transparent => new Color(0);
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public int GetScaledWidth(Android.Util.DisplayMetrics metrics) => Width;
        public int GetScaledHeight(Android.Util.DisplayMetrics metrics) => Height;
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public class Point : Java.Lang.Object
    {
        public int X, Y;
        public void Set(int x, int y) { X = x; Y = y; }
    }

    public class Canvas : Java.Lang.Object { }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Multiply, SrcIn, SrcAtop }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; set; } = new Rect();
        public Color? ColorFilter { get; private set; }
        public void SetBounds(int left, int top, int right, int bottom) { Bounds = new Rect(left, top, right, bottom); }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { ColorFilter = color; }
        public virtual void Draw(Canvas canvas) { }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class StateListDrawable : Drawable
    {
        readonly List<(int[] States, Drawable Drawable)> states = new List<(int[], Drawable)>();
        public void AddState(int[] stateSet, Drawable drawable) { states.Add((stateSet, drawable)); }
        public int StateCount => states.Count;
        public int[] GetStateSet(int index) => states[index].States;
        public Drawable GetStateDrawable(int index) => states[index].Drawable;
    }
}

namespace Android.Views
{
    using Android.Graphics;
    using Android.Graphics.Drawables;

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17, Top = 48, Bottom = 80 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1f;
        public int Width { get; set; }
        public int Height { get; set; }
        public int MinimumHeight { get; private set; }
        public int[] Padding { get; private set; } = new int[4];
        public int BackgroundResource { get; private set; }
        public Color? BackgroundColor { get; private set; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        public bool DrawingCacheEnabled { get; set; }
        public Bitmap DrawingCache => DrawingCacheEnabled ? new Bitmap(Width, Height) : null;
        /// <summary>The last drag started from this view (StartDrag).</summary>
        public ClipData DragData { get; private set; }
        public DragShadowBuilder DragShadow { get; private set; }

        public event EventHandler Click;

        public virtual View FindViewById(int id) => id != 0 && id == Id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }
        public virtual void OnWindowFocusChanged(bool hasWindowFocus) { }
        public void Invalidate() { }
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
        public void SetBackgroundResource(int resid) { BackgroundResource = resid; }
        public void SetBackgroundColor(Color color) { BackgroundColor = color; }
        public void SetMinimumHeight(int minHeight) { MinimumHeight = minHeight; }
        public void SetPadding(int left, int top, int right, int bottom) { Padding = new[] { left, top, right, bottom }; }

        // The system asks the builder for its metrics and draws the shadow, then the drag is under way.
        public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
        {
            DragData = data;
            DragShadow = shadowBuilder;
            shadowBuilder.OnProvideShadowMetrics(new Point(), new Point());
            shadowBuilder.OnDrawShadow(new Canvas());
            Host.Write("drag: " + data.Label + " " + data.Text);
            return true;
        }

        public class DragShadowBuilder : Java.Lang.Object
        {
            public DragShadowBuilder(View view) { View = view; }
            public View View { get; }
            public virtual void OnProvideShadowMetrics(Point outShadowSize, Point outShadowTouchPoint) { }
            public virtual void OnDrawShadow(Canvas canvas) { }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => children[index];
        public void AddView(View child) { child.Parent?.RemoveView(child); children.Add(child); child.Parent = this; }
        public void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }
        public void RemoveViewAt(int index) { RemoveView(children[index]); }

        public override View FindViewById(int id) => base.FindViewById(id) ?? children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        internal ViewPropertyAnimator(View view) { this.view = view; }
        public ViewPropertyAnimator SetDuration(long duration) => this;
        // Nothing is drawn, so the end value applies at once.
        public ViewPropertyAnimator Alpha(float value) { view.Alpha = value; return this; }
        public void Start() { }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        // Builds the views of the app's layout XML (Resources/layout/NAME.xml).
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = AppResources.Inflate(context, resource);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }
}

namespace Android.Widget
{
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Views;

    public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public GravityFlags Gravity { get; set; }
        public Color? TextColor { get; private set; }
        public Color? HighlightColor { get; private set; }
        public int CompoundDrawablePadding { get; set; }
        public Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];
        public void SetTextColor(Color color) { TextColor = color; }
        public void SetHighlightColor(Color color) { HighlightColor = color; }
        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) { CompoundDrawables = new[] { left, top, right, bottom }; }
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }

    public class Button : TextView { public Button(Context context) : base(context) { } }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public bool Checked { get; set; }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Drawable TrackDrawable { get; set; }
        public Drawable ThumbDrawable { get; set; }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public override bool PerformClick() { (Parent as RadioGroup)?.Check(Id); return base.PerformClick(); }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public int CheckedRadioButtonId { get; private set; } = -1;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void Check(int id)
        {
            if (id == CheckedRadioButtonId)
                return;
            CheckedRadioButtonId = id;
            for (int i = 0; i < ChildCount; i++)
                if (GetChildAt(i) is RadioButton button)
                    button.Checked = button.Id == id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, id));
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(RadioGroup group, int checkedId) { Group = group; CheckedId = checkedId; }
            public RadioGroup Group { get; }
            public int CheckedId { get; }
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public int ImageResource { get; private set; }
        public void SetImageResource(int resId) { ImageResource = resId; }
    }

    public class SearchView : LinearLayout
    {
        // The parts a device's SearchView holds, with the ids the renderers look up.
        public SearchView(Context context) : base(context)
        {
            var plate = new LinearLayout(context) { Id = AppResources.Id("search_plate") };
            plate.AddView(new EditText(context) { Id = AppResources.Id("search_src_text") });
            AddView(new ImageView(context) { Id = AppResources.GetIdentifier("android:id/search_button", null, null) });
            AddView(new ImageView(context) { Id = AppResources.GetIdentifier("android:id/search_mag_icon", null, null) });
            AddView(plate);
            AddView(new LinearLayout(context) { Id = AppResources.Id("submit_area") });
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        /// <summary>A long press on the row at position, as a user would make.</summary>
        public bool PerformItemLongClick(int position)
        {
            var row = position < ChildCount ? GetChildAt(position) : new LinearLayout(Context);
            var args = new ItemLongClickEventArgs(true, this, row, position, position);
            ItemLongClick?.Invoke(this, args);
            return ItemLongClick != null && args.Handled;
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, ViewGroup parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public ViewGroup Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        public abstract int GroupCount { get; }
        public abstract bool HasStableIds { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
        public void NotifyDataSetChanged() { }
    }

    public class ExpandableListView : ListView
    {
        readonly HashSet<int> expanded = new HashSet<int>();
        public ExpandableListView(Context context) : base(context) { }

        public IExpandableListAdapter ExpandableListAdapter { get; private set; }
        public Drawable GroupIndicator { get; private set; }
        public event EventHandler<GroupClickEventArgs> GroupClick;
        public event EventHandler<ChildClickEventArgs> ChildClick;

        public void SetAdapter(IExpandableListAdapter adapter) { ExpandableListAdapter = adapter; expanded.Clear(); }
        public void SetGroupIndicator(Drawable groupIndicator) { GroupIndicator = groupIndicator; }
        public bool ExpandGroup(int groupPosition) => expanded.Add(groupPosition);
        public bool CollapseGroup(int groupPosition) => expanded.Remove(groupPosition);
        public bool IsGroupExpanded(int groupPosition) => expanded.Contains(groupPosition);

        /// <summary>A tap on a group header: the header comes from the adapter; unhandled, the group toggles.</summary>
        public bool PerformGroupClick(int groupPosition)
        {
            var view = ExpandableListAdapter.GetGroupView(groupPosition, IsGroupExpanded(groupPosition), null, this);
            var args = new GroupClickEventArgs(false, this, view, groupPosition, groupPosition);
            GroupClick?.Invoke(this, args);
            if (!args.Handled && !CollapseGroup(groupPosition))
                ExpandGroup(groupPosition);
            return true;
        }

        /// <summary>A tap on a row of an expanded group: the row comes from the adapter.</summary>
        public bool PerformChildClick(int groupPosition, int childPosition)
        {
            var count = ExpandableListAdapter.GetChildrenCount(groupPosition);
            var view = ExpandableListAdapter.GetChildView(groupPosition, childPosition, childPosition == count - 1, null, this);
            var args = new ChildClickEventArgs(false, this, view, groupPosition, childPosition, childPosition);
            ChildClick?.Invoke(this, args);
            return args.Handled;
        }

        public class GroupClickEventArgs : EventArgs
        {
            public GroupClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, long id)
            { Handled = handled; Parent = parent; ClickedView = clickedView; GroupPosition = groupPosition; Id = id; }
            public bool Handled { get; set; }
            public ExpandableListView Parent { get; }
            public View ClickedView { get; }
            public int GroupPosition { get; }
            public long Id { get; }
        }

        public class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id)
            { Handled = handled; Parent = parent; ClickedView = clickedView; GroupPosition = groupPosition; ChildPosition = childPosition; Id = id; }
            public bool Handled { get; set; }
            public ExpandableListView Parent { get; }
            public View ClickedView { get; }
            public int GroupPosition { get; }
            public int ChildPosition { get; }
            public long Id { get; }
        }
    }
}
