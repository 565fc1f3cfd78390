/*
 * Declares a scroll view with a two-way ItemsSource of TopViewTabModel entries, a two-way
 * SelectedIndex and a DidScrollHandle action. Both property-changed callbacks and the
 * PropertyChanged handler have empty bodies, so setting these properties only stores the values
 * and builds no content.
 */
using WelmeBex.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
    public class TopPageView : ScrollView
    {
        public Action<int, float, bool> DidScrollHandle;


        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create<TopPageView, IEnumerable>(
            p => p.ItemsSource,
            default(IEnumerable),
            BindingMode.TwoWay,
            propertyChanged: (view, mOld, mNew) =>
            {

            }
                );
        public static readonly BindableProperty SelectedIndexProperty =
          BindableProperty.Create("SelectedIndex", typeof(int), typeof(TopPageView), 0, BindingMode.TwoWay,
              propertyChanged:async (bindable, oldValue, newValue) =>
              {

              });
        private StackLayout _stackContainer;

        /// <summary>
        /// The stored IEnumerable is cast on read, so a source that is not an
        /// IEnumerable&lt;TopViewTabModel&gt; makes the getter throw InvalidCastException.
        /// </summary>
        public IEnumerable<TopViewTabModel> ItemsSource
        {
            get { return (IEnumerable<TopViewTabModel>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public TopPageView()
        {
            PropertyChanged += TopPageView_PropertyChanged;
        }

        void TopPageView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
