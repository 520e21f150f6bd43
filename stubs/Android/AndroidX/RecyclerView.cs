// Stand-in of AndroidX RecyclerView (Xamarin.AndroidX.RecyclerView): every item is bound through
// the adapter and its view becomes a child of the list (so the console lists and clicks them);
// layout managers keep the scroll position as a plain value; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using DeviceStandIn;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int ScrollStateIdle = 0, ScrollStateDragging = 1, ScrollStateSettling = 2;
        public const int NoPosition = -1;

        readonly List<ViewHolder> _holders = new List<ViewHolder>();
        readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
        readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        readonly RecycledViewPool _pool = new RecycledViewPool();
        readonly State _state = new State();
        Adapter _adapter;
        LayoutManager _layout;
        bool _layoutPosted;
        internal LinearSnapHelper SnapHelper;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Lists.Remove(this);
            _adapter = adapter;
            adapter?.Lists.Add(this);
            _holders.Clear();
            RemoveAllViews();
            RequestItems();
        }

        public Adapter GetAdapter() => _adapter;

        public void SetLayoutManager(LayoutManager layout)
        {
            _layout = layout;
            if (layout != null) layout.Owner = this;
            RequestItems();
        }

        public LayoutManager GetLayoutManager() => _layout;
        public void AddItemDecoration(ItemDecoration decor) { _decorations.Add(decor); RequestItems(); }
        public int ItemDecorationCount => _decorations.Count;
        public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);
        public RecycledViewPool GetRecycledViewPool() => _pool;
        /// <summary>
        /// The size is ignored in this stub, which keeps no off-screen views; in AndroidX it sets
        /// how many views are cached before they go to the recycled view pool.
        /// </summary>
        public void SetItemViewCacheSize(int size) { }
        public void ScrollToPosition(int position) => _layout?.ScrollTo(position);

        /// <summary>What a user's swipe to an item does (the console scrolls a list to the item it clicks).</summary>
        public void UserScrollTo(int position)
        {
            if (_layout == null || _layout.Position == position) return;
            foreach (var l in _scrollListeners.ToArray()) l.OnScrollStateChanged(this, ScrollStateDragging);
            _layout.ScrollTo(position);
            // Listeners get a drag and then idle, never settling, with dx and dy of zero because
            // nothing is measured in pixels; AndroidX reports the distance scrolled.
            foreach (var l in _scrollListeners.ToArray()) l.OnScrolled(this, 0, 0);
            foreach (var l in _scrollListeners.ToArray()) l.OnScrollStateChanged(this, ScrollStateIdle);
        }

        internal ViewHolder HolderAt(int position) => position >= 0 && position < _holders.Count ? _holders[position] : null;

        /// <summary>Binds the items in the next layout pass (after the current UI work, as on a device).</summary>
        internal void RequestItems()
        {
            if (_layoutPosted) return;
            _layoutPosted = true;
            Device.Post(() =>
            {
                _layoutPosted = false;
                BindItems();
            });
        }

        /// <summary>
        /// Every item of the adapter is created, bound and added as a child, whereas AndroidX binds
        /// and attaches only the items the layout shows and recycles the rest.
        /// </summary>
        void BindItems()
        {
            if (_adapter == null || _layout == null) return;
            var count = _adapter.ItemCount;
            _state.ItemCount = count;
            for (var i = 0; i < count; i++)
            {
                var type = _adapter.GetItemViewType(i);
                var holder = HolderAt(i);
                if (holder == null || holder.ItemViewType != type)
                {
                    holder = _adapter.OnCreateViewHolder(this, type);
                    holder.ItemViewType = type;
                    if (i < _holders.Count) _holders[i] = holder; else _holders.Add(holder);
                }
                holder.AdapterPosition = i;
                _adapter.OnBindViewHolder(holder, i);
            }
            if (_holders.Count > count) _holders.RemoveRange(count, _holders.Count - count);
            RemoveAllViews();
            foreach (var holder in _holders)
            {
                AddView(holder.ItemView);
                foreach (var decor in _decorations) decor.GetItemOffsets(new Rect(), holder.ItemView, this, _state);
            }
            _layout.ScrollTo(_layout.Position);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Lists = new List<RecyclerView>();
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public void NotifyDataSetChanged() { foreach (var list in Lists) list.RequestItems(); }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView ?? throw new ArgumentException("itemView may not be null"); }
            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = NoPosition;
            public int LayoutPosition => AdapterPosition;
            public int ItemViewType { get; internal set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Owner;
            /// <summary>The first visible item (the scroll position).</summary>
            internal int Position;

            internal void ScrollTo(int position)
            {
                var count = Owner?._adapter?.ItemCount ?? 0;
                Position = Math.Max(0, Math.Min(position, count - 1));
            }

            internal int First => Owner?._holders.Count > 0 ? Position : NoPosition;

            public virtual bool SupportsPredictiveItemAnimations() => false;
            public View FindViewByPosition(int position) => Owner?.HolderAt(position)?.ItemView;
        }

        public class State : Java.Lang.Object
        {
            public int ItemCount { get; internal set; }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void OnDrawOver(Canvas c, RecyclerView parent, State state) { }
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) => outRect.Set(0, 0, 0, 0);
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
        }

        public class RecycledViewPool : Java.Lang.Object
        {
            readonly Dictionary<int, int> _max = new Dictionary<int, int>();
            /// <summary>
            /// The limit is only stored, since this stub recycles no views.
            /// </summary>
            public void SetMaxRecycledViews(int viewType, int max) => _max[viewType] = max;
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public int Orientation { get; set; }
        public bool ReverseLayout { get; set; }
        public int FindFirstVisibleItemPosition() => First;
        /// <summary>
        /// Both return the stored scroll position because nothing is laid out; in AndroidX the
        /// completely visible item can come after the first visible one when that item is cut off.
        /// </summary>
        public int FindFirstCompletelyVisibleItemPosition() => First;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        /// <summary>
        /// The attributes are ignored and the span count is always 1, unlike AndroidX, which reads
        /// the span count and orientation from them.
        /// </summary>
        public GridLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, Vertical, false) { SpanCount = 1; }
        public GridLayoutManager(Context context, int spanCount) : base(context, Vertical, false) { SpanCount = spanCount; }
        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { SpanCount = spanCount; }
        public int SpanCount { get; set; }
    }

    /// <summary>Makes a list settle on one item after a fling; here it only claims the list.</summary>
    public class LinearSnapHelper : Java.Lang.Object
    {
        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            if (recyclerView == null || recyclerView.SnapHelper == this) return;
            if (recyclerView.SnapHelper != null) throw new InvalidOperationException("An instance of OnFlingListener already set.");
            recyclerView.SnapHelper = this;
        }
    }
}
