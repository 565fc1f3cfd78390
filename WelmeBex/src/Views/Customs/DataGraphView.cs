/*
 * Exposes graph data, display mode and refresh signals as bindable properties on a Xamarin.Forms
 * view, and relays some property changes to delegate fields that other code assigns. A change to
 * ItemsSource or ReFreshViewNotification invokes ItemSourcesChangeCallback, and a change to
 * InvalidateUINofity invokes InvalidateUI; a null delegate is skipped. The remaining bindable
 * properties only store values and run no logic on change. Because the delegates are plain public
 * fields, whoever handles the signals must assign them before the bound values change, or those
 * changes are missed.
 */
using WelmeBex.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class DataGraphView : View
    {
        /// <summary>
        /// Stored only; its change handler is empty, so a new count has no effect inside this
        /// class.
        /// </summary>
        public static readonly BindableProperty InsertedItemsCountProperty = BindableProperty.Create<DataGraphView, int>(p => p.InsertedItemsCount, defaultValue: 0, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (view, mOld, mNew) =>
        {
        });

        public static readonly BindableProperty InsertItemOnTopProperty = BindableProperty.Create<DataGraphView, bool>(p => p.InsertItemOnTop, defaultValue: false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (view, mOld, mNew) =>
        {
        });

        /// <summary>
        /// Replacing the sequence runs ItemSourcesChangeCallback. Adding items to the same
        /// collection instance does not, because the property value itself stays the same.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create<DataGraphView, IEnumerable<GraphModeModel>>(p => p.ItemsSource, defaultValue: default(IEnumerable<GraphModeModel>), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (view, mOld, mNew) =>
        {
            if (((DataGraphView)view).ItemSourcesChangeCallback != null)
            {
                ((DataGraphView)view).ItemSourcesChangeCallback();
            }
        });

        /// <summary>
        /// Bindable properties run propertyChanged only when the value differs, so a view model
        /// flips this flag from false to true, or back, to trigger one InvalidateUI call.
        /// </summary>
        public static readonly BindableProperty InvalidateUINofityProperty = BindableProperty.Create<DataGraphView, bool>(p => p.InvalidateUINofity, false, BindingMode.TwoWay, null, (ob,mOld,mNew)=> {
            if (((DataGraphView)ob).InvalidateUI != null)
            {
                ((DataGraphView)ob).InvalidateUI();
            }
        }, null, null, null);

        /// <summary>
        /// Toggling this flag runs the same ItemSourcesChangeCallback as replacing ItemsSource.
        /// That allows a redraw without assigning a new collection.
        /// </summary>
        public static readonly BindableProperty ReFreshViewNotificationProperty = BindableProperty.Create<DataGraphView, bool>(p => p.ReFreshViewNotification, false, BindingMode.TwoWay, null, (ob, mOld, mNew) => {
            if (((DataGraphView)ob).ItemSourcesChangeCallback != null)
            {
                ((DataGraphView)ob).ItemSourcesChangeCallback();
            }
        }, null, null, null);
        public static readonly BindableProperty DisplayModeChangeProperty = BindableProperty.Create<DataGraphView, bool>(p => p.DisplayModeChange, false, BindingMode.TwoWay,
            propertyChanged: (view, oldValue, newValue) =>
            {

            });

        /// <summary>
        /// Shared by ItemsSourceProperty and ReFreshViewNotificationProperty, so its handler cannot
        /// tell which property changed.
        /// </summary>
        public System.Action ItemSourcesChangeCallback;
        public ColumnSelectedHandle ColumnSelectedHanlde;
        /// <summary>
        /// Not invoked anywhere in this class, and neither are ColumnSelectedHanlde,
        /// PageChangedHandle or ScrollToTopItemCallback; they are slots that other code fills and
        /// calls.
        /// </summary>
        public Action DidClickBottomArea;
        public Action<bool> PageChangedHandle;
        public Action ScrollToTopItemCallback;
        public Action InvalidateUI;

        public int InsertedItemsCount
        {
            get {return (int)GetValue(InsertedItemsCountProperty); }
            set { SetValue(InsertedItemsCountProperty,value);}
        }

        public bool InsertItemOnTop
        {
            get { return (bool)GetValue(InsertItemOnTopProperty); }
            set { SetValue(InsertItemOnTopProperty, value); }
        }

        public IEnumerable<GraphModeModel> ItemsSource
        {
            get { return (IEnumerable<GraphModeModel>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public bool InvalidateUINofity
        {
            get { return (bool)GetValue(InvalidateUINofityProperty); }
            set { SetValue(InvalidateUINofityProperty, value); }
        }

        public bool ReFreshViewNotification
        {
            get { return (bool)GetValue(ReFreshViewNotificationProperty); }
            set { SetValue(ReFreshViewNotificationProperty, value); }
        }
        public bool DisplayModeChange
        {
            get { return (bool)GetValue(DisplayModeChangeProperty); }
            set { SetValue(DisplayModeChangeProperty, value); }
        }

        /// <summary>
        /// Defaults to GraphMode.Daily. A mode change runs no logic here.
        /// </summary>
        public static readonly BindableProperty ModeProperty = BindableProperty.Create<DataGraphView, GraphMode>(p => p.Mode, GraphMode.Daily, BindingMode.TwoWay,propertyChanged:(view, mOld, mNew) => { });
        public GraphMode Mode
        {
            get { return (GraphMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }   
    }
}
