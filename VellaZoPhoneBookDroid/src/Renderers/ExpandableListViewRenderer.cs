/*
 * Replaces a CollapsoTableView with a native ExpandableListView whose groups are the keys of the
 * element's ItemsSource dictionary and whose rows are each key's contact list. The renderer builds
 * the list and an ExpandableDataAdapter when first attached, and opens every group. When the
 * source is replaced, it re-feeds the adapter and opens or closes each group by whether it has
 * rows. The adapter records the row views it binds per group. The group-click handler reads those
 * views to fade a group's rows before closing it. Row clicks pass the chosen contact's Entity back
 * through the element's ContactSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using VellaZo.PhoneBook.Controls;
using Xamarin.Forms.Platform.Android;
using VellaZo.PhoneBook.ViewModels;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CollapsoTableView), typeof(VellaZo.PhoneBook.Droid.Renderers.ExpandableListViewRenderer))]
namespace VellaZo.PhoneBook.Droid.Renderers
{
    /// <summary>
    /// Group and row positions from the native list are mapped back to ItemsSource by the
    /// dictionary's enumeration order, the same order the adapter captures its headers in.
    /// </summary>
    public class ExpandableListViewRenderer : ViewRenderer<CollapsoTableView, ExpandableListView>
    {
        private ExpandableListView expando;
        private ExpandableDataAdapter _dataAdapter;

        protected override void OnElementChanged(ElementChangedEventArgs<CollapsoTableView> e)
        {
            base.OnElementChanged(e);

            // Setup runs only when no earlier element existed, so the event subscription, list and
            // adapter are created once per renderer.
            if (e.OldElement == null)
            {
                Element.ItemsSourceChanged += Element_ItemsSourceChanged;

                var layout = LayoutInflater.From(Xamarin.Forms.Forms.Context).Inflate(Resource.Layout.expandablelistview, null, false);
                expando = layout.FindViewById<ExpandableListView>(Resource.Id.expando);
                // The inflated list is detached from the layout's root so SetNativeControl can
                // take it as its own view.
                expando.RemoveFromParent();

                expando.GroupClick += _expando_GroupClick;
                expando.ChildClick += _expando_ChildClick;
                // Clearing the built-in indicator leaves the header layout's select_indicator
                // image as the only expand arrow.
                expando.SetGroupIndicator(null);

                _dataAdapter = new ExpandableDataAdapter(Xamarin.Forms.Forms.Context as Activity);
                _dataAdapter.Initialise(Element.ItemsSource);
                expando.SetAdapter(_dataAdapter);

                // Every group starts expanded, whatever its row count.
                for (int i = 0; i < _dataAdapter.GroupCount; i++)
                {
                    expando.ExpandGroup(i);
                }

                SetNativeControl(expando);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing releases the element's reference to this renderer through the handler.
            if (disposing && Element != null)
                Element.ItemsSourceChanged -= Element_ItemsSourceChanged;
            base.Dispose(disposing);
        }

        void _expando_ChildClick (object sender, ExpandableListView.ChildClickEventArgs e)
        {
            // ElementAt(GroupPosition) walks the dictionary in the order the adapter's headers
            // were taken from it, so the click maps to the row the adapter bound.
            Element.ContactSelected(Element.ItemsSource.ElementAt(e.GroupPosition).Value[e.ChildPosition].Entity);
        }

        /// <summary>
        /// Toggles the group itself: an expanded group gets arrow_up and is collapsed, and a
        /// collapsed one gets arrow_down and is expanded, so arrow_down marks an open group.
        /// </summary>
        async void _expando_GroupClick (object sender, ExpandableListView.GroupClickEventArgs e)
        {
            var groupIndicator = e.ClickedView.FindViewById<ImageView>(Resource.Id.select_indicator);

            if (e.Parent.IsGroupExpanded(e.GroupPosition))
            {
                groupIndicator.SetImageResource(Resource.Drawable.arrow_up_icon);
                // Only rows the adapter has bound for this group are faded; a group with none
                // collapses at once.
                if (_dataAdapter.ChildViews.ContainsKey(e.GroupPosition) && _dataAdapter.ChildViews[e.GroupPosition].Count > 0)
                {
                    foreach (var childView in _dataAdapter.ChildViews[e.GroupPosition])
                    {
                        childView.Animate().SetDuration(200).Alpha(0).Start();
                    }
                    // Waits out the 200 ms fade so the rows vanish before the list removes them.
                    await Task.Delay(200);
                }
                e.Parent.CollapseGroup(e.GroupPosition);
            }
            else
            {
                groupIndicator.SetImageResource(Resource.Drawable.arrow_down_icon);
                e.Parent.ExpandGroup(e.GroupPosition);
            }

            groupIndicator.Invalidate();

            e.Handled = true;
        }

        void Element_ItemsSourceChanged(object sender, EventArgs e)
        {
            if (Element != null && Element.ItemsSource != null)
            {
                // Re-initialising keeps the cached header views by position, and
                // NotifyDataSetChanged makes the list rebind them to the new headers.
                _dataAdapter.Initialise(Element.ItemsSource);
                _dataAdapter.NotifyDataSetChanged();

                for (int i = 0; i < _dataAdapter.GroupCount; i++)
                {
                    // With a null convertView, GetGroupView hands back the adapter's cached header
                    // for position i, so the arrow is set on that stored view.
                    var groupIndicator = _dataAdapter.GetGroupView(i, true, null, null).FindViewById<ImageView>(Resource.Id.select_indicator);

                    // For example, a group with 3 contacts is shown open with arrow_down, while an
                    // empty group is shown closed with arrow_up.
                    if (Element.ItemsSource.ElementAt(i).Value.Count > 0)
                    {
                        groupIndicator.SetImageResource(Resource.Drawable.arrow_down_icon);
                        Control.ExpandGroup(i);
                    }
                    else
                    {
                        groupIndicator.SetImageResource(Resource.Drawable.arrow_up_icon);
                        Control.CollapseGroup(i);
                    }
                }
            }
            else
            {
                // A cleared source becomes an empty dictionary, which gives the adapter zero
                // groups and an empty list.
                _dataAdapter.Initialise(new Dictionary<ContactListHeaderViewModel, List<ContactSummaryViewModel>>());
                _dataAdapter.NotifyDataSetChanged();
            }
        }
    }

    /// <summary>
    /// Serves headers and contact rows straight from the dictionary by position; GetGroup and
    /// GetChild return null, because no Java objects are used for the items.
    /// </summary>
    public class ExpandableDataAdapter : BaseExpandableListAdapter
    {
        private readonly Activity Context;
        private ContactListHeaderViewModel[] _headers;
        /// <summary>
        /// One cached header view per group position, reused when Android passes no convertView.
        /// </summary>
        private View[] _headerViews;
        /// <summary>
        /// Each child view handed out is recorded under the group position it shows, so the
        /// renderer can fade that group's rows before collapsing it.
        /// </summary>
        public Dictionary<int, List<View>> ChildViews = new Dictionary<int, List<View>>();

        public ExpandableDataAdapter(Activity newContext)
        {
            Context = newContext;
        }

        protected Dictionary<ContactListHeaderViewModel, List<ContactSummaryViewModel>> DataList { get; set; }

        /// <summary>
        /// Captures the key order and sizes the header view cache to one slot per group, keeping
        /// the headers already shown.
        /// </summary>
        public void Initialise(Dictionary<ContactListHeaderViewModel, List<ContactSummaryViewModel>> newList)
        {
            DataList = newList;

            if (newList != null)
            {
                _headers = newList.Keys.ToArray();
                // Array.Resize keeps entries at their old indices, so position i may show a
                // different header after an update. GetGroupView rewrites its text each time.
                Array.Resize(ref _headerViews, _headers.Length);
            }
        }
            
        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            var cachedView = convertView;

            if (cachedView == null)
            {
                // The recycled view wins; otherwise the header built for this position is reused.
                cachedView = _headerViews[groupPosition];
            }

            if (cachedView == null)
            {
                //No existing cache (android will cache them, however if there are two of the same type).. so we can cache our own
                cachedView = Context.LayoutInflater.Inflate(Resource.Layout.expandablelistviewgroup, null);
                _headerViews[groupPosition] = cachedView;
            }

            ContactListHeaderViewModel header = _headers[groupPosition];

            cachedView.FindViewById<TextView>(Resource.Id.heading).Text = header.Heading;

            if (!string.IsNullOrEmpty(header.GroupSummary))
            {
                cachedView.FindViewById<TextView>(Resource.Id.summary).Text = header.GroupSummary;
            }
            else
            {
                // An empty summary is written explicitly so a reused header never keeps a previous
                // group's summary.
                cachedView.FindViewById<TextView>(Resource.Id.summary).Text = string.Empty;
            }

            return cachedView;
        }  

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            var cachedView = convertView;

            if (cachedView == null)
            {
                cachedView = Context.LayoutInflater.Inflate(Resource.Layout.expandablelistviewitem, null);
            }

            if (_headers != null)
            {
                ContactListHeaderViewModel header = _headers[groupPosition];
                cachedView.FindViewById<TextView>(Resource.Id.description).Text = DataList[header][childPosition].PrimaryDetail;
                cachedView.FindViewById<TextView>(Resource.Id.description_summary).Text = DataList[header][childPosition].SecondaryDetail;

                // The avatar shows the uppercased first character of PrimaryDetail, e.g. "maria"
                // gives "M", so PrimaryDetail must hold at least one character.
                cachedView.FindViewById<TextView>(Resource.Id.avatarText).Text = DataList[header][childPosition].PrimaryDetail[0].ToString().ToUpper();
            }


            // Each bind starts the row transparent and fades it in over 200 ms, matching the 200
            // ms fade-out the renderer runs on collapse.
            cachedView.Alpha = 0;
            cachedView.Animate().SetDuration(200).Alpha(1).Start();

            if (!ChildViews.ContainsKey(groupPosition))
                ChildViews.Add(groupPosition, new List<View>());

            // A recycled view is recorded only under the group it now shows.
            foreach (var views in ChildViews.Values)
                views.Remove(cachedView);
            // After the removal above, a view appears in exactly one group's list: the one it was
            // last bound to.
            ChildViews[groupPosition].Add(cachedView);
            return cachedView;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            if (_headers != null)
            {
                var header = _headers[groupPosition];
                // Looks up the header first, because DataList is keyed by header object, not by
                // position.
                return DataList[header].Count;
            }

            return 0;

        }

        public override int GroupCount { get { return _headers != null ? _headers.Length : 0; } }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return null;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            // Ids are the positions themselves, so a group's ids run from 0 to its row count minus
            // one.
            return childPosition;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return null;
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override bool HasStableIds
        {
            get { return true; }
        }
    }
}
