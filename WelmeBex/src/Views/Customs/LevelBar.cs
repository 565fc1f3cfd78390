/*
 * Draws a level meter as a horizontal row of equal segments, built once in the constructor. The
 * first LevelValue segments (or the last ones, in the other order) take ItemColor, and the rest
 * take a fixed inactive color. LevelValue changes reach RenderItemColor through the instance's own
 * PropertyChanged subscription, and ItemColor changes reach it through that property's handler;
 * both recolor the existing children in place. Taps on SelectedStackView segments run ItemClick
 * with that segment's current index.
 */
using WelmeBex.Utils;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace WelmeBex.Views.Customs
{
	public class LevelBar : StackLayout
	{
		private int _numberLevel;
		private const int spacing = 2;
		private LevelBarOrder _orderDisplay;
		private int _itemHeight;
		public bool ExecuteFlashing
		{
			get
			{
				return (bool)GetValue(ExecuteFlashingProperty);
			}
			set
			{
				SetValue(ExecuteFlashingProperty, value);
			}
		}
		public Color ItemColor
		{
			get
			{
				return (Color)GetValue(ItemColorProperty);
			}
			set
			{
				SetValue(ItemColorProperty, value);
			}
		}
		public ICommand ItemClick
		{
			get
			{
				return (ICommand)GetValue(ItemClickProperty);
			}
			set
			{
				SetValue(ItemClickProperty, value);
			}
		}
		public static readonly BindableProperty ExecuteFlashingProperty = BindableProperty.Create<LevelBar, bool>(p => p.ExecuteFlashing, false, propertyChanged: (view, mOld, mNew) =>
		{
			var levelBar = view as LevelBar;
			bool value = levelBar.ExecuteFlashing;
			CustomAnimation.ExecuteFlashing(levelBar, value, 1);
		});
		private int _barWidth;
		public bool OnInterceptTouchEvent;
		public LevelBar(int numberLevel, Color itemColor, int barWidth, LevelBarOrder order = LevelBarOrder.LeftToRight, int itemHeight = 20, DataTemplate itemTemp = null)
		{
			_numberLevel = numberLevel;
			// No child exists yet, so this change handler recolors nothing; InitItems colors each
			// segment as it adds it.
			ItemColor = itemColor;
			_barWidth = barWidth;
			// Removing before adding keeps the handler from being attached twice.
			this.PropertyChanged -= LevelBar_PropertyChanged;
			this.PropertyChanged += LevelBar_PropertyChanged;
			this.Spacing = spacing;
			this.Orientation = StackOrientation.Horizontal;
			// Template, order and item height must be set before InitItems, which reads them while
			// it builds the segments.
			ItemTemplate = itemTemp;
			_orderDisplay = order;
			_itemHeight = itemHeight;
			InitItems();
		}

		private void LevelBar_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// LevelValueProperty's own change handler is empty, so this is the path that recolors
			// the segments when the level changes.
			if (e.PropertyName == LevelValueProperty.PropertyName)
			{
				RenderItemColor();
			}
		}
		public static readonly BindableProperty ItemColorProperty = BindableProperty.Create<LevelBar, Color>(p => p.ItemColor, Color.White, propertyChanged: (view, mOld, mNew) =>
		{
			var levelBar = view as LevelBar;
			levelBar.RenderItemColor();
		});

		public static readonly BindableProperty ItemClickProperty = BindableProperty.Create("ItemClick", typeof(ICommand), typeof(LevelBar), default(ICommand), propertyChanged: (bindable, oldValue, newValue) =>
		{

		});
		public static readonly BindableProperty LevelValueProperty = BindableProperty.Create("LevelValue", typeof(int), typeof(LevelBar), default(int), propertyChanged: (bindable, oldValue, newValue) =>
		{

		});
		public int LevelValue
		{
			get
			{
				return (int)GetValue(LevelValueProperty);
			}
			set
			{
				SetValue(LevelValueProperty, value);
			}
		}

		DataTemplate ItemTemplate { get; set; }

		private void RenderItemColor()
		{
			if (this.Children != null)
			{
				// The count check skips indexes that have no child yet, so a call made before the
				// segments exist changes nothing.
				for (int i = 0; i < _numberLevel; i++)
				{
					if (i < this.Children.Count())
					{
						View box = Children.ElementAt(i);
						SetColor(box, i);
					}
				}
			}
		}

		private void SetColor(View box, int index)
		{
			if (_orderDisplay == LevelBarOrder.LeftToRight)
			{
				if (index < LevelValue)
				{
					box.BackgroundColor = ItemColor;
				}
				else
				{
					box.BackgroundColor = Color.FromHex("#D6D6D6");
				}
			}
			else
			{
				// In this order the filled segments sit at the end: with 5 levels and LevelValue
				// 2, indexes 3 and 4 take ItemColor.
				if (index >= _numberLevel - LevelValue)
				{
					box.BackgroundColor = ItemColor;
				}
				else
				{
					box.BackgroundColor = Color.FromHex("#D6D6D6");
				}
			}
		}
		/// <summary>
		/// Each segment comes from the item template when one is supplied, else it is a
		/// SelectedStackView.
		/// </summary>
		private void InitItems()
		{
			// Integer width per segment after taking one spacing off for each segment: a 100-wide
			// bar with 5 levels gives (100 - 10) / 5 = 18. A numberLevel of 0 throws
			// DivideByZeroException.
			var itemWidth = (_barWidth - (_numberLevel * spacing)) / _numberLevel;
			for (int i = 0; i < _numberLevel; i++)
			{
				View item = null;
				if (ItemTemplate != null)
				{
					// The template must produce a View, because a null result fails at the size
					// assignments below.
					item = ItemTemplate.CreateContent() as View;
				}
				else
				{
					item = new SelectedStackView();
				}
				if (item is SelectedStackView)
				{
					(item as SelectedStackView).OnClicked = new Command((obj) =>
					{
						// The index is looked up at tap time from the current children, not taken
						// from i. Because item is declared inside the loop, each closure holds its
						// own segment.
						int pos = this.Children.IndexOf(item);
						if (ItemClick != null)
							ItemClick.Execute(pos);
					});
				}


				item.WidthRequest = itemWidth;
				item.HeightRequest = _itemHeight;
				item.VerticalOptions = LayoutOptions.Center;
				SetColor(item, i);
				this.Children.Add(item);
			}
		}
	}
}
