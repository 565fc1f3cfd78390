/*
 * Holds scroll-wheel state in six bindable properties whose change handlers are all empty, so the
 * view itself reacts to nothing and only stores values. Observers see changes through the
 * PropertyChanged event that BindableObject raises. OnRotateNotify is a callback field that this
 * class never invokes.
 */
using WelmeBex.Models;
using WelmeBex.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class ScrollWheelView : View
    {
        /// <summary>
        /// A plain public field, not a bindable property, so code must assign it and bindings
        /// cannot reach it.
        /// </summary>
        public Action<Constants.RotateStatus> OnRotateNotify;
        /// <summary>
        /// The generic Create overload takes the property name from the RotateNofity expression,
        /// spelling included, so bindings must use that exact spelling.
        /// </summary>
        public static readonly BindableProperty RotateNofityProperty = BindableProperty.Create<ScrollWheelView, Constants.RotateStatus>(p => p.RotateNofity, Constants.RotateStatus.None, propertyChanged: (view, mOld, mNew) =>
        {

        });
        public static readonly BindableProperty TranslateNofityProperty = BindableProperty.Create<ScrollWheelView, Constants.TranslateStatus>(p => p.TranslateNofity, Constants.TranslateStatus.None, propertyChanged: (view, mOld, mNew) =>
        {

        });
        /// <summary>
        /// An integer position that defaults to 0; no range is enforced, so any int is stored as
        /// given.
        /// </summary>
        public static readonly BindableProperty RotateNofityByPositionProperty = BindableProperty.Create<ScrollWheelView, int>(p => p.RotateNofityByPosition, 0, propertyChanged: (view, mOld, mNew) =>
        {

        });
        /// <summary>
        /// Registered as the non-generic IEnumerable with a null default, while the ItemsSource
        /// property below casts it to IEnumerable&lt;Counter&gt;.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create<ScrollWheelView, IEnumerable>(p => p.ItemsSource, null, propertyChanged: (view, mOld, mNew) =>
        {

        });
        /// <summary>
        /// Defaults to the Low state, while the other enum properties here default to None.
        /// </summary>
        public static readonly BindableProperty HeightStateProperty = BindableProperty.Create<ScrollWheelView, Constants.HeightPositionState>(p => p.HeightState, Constants.HeightPositionState.Low, propertyChanged: (view, mOld, mNew) =>
        {

        });
        /// <summary>
        /// Because the handler is empty, setting the same value again raises nothing; only a
        /// different value fires PropertyChanged.
        /// </summary>
        public static readonly BindableProperty NotifyChangeProperty = BindableProperty.Create<ScrollWheelView, Constants.NotifyScrollWheelChange>(p => p.NotifyChange, Constants.NotifyScrollWheelChange.None, propertyChanged: (view, mOld, mNew) =>
        {

        });
        public Constants.RotateStatus RotateNofity
        {
            get
            {
                return (Constants.RotateStatus)GetValue(RotateNofityProperty);
            }
            set
            {
                SetValue(RotateNofityProperty, value);
            }
        }
        public Constants.TranslateStatus TranslateNofity
        {
            get
            {
                return (Constants.TranslateStatus)GetValue(TranslateNofityProperty);
            }
            set
            {
                SetValue(TranslateNofityProperty, value);
            }
        }
        public int RotateNofityByPosition
        {
            get
            {
                return (int)GetValue(RotateNofityByPositionProperty);
            }
            set
            {
                SetValue(RotateNofityByPositionProperty, value);
            }
        }
        public IEnumerable<Counter> ItemsSource
        {
            get
            {
                // The cast works for null and for sequences of Counter; any other stored
                // IEnumerable throws InvalidCastException when read here.
                return (IEnumerable<Counter>)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }
        public Constants.HeightPositionState HeightState
        {
            get
            {
                return (Constants.HeightPositionState)GetValue(HeightStateProperty);
            }
            set
            {
                SetValue(HeightStateProperty, value);
            }
        }
        public Constants.NotifyScrollWheelChange NotifyChange
        {
            get
            {
                return (Constants.NotifyScrollWheelChange)GetValue(NotifyChangeProperty);
            }
            set
            {
                SetValue(NotifyChangeProperty, value);
            }
        }
    }
}
