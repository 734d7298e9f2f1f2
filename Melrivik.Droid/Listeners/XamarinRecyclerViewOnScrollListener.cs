/*
 * Raises LoadMoreEvent when a RecyclerView using a LinearLayoutManager is scrolled to its end, so
 * more items can be paged in; a loading flag blocks further events until the adapter's item count
 * grows.
 */
using System;
using AndroidX.RecyclerView.Widget;

namespace Melrivik.Droid.Listeners
{
    public class XamarinRecyclerViewOnScrollListener : RecyclerView.OnScrollListener
    {
        public delegate void LoadMoreEventHandler(object sender, EventArgs e);
        public event LoadMoreEventHandler LoadMoreEvent;

        /// <summary>
        /// Starts true so that the first scroll only records the initial item count.
        /// </summary>
        private bool loading = true;
        private bool animiFlag = true;
        private int previousTotal = 0;
        private int visibleThreshold = 0;
        private int firstVisibleItem, visibleItemCount, totalItemCount;

        private int current_page = 1;

        private LinearLayoutManager LayoutManager;

        public XamarinRecyclerViewOnScrollListener(LinearLayoutManager layoutManager)
        {
            LayoutManager = layoutManager;
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

            visibleItemCount = recyclerView.ChildCount;
            totalItemCount = recyclerView.GetAdapter().ItemCount;
            firstVisibleItem = LayoutManager.FindFirstVisibleItemPosition();

            if (loading)
            {
                if (totalItemCount > previousTotal)
                {
                    loading = false;
                    previousTotal = totalItemCount;
                }
            }
            // There is nothing to page when every item fits on screen.
            if ((totalItemCount - visibleItemCount) == 0)
            {
                return;
            }
            // With threshold 0 this fires at the last item: 20 items, 5 children and first visible
            // 15 gives 15 <= 15. If a load adds no items, loading stays true and no further event
            // is raised.
            if (!loading && (totalItemCount - visibleItemCount) <= (firstVisibleItem + visibleThreshold))
            {
                current_page++;
                LoadMoreEvent(this, null);
                loading = true;
            }
        }
    }
}
