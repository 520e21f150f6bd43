/*
 * Logs a swipe_to_another_card analytics event each time a RecyclerView's scrolling comes to rest.
 */
using AndroidX.RecyclerView.Widget;
using CardsAndroid.Analytics;

namespace CardsAndroid.NativeClasses
{
    public class DragDetector : RecyclerView.OnScrollListener
    {
        private readonly AggregateAnalytics _analytics = new AggregateAnalytics();

        public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
        {
            base.OnScrollStateChanged(recyclerView, newState);

            // Only the idle state logs. Dragging and settling pass through, so one swipe ends in a
            // single event.
            switch (newState)
            {
                case RecyclerView.ScrollStateIdle:
                    _analytics.LogEvent("swipe_to_another_card", true, false);
                    break;
            }
        }
    }
}
