/*
 * Android renderer for DataGraphView. It inflates one layout holding three native graphs (daily,
 * weekly and monthly) and wires each graph's scroll-edge, item-click and bottom-area events to the
 * element's handlers. It also installs its own methods on the element for item-source changes,
 * invalidation and scroll-to-top. Requests from the element come in through those delegates, and
 * the renderer passes each one to the graph that matches the element's current Mode. Every handler
 * reads _view, so OnElementChanged must have set an element before any delegate fires.
 */
using System.Linq;
using WelmeBex.ViewModels;
using WelmeBex.Views.Customs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using WelmeBex.Droid.Views.Customs;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Runtime;

[assembly: ExportRenderer(typeof(DataGraphView), typeof(DataGraphViewRender_Android))]
namespace WelmeBex.Droid.Views.Customs
{
    public class DataGraphViewRender_Android : ViewRenderer<DataGraphView, Android.Views.View>
    {
        /// <summary>
        /// These graphs are set only while Control is null, from views found by id in the inflated
        /// layout. Every handler below assumes they are non-null.
        /// </summary>
        GraphView_Droid _graphView_daily;
        GraphView_Droid _graphView_weekly;
        GraphView_Droid _graphView_monthly;

        /// <summary>
        /// The current element, replaced on each new element while the three graphs are kept.
        /// </summary>
        DataGraphView _view;

        protected override void OnElementChanged(ElementChangedEventArgs<DataGraphView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                _view = e.NewElement;
                // This assignment sits outside the Control check, so it is rebound for each new
                // element even when the native view already exists.
                _view.ItemSourcesChangeCallback = DataGraphView_ItemSourceChanged;

                // The three graphs for day, week and month are all inflated once and share the
                // same element callbacks. Switching mode only changes which one is visible and
                // receives data.
                if(Control == null)
                {
                    // With a null root, the inflated tree is not attached to a parent here. It
                    // becomes the renderer's native control at the end of this block.
                    var view = Android.Views.View.Inflate(Android.App.Application.Context, Resource.Layout.DataGraphViewLayout, null);
                    _graphView_daily = (GraphView_Droid)view.FindViewById(Resource.Id.lsDaily);
                    _graphView_weekly = (GraphView_Droid)view.FindViewById(Resource.Id.lsWeekly);
                    _graphView_monthly = (GraphView_Droid)view.FindViewById(Resource.Id.lsMonthly);

                    // These are method-group delegates bound to the element that was current when
                    // the layout was inflated.
                    _graphView_daily.ScrollToEdgeCallback = _view.PageChangedHandle;
                    _graphView_weekly.ScrollToEdgeCallback = _view.PageChangedHandle;
                    _graphView_monthly.ScrollToEdgeCallback = _view.PageChangedHandle;

                    // Item clicks from any of the three graphs reach the same element handler.
                    _graphView_daily.DidItemClick = _view.ColumnSelectedHanlde;
                    _graphView_weekly.DidItemClick = _view.ColumnSelectedHanlde;
                    _graphView_monthly.DidItemClick = _view.ColumnSelectedHanlde;


                    _graphView_daily.DidClickBottomArea = _view.DidClickBottomArea;
                    _graphView_weekly.DidClickBottomArea = _view.DidClickBottomArea;
                    _graphView_monthly.DidClickBottomArea = _view.DidClickBottomArea;
                    // InvalidateUI and ScrollToTopItemCallback act only on the graph for the
                    // current Mode.
                    _view.InvalidateUI = InvalidateUI;

                    _view.ScrollToTopItemCallback = ScrollToTopItemCallbackHandle;

                    // The native control is set only after all wiring, so Control is non-null
                    // afterwards and this block runs once per renderer.
                    SetNativeControl(view);
                }
            }
        }

        /// <summary>
        /// Only the visible mode's graph is redrawn. A Mode outside the three cases does nothing.
        /// </summary>
        void InvalidateUI()
        {
            switch (_view.Mode)
            {
                case GraphMode.Daily:
                    _graphView_daily.InvalidateUI();
                    break;
                case GraphMode.Weekly:
                    _graphView_weekly.InvalidateUI();
                    break;
                case GraphMode.Monthly:
                    _graphView_monthly.InvalidateUI();
                    break;
            }
        }

        void ScrollToTopItemCallbackHandle()
        {
            // The same Mode dispatch as InvalidateUI, so the other two graphs keep their scroll
            // positions.
            switch (_view.Mode)
            {
                case GraphMode.Daily:
                    _graphView_daily.ScrollToTop();
                    break;
                case GraphMode.Weekly:
                    _graphView_weekly.ScrollToTop();
                    break;
                case GraphMode.Monthly:
                    _graphView_monthly.ScrollToTop();
                    break;
            }
        }

        /// <summary>
        /// ItemsSource must hold at least three entries, ordered day, week, month. Indices 0, 1 and
        /// 2 are read by mode, and a shorter list throws.
        /// </summary>
        void DataGraphView_ItemSourceChanged()
        {
            // Every branch makes one graph Visible and the other two Invisible, which keeps their
            // layout space. For example, Weekly reads ItemsSource.ToList()[1].ListPoint and shows
            // only the weekly graph. A Mode outside the three cases changes nothing.
            switch (_view.Mode)
            {
                case GraphMode.Daily:

                    // The appearing animation is played only when the display mode has just
                    // changed, not on plain data updates.
                    if (_view.DisplayModeChange)
                    {
                        _graphView_daily.ExecuteAppearingAnimation();
                    }
                    _graphView_daily.Visibility = ViewStates.Visible;
                    // When ItemsSource is null, the graph is shown with its previous data.
                    if (_view.ItemsSource != null)
                        _graphView_daily.UpdateData(_view.ItemsSource.ToList()[0].ListPoint, _view.InsertItemOnTop, _view.InsertedItemsCount);
                    _graphView_weekly.Visibility = ViewStates.Invisible;
                    _graphView_monthly.Visibility = ViewStates.Invisible;
                    break;

                case GraphMode.Weekly:

                    if (_view.DisplayModeChange)
                    {
                        _graphView_weekly.ExecuteAppearingAnimation();
                    }
                    _graphView_daily.Visibility = ViewStates.Invisible;
                    if(_view.ItemsSource != null)
                        _graphView_weekly.UpdateData(_view.ItemsSource.ToList()[1].ListPoint, _view.InsertItemOnTop, _view.InsertedItemsCount);
                    _graphView_monthly.Visibility = ViewStates.Invisible;
                    // In this branch the weekly graph is made visible after its data is loaded,
                    // while the daily branch shows the graph first.
                    _graphView_weekly.Visibility = ViewStates.Visible;

                    break;

                case GraphMode.Monthly:

                    if (_view.DisplayModeChange)
                    {
                        _graphView_monthly.ExecuteAppearingAnimation();
                    }
                    _graphView_daily.Visibility = ViewStates.Invisible;
                    _graphView_weekly.Visibility = ViewStates.Invisible;
                    if (_view.ItemsSource != null)
                        _graphView_monthly.UpdateData(_view.ItemsSource.ToList()[2].ListPoint, _view.InsertItemOnTop, _view.InsertedItemsCount);
                    _graphView_monthly.Visibility = ViewStates.Visible;
                    break;
            }
        }

    }
}
