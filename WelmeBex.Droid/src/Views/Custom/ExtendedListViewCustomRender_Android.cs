/*
 * Bridges native ListView events to commands on an ExtendedListView: a long click on a row runs
 * ItemLongClicked, and scrolling to the end of the list runs LoadMore. The element is cast and
 * cached on attach, and both the click lambda and the scroll listener read it when an event fires.
 */
using Xamarin.Forms.Platform.Android;
using WelmeBex.Droid.Views.Custom;
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using System;
using Android.Runtime;
using Android.Widget;

[assembly: ExportRenderer(typeof(ExtendedListView), typeof(ExtendedListViewCustomRender_Android))]
namespace WelmeBex.Droid.Views.Custom
{
    public class ExtendedListViewCustomRender_Android: ListViewRenderer
    {
        ExtendedListView listView;
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);
            if(e.NewElement != null)
            {
                listView = (ExtendedListView)e.NewElement;
                if(Control != null)
                {
                    // The command receives the native position minus one, so a long click at
                    // position 3 sends 2; nothing runs while the command is null.
                    Control.ItemLongClick += (sender, ee) =>
                    {
                        int position = ee.Position;
                        if(listView != null && listView.ItemLongClicked != null)
                        {
                            listView.ItemLongClicked.Execute(position-1);
                        }
                    };

                    Control.SetOnScrollListener(new OnScroll(listView));
                }
            }
        }

        /// <summary>
        /// The scroll listener derives from Java.Lang.Object so Android can hold it, and it keeps
        /// its own reference to the element passed in at construction.
        /// </summary>
        private class OnScroll: Java.Lang.Object, Android.Widget.AbsListView.IOnScrollListener
        {
            ExtendedListView _listView;
            public OnScroll(ExtendedListView list)
            {
                _listView = list;
            }


            public void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
            {

            }

            void Android.Widget.AbsListView.IOnScrollListener.OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
                // Fires when the last visible row is the last item, e.g. first 15 + 5 visible = 20
                // total; an empty list (total 0) never triggers it. It runs on each scroll
                // callback while this holds, passing the current item count.
                if (firstVisibleItem + visibleItemCount == totalItemCount && totalItemCount != 0)
                {
                    if (_listView.LoadMore != null)
                    {
                        _listView.LoadMore.Execute(totalItemCount);
                    }
                }
            }
        }
    }
}
