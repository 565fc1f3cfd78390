/*
 * Builds one ViewPager page per tab model, where each page shows translated labels, a device-type
 * icon, action buttons and a ListView of that tab's devices. InstantiateItem inflates the page,
 * fills it from the tab model and hooks the model's DidLanguageChange and DidItemListChange
 * callbacks, so later model changes redraw the labels or the list. Taps on the page buttons, list
 * rows and the per-row connect and delete controls are turned into commands or callbacks on the
 * tab and item models. The nested touch listener class tells a tap, a long press, a vertical
 * scroll and a horizontal swipe apart, and the swipe slides a row left to expose a delete icon.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Text;
using System.Collections.Generic;
using System.Linq;
using WelmeBex.ViewModels;
using System;
using WelmeBex.Utils;
using Plugin.CurrentActivity;

namespace WelmeBex.Droid
{
	/// <summary>
	/// Each page object is the inflated view itself, and that view is removed from the container
	/// when the pager destroys the page.
	/// </summary>
	public class RSTabPagerAdapter:Android.Support.V4.View.PagerAdapter
	{
		private Android.Content.Context _context;
		private List<TopViewTabModel> _listTabModel;
		/// <summary>
		/// Holds the list adapter of the page instantiated most recently; each call to
		/// InstantiateItem replaces it.
		/// </summary>
		private DeviceListviewAdapter _adapter;

		public RSTabPagerAdapter (Android.Content.Context context, List<TopViewTabModel> listTabModel)
		{
			_context = context;
			_listTabModel = listTabModel;
		} 

		public override int Count {
			get{ 
				// A null tab list gives zero pages instead of throwing.
				return _listTabModel != null? _listTabModel.Count : 0;
			}
		}

		public override bool IsViewFromObject (Android.Views.View view, Java.Lang.Object objectValue)
		{
			// InstantiateItem returns the page view as its key, so comparing by identity is enough
			// to match a view to its page.
			return view == objectValue;
		}

		public override Java.Lang.Object InstantiateItem (Android.Views.ViewGroup container, int position)
		{
			// Inflated with no root so the layout is not attached twice; it is added to the
			// container explicitly just before returning.
			var view = Android.Views.View.Inflate (_context, Resource.Layout.layout_RSTab, null);
			var tabModel = _listTabModel [position];

			var imgIcon = (ImageView)view.FindViewById (Resource.Id.imgIcon);

			var txtLink = view.FindViewById<TextView> (Resource.Id.txtLink);
			var txtSerial = view.FindViewById<TextView> (Resource.Id.txtSerial);
			var txtStatus = view.FindViewById<TextView> (Resource.Id.txtStatus);

			var txtRsDetail = view.FindViewById<TextView> (Resource.Id.txtRsDetail);
			var txtHeatCondition = view.FindViewById<TextView> (Resource.Id.txtHeatCondition);
			var txtUpdate = view.FindViewById<TextView> (Resource.Id.txtUpdate);
			var txtTutorial = view.FindViewById<TextView> (Resource.Id.txtTutorial);

			SetLabel (tabModel, txtLink, txtSerial, txtStatus, txtRsDetail, txtHeatCondition, txtUpdate, txtTutorial);
			// Assigned rather than added, so a tab model keeps only the handler for the page built
			// most recently, and that handler relabels those exact TextViews.
			tabModel.DidLanguageChange = obj => SetLabel (obj, txtLink, txtSerial, txtStatus, txtRsDetail, txtHeatCondition, txtUpdate, txtTutorial);
			BindDeviceIcon (imgIcon, tabModel);
			BindButtomClickHandler (view, tabModel);

			var listItems = (ListView)view.FindViewById (Resource.Id.listItem);

			// The adapter constructor registers itself on the tab model's DidItemListChange, so
			// list updates in the model refresh this page's ListView.
			_adapter = new DeviceListviewAdapter (_context, tabModel);
			listItems.Adapter = _adapter;
			// Row clicks and long clicks send the row index, not an item, to the tab model's
			// commands.
			listItems.ItemClick += (sender, e) => {
				tabModel.ItemClicked.Execute(e.Position);
			};

			listItems.ItemLongClick += (sender, e) => {
				tabModel.ItemLongLicked.Execute(e.Position);
			};

			container.AddView (view);
			return view;
		}

		private void SetLabel (TopViewTabModel model, TextView txtLink, TextView txtSerial, TextView txtStatus,TextView txtRsDetail, TextView txtHeatCondition, TextView txtUpdate, TextView txtTutorial)
		{
			// LanguageVM must hold a TopTextViewModel; any other type makes this cast throw.
			var lang = (ViewModels.LanguagesModel.TopTextViewModel)model.LanguageVM;
			txtLink.Text = lang.Link;
			txtSerial.Text = lang.SerialNo;
			txtStatus.Text = lang.Status;

			txtRsDetail.Text = lang.RsDetail;
			txtHeatCondition.Text = lang.HeatCondition;
			txtUpdate.Text = lang.Update;
			txtTutorial.Text = lang.Tutorial;
		}

		public override void DestroyItem (Android.Views.ViewGroup container, int position, Java.Lang.Object objectValue)
		{
			// Undoes the AddView in InstantiateItem; the object is the page view returned there.
			container.RemoveView ((Android.Views.View)objectValue);
		}

		private void BindButtomClickHandler (Android.Views.View tabView, TopViewTabModel tabModel)
		{
			// One listener serves all four buttons and tells them apart by view id.
			var onClick = new OnClick (tabModel);
			var btnRsDetail = (LinearLayout)tabView.FindViewById (Resource.Id.btnRsDetails);
			var btnRsHeatingCondition = (LinearLayout)tabView.FindViewById (Resource.Id.btnRsHeatingCondition);
			var btnUpdateFirmware = (LinearLayout)tabView.FindViewById (Resource.Id.btnUpdateFirmware);
			var btnTurtorial = (LinearLayout)tabView.FindViewById (Resource.Id.btnTutorial);

			// RS tabs get all four actions, FS tabs none, CT tabs only firmware update. Other
			// types leave the buttons visible with no handler.
			switch (tabModel.Type) {
			case Constants.DeviceType.RS:
				btnRsDetail.SetOnClickListener (onClick);
				btnRsHeatingCondition.SetOnClickListener (onClick);
				btnUpdateFirmware.SetOnClickListener (onClick);
				btnTurtorial.SetOnClickListener (onClick);
				break;
			case Constants.DeviceType.FS:
				btnRsDetail.Visibility = ViewStates.Gone;
				btnRsHeatingCondition.Visibility = ViewStates.Gone;
				btnUpdateFirmware.Visibility = ViewStates.Gone;
				btnTurtorial.Visibility = ViewStates.Gone;
				break;
			case Constants.DeviceType.CT:
				btnRsDetail.Visibility = ViewStates.Gone;
				btnRsHeatingCondition.Visibility = ViewStates.Gone;
				btnTurtorial.Visibility = ViewStates.Gone;
				btnUpdateFirmware.SetOnClickListener (onClick);
				break;
			}

			// Whatever the device type, update-serial-number mode hides the whole top info block.
			if(tabModel.IsUpdateSerialNoMode)
			{
				tabView.FindViewById (Resource.Id.layoutTopInfo).Visibility = ViewStates.Gone;
			}
		}

		private void BindDeviceIcon (ImageView imgIcon, TopViewTabModel tabModel)
		{
			// A type other than these three keeps whatever image the layout defines.
			switch (tabModel.Type) {
			case Constants.DeviceType.RS:
				imgIcon.SetImageResource (Resource.Drawable.ico_device_rs);
				break;
			case Constants.DeviceType.FS:
				imgIcon.SetImageResource (Resource.Drawable.ico_device_fs);
				break;
			case Constants.DeviceType.CT:
				imgIcon.SetImageResource (Resource.Drawable.ico_device_ct);
				break;
			}
		}

		/// <summary>
		/// Maps each button id to its command on the tab model, passing null as the parameter; ids
		/// not listed do nothing.
		/// </summary>
		class OnClick : Java.Lang.Object, View.IOnClickListener
		{
			TopViewTabModel _viewmodel;
			public OnClick(TopViewTabModel model)
			{
				_viewmodel = model;
			}

			void View.IOnClickListener.OnClick (View v)
			{
				switch (v.Id) {
				case Resource.Id.btnRsDetails: 
					_viewmodel.RsDetailClicked.Execute (null);
					break;
				case Resource.Id.btnRsHeatingCondition: 
					_viewmodel.HeatingConditionClicked.Execute (null);
					break;
				case Resource.Id.btnUpdateFirmware: 
					_viewmodel.UpdateFirmwareClicked.Execute (null);
					break;
				case Resource.Id.btnTutorial: 
					_viewmodel.TurtorialClicked.Execute (null);
					break;
				}
			}
		}

		/// <summary>
		/// Besides supplying the rows, it is the click listener for every row's connect button and
		/// delete icon, and finds the row through the position stored in the view's Tag.
		/// </summary>
		public class DeviceListviewAdapter : Android.Widget.BaseAdapter, Android.Views.View.IOnClickListener {

			private Android.Content.Context _context;
			private TopViewTabModel _tabModel;

			public string [] items = new string [10];

			public DeviceListviewAdapter (Android.Content.Context context, TopViewTabModel model)
			{
				this._context = context;
				_tabModel = model;
				if(_tabModel != null)
				{
					// Replaces any earlier handler, so only the newest adapter for this model is
					// told about list changes.
					_tabModel.DidItemListChange = HandleListItemChanged;
				}
			}

			private List<TopItemsModel> _listItem
			{
				get{
					// Each access builds a fresh list from ListItem, so Count, GetView and OnClick
					// all read the model's current items; it is null when the model or its list is
					// missing.
					return _tabModel != null && _tabModel.ListItem != null ? _tabModel.ListItem.ToList () : null;
				}
			}

			private void HandleListItemChanged ()
			{
				// Makes the ListView call Count and GetView again for the visible rows.
				NotifyDataSetChanged ();
			}

			public override int Count {
				get { 
					return _listItem == null ? 0 : _listItem.Count; 
				}
			}

			public override View  GetView (int position, View convertView, ViewGroup parent) {

				// A recycled row is reused as it is; only a new row is inflated, with the layout
				// picked by the tab's device type.
				if(convertView == null) {
					switch (_tabModel.Type) {
					case Constants.DeviceType.RS:
						convertView = View.Inflate (_context, Resource.Layout.layout_RC_item, null);
						break;
					case Constants.DeviceType.FS:
						convertView = View.Inflate (_context, Resource.Layout.layout_RC_item_fs, null);
						break;
					case Constants.DeviceType.CT:
						convertView = View.Inflate(_context, Resource.Layout.layout_RC_item_ct, null);
						break;
					}
				}

				// A position past the current item count leaves the row unbound, for example when
				// the list shrank after the ListView last read Count.
				if(position < _listItem.Count) {
					BindData (position, convertView, _tabModel.Type);
				}

				return convertView;
			}

			public override long GetItemId (int position)
			{
				// Ids and items are not used by this adapter; clicks are handled by position
				// instead.
				return 1;
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return null;
			}

			private void BindData (int pos, View container, Constants.DeviceType tabType)
			{
				var itemInfo = _listItem [pos];

				container.FindViewById<TextView> (Resource.Id.txtNickName).Text = itemInfo.NickName;
				var txtVersion = (TextView)container.FindViewById (Resource.Id.txtVersion);
				txtVersion.Text = itemInfo.Version;

				// An invalid version is drawn in red and a valid one in dark grey. Both colours
				// are set so that a recycled row never keeps the wrong one.
				if(!itemInfo.IsValidVersion)
				{
					txtVersion.SetTextColor (Android.Graphics.Color.ParseColor ("#FF0000"));
				}else{
					txtVersion.SetTextColor (Android.Graphics.Color.ParseColor ("#444444"));
				}
				txtVersion.Visibility = ViewStates.Visible;

				container.FindViewById<TextView> (Resource.Id.txtSerial).Text = itemInfo.SerialNo;

				// While an item is connecting, the loading indicator takes the place of the
				// version text, and this overrides the visibility set a few lines above.
				container.FindViewById (Resource.Id.layoutLoadingIndicator).Visibility = itemInfo.IsConnecting ? ViewStates.Visible : ViewStates.Gone;
				txtVersion.Visibility = itemInfo.IsConnecting ? ViewStates.Gone : ViewStates.Visible;

				// All three device types go through the same binder, which then branches on the
				// item's concrete type.
				switch (tabType) {
				case Constants.DeviceType.RS:
					BindRsInfo (container, pos);
					break;
				case Constants.DeviceType.FS:
					BindRsInfo (container, pos);
					break;
				case Constants.DeviceType.CT:
					BindRsInfo (container, pos);
					break;
				}
			}

			private void ConnectButtonClickHandle (object sender, EventArgs e)
			{
				
			}

			private void BindRsInfo (View container, int pos)
			{
				var itemInfo = _listItem [pos];

				var editLayout = (RelativeLayout)container.FindViewById (Resource.Id.layoutEdit);
				var deleteIcon = container.FindViewById (Resource.Id.imgIviDelete);
				// The row position travels in the Tag and is read back in OnClick to find the
				// item.
				deleteIcon.Tag = pos;
				deleteIcon.SetOnClickListener (this);

				// The delete icon is shown only for items that have a DeviceDB record and only
				// outside update-serial-number mode.
				if(itemInfo.DeviceDB != null && !_tabModel.IsUpdateSerialNoMode)
				{
					deleteIcon.Visibility = ViewStates.Visible;
				}else{
					deleteIcon.Visibility = ViewStates.Gone;
				}

				var btnConnect = (Android.Widget.Button)container.FindViewById (Resource.Id.btnConnect);
				btnConnect.Tag = pos;
				btnConnect.SetOnClickListener (this);
				// Reset first because a recycled row may still be disabled from an ExistOnDB item.
				btnConnect.Enabled = true;

				// CT rows start with battery, alert and wear hidden; only the Connected order shows them
				// again below.
				if (itemInfo is CtItemModel) {
					((ImageView)container.FindViewById (Resource.Id.iviBat)).Visibility = ViewStates.Invisible;
					((ImageView)container.FindViewById (Resource.Id.iviAlert)).Visibility = ViewStates.Invisible;
					((LinearLayout)container.FindViewById (Resource.Id.lilErosion)).Visibility = ViewStates.Invisible;
				}

				// An Index outside these three keeps the button enabled and leaves its background
				// as the recycled view had it.
				switch (itemInfo.Index) {
				case Constants.ItemOrder.Connected:
					btnConnect.SetBackgroundResource(Resource.Drawable.btn_bl4);
					// For CT items the erosion percentage is (48 − CountErosion) / 48:
					// CountErosion 12 gives 0.75, shown as "75%". A CountErosion of −1 hides the
					// erosion block.
					if(itemInfo is CtItemModel)
					{
						((ImageView)container.FindViewById (Resource.Id.iviBat)).Visibility = ((CtItemModel)itemInfo).IsBatteryHidden ? ViewStates.Invisible :  ViewStates.Visible;
						((ImageView)container.FindViewById (Resource.Id.iviAlert)).Visibility = ((CtItemModel)itemInfo).IsMarkWarningHidden ? ViewStates.Invisible :  ViewStates.Visible;
						((LinearLayout)container.FindViewById (Resource.Id.lilErosion)).Visibility = ((CtItemModel)itemInfo).CountErosion == -1 ? ViewStates.Gone : ViewStates.Visible;
						((TextView)container.FindViewById (Resource.Id.txtCountErosion)).Text = (((48 - ((CtItemModel)itemInfo).CountErosion)/ 48d).ToString("0%"));
					}
					btnConnect.Enabled = true;
					break;
				case Constants.ItemOrder.CanConnect:
					btnConnect.SetBackgroundColor (Android.Graphics.Color.ParseColor ("#064380"));
					btnConnect.Enabled = true;
					break;
				// Items that already exist in the database show a disabled connect button.
				case Constants.ItemOrder.ExistOnDB:
					btnConnect.SetBackgroundResource (Resource.Drawable.btn_df3);
					btnConnect.Enabled = false;
					break;
				}
				Android.Util.Log.Debug ("DebugTag", "Button state " + btnConnect.Enabled);

				// Removes every '$' and '#' from the model name, and a null name becomes empty
				// text on the button.
				var modelName = itemInfo.ModelName != null ? itemInfo.ModelName.Replace ("$", "").Replace ("#", "") : string.Empty;
				if(!string.IsNullOrEmpty(modelName) && modelName.Length >= 2)
				{
					// Splits the cleaned model name into two lines after its first two characters,
					// e.g. "AB123" becomes "AB" and "123". A cleaned name of one character is
					// shown as is.
					modelName = string.Format ("{0}\n{1}", modelName.Substring (0, 2), modelName.Substring (2, modelName.Length - 2));
				}
				btnConnect.Text = modelName;

				// RS rows show the leaf icon as on or off for eco mode, and show the notify-off
				// icon only while the buzzer flag is off.
				if(itemInfo is RsItemModel)
				{
					var imgLeaf = (ImageView)container.FindViewById (Resource.Id.iviLeaf);
					if(((RsItemModel)itemInfo).IsEcoModeOn)
					{
						imgLeaf.SetImageResource (Resource.Drawable.ico_leaf_on);
					}else
					{
						imgLeaf.SetImageResource (Resource.Drawable.ico_leaf_off);
					}

					var imgBeep = (ImageView)container.FindViewById (Resource.Id.iviBeep);
					if(((RsItemModel)itemInfo).IsBuzzerFlagOff)
					{
						imgBeep.SetImageResource (Resource.Drawable.ico_notify_off);
					}else
					{
						imgBeep.SetImageResource (Android.Resource.Color.Transparent);
					}
				}else if(itemInfo is FsItemModel)
				{
					// FS rows show the alert icon and count.
					var imgArc = (ImageView)container.FindViewById (Resource.Id.iviArc);
					var txtArc = (TextView)container.FindViewById (Resource.Id.txtArcCount);
					// The alert count is shown only for Connected rows with at least one alert.
					if (((FsItemModel)itemInfo).ARCCount > 0 && itemInfo.Index == Constants.ItemOrder.Connected) {
						imgArc.SetImageResource (Resource.Drawable.ico_alert);
						txtArc.Text = ((FsItemModel)itemInfo).ARCCount.ToString ();
					} else {
						imgArc.SetImageResource (Resource.Drawable.ico_alert_off);
						txtArc.Text = "";
					}
				}

				if(itemInfo is RsItemModel || itemInfo is FsItemModel)
				{
					var imgBat = (ImageView)container.FindViewById (Resource.Id.iviBat);
					// Maps 0–100 to five icon steps with decimal rounding, which rounds halves to
					// even: 60 gives 2.4 → 2, 62.5 gives 2.5 → 2, and 87.5 gives 3.5 → 4.
					int batLv = (int)Math.Round (itemInfo.BatteryLevel / 25m);
					var isWarning = itemInfo.BatteryLevel < itemInfo.BatteryWarningThreshold;
					// Step 0 has no warning variant. Any value other than 0–3, including 4 and
					// above, uses the full icons.
					switch (batLv) {
					case 0:
						imgBat.SetImageResource (Resource.Drawable.battery0);
						break;
					case 1:
						if(isWarning)
						{
							imgBat.SetImageResource (Resource.Drawable.battery1_warning);
						}else{
							imgBat.SetImageResource (Resource.Drawable.battery1);
						}
						break;
					case 2:
						if(isWarning)
						{
							imgBat.SetImageResource (Resource.Drawable.battery2_warning);
						}else{
							imgBat.SetImageResource (Resource.Drawable.battery2);
						}
						break;
					case 3:
						if(isWarning)
						{
							imgBat.SetImageResource (Resource.Drawable.battery3_warning);
						}else{
							imgBat.SetImageResource (Resource.Drawable.battery3);
						}
						break;
					default:
						if(isWarning)
						{
							imgBat.SetImageResource (Resource.Drawable.battery4_warning);
						}else{
							imgBat.SetImageResource (Resource.Drawable.battery4);
						}
						break;
					}

					// The icon blinks while the level is under the warning threshold. The
					// animation is cleared otherwise so that a recycled row stops blinking.
					if(isWarning)
					{
						var anim = Android.Views.Animations.AnimationUtils.LoadAnimation(_context,Resource.Animation.blink);
						imgBat.StartAnimation (anim);
					}else{
						imgBat.ClearAnimation ();
					}

				}
			}

			/// <summary>
			/// Uses the Tag position against a fresh snapshot of the items. Connect passes the item
			/// to its own callback, and delete calls the item's DeleteDevice.
			/// </summary>
			public void OnClick(View v)
			{
				Android.Util.Log.Debug ("DebugTag", "Button connection click");
				var pos = (int)v.Tag;
				switch (v.Id) {
				case Resource.Id.btnConnect: 
					_listItem [pos].ConnectBLClickCallBack.Invoke (_listItem [pos]);
					break;
				case Resource.Id.imgIviDelete: 
					_listItem [pos].DeleteDevice.Invoke ();
					break;
				}
			}

			/// <summary>
			/// Handles one touch gesture at a time. Down starts a delayed long-press check, Move
			/// decides between a vertical scroll and a horizontal swipe, and Up or Cancel either
			/// snaps the row open or closed or reports a tap.
			/// </summary>
			class ITouch : Java.Lang.Object, View.IOnTouchListener {
				
				View _view;
				View _iconDelete;
				TopItemsModel _model;

				float _oldX;

				float _oldY;
				DateTime _oldTime;

				/// <summary>
				/// Static, so it is shared by all instances and rewritten from the
				/// icon_toggle_width dimension each time one is constructed; it is the slide
				/// distance in pixels that fully shows the delete icon.
				/// </summary>
				static public float THRESHOLD;
				bool isFirst;
				bool isScrollVertical;
				bool isLongPress;
				bool isScrollHorizontal;
				bool isInvalid;

				/// <summary>
				/// Movement slop in pixels, then the long-press delay in milliseconds.
				/// </summary>
				const int MIN_THRESHOLD = 10;
				const int LONGPRESS_TIME = 300;

				OnClick _onClick;
				OnLongClick _onLongClick;

				enum Orientation {
					LR,
					RL
				}
				Orientation _orientation;

				public delegate void OnClick ();
				public delegate void OnLongClick ();

				public ITouch (TopItemsModel model, View view, View iconDelete, OnClick onClick, OnLongClick onLong)
				{
					_model = model;
					_view = view;
					_iconDelete = iconDelete;
					_onClick = onClick;
					_onLongClick = onLong;
					THRESHOLD = _view.Context.Resources.GetDimensionPixelSize(Resource.Dimension.icon_toggle_width);
				}

				public bool OnTouch (View v, MotionEvent e)
				{
					// Rows without a DeviceDB record do not consume touches, so they get no swipe,
					// long press or tap handling here.
					if (_model.DeviceDB == null) {
						return false;
					}

					Android.Util.Log.Debug ("DebugTag8", "Action " + e.Action);
					switch (e.Action) {
					case MotionEventActions.Down:
						_oldX = e.GetX ();
						_oldY = e.GetY ();
						_oldTime = DateTime.Now;

						isFirst = true;
						isScrollVertical = false;
						isScrollHorizontal = false;
						isLongPress = false;
						isInvalid = false;

						// After the delay, fires the long-click callback only if the gesture is
						// still undecided: no scroll has started and no Up or Cancel has set
						// isInvalid.
						_view.PostDelayed (() => {
							if(isFirst && !isInvalid && !isScrollHorizontal && !isScrollVertical)
							{
								var t = DateTime.Now.Subtract(_oldTime).Milliseconds;
								Android.Util.Log.Debug("DebugTag8","Move Long "+t);
								if(t>=LONGPRESS_TIME)
								{
									isFirst = false;
									isLongPress = true;
									if(_onLongClick != null)
									{
										_onLongClick();
									}
								}
							}
						},LONGPRESS_TIME);
						break;
					case MotionEventActions.Move:
						Android.Util.Log.Debug ("DebugTag8", "Start move1");
						// Once a gesture is a vertical scroll or a long press, later moves are
						// ignored.
						if (!isScrollVertical && !isLongPress)
						{
							Android.Util.Log.Debug ("DebugTag8", "Start move2");
							var a = Math.Abs (e.GetX () - _oldX);
							var b = Math.Abs (e.GetY () - _oldY);

							if (isFirst) {
								// Vertical scrolling wins when the vertical distance is over 10 px
								// and larger than the horizontal one; otherwise more than 10 px
								// horizontally starts a swipe.
								if (b > MIN_THRESHOLD && b > a) {
									Android.Util.Log.Debug ("DebugTag8", "Move Y");
									isScrollVertical = true;
								} else if (a > MIN_THRESHOLD) {
									isFirst = false;
									isScrollHorizontal = true;

									// Finger movement is multiplied by five. With THRESHOLD 80 and
									// the row at −30, a 4 px move left gives −20 and a new X of
									// −50, which is applied as is. At −90 it would clamp to −80
									// and enable the delete icon, and any positive value snaps
									// back to 0.
									var moveX = (e.GetX () - _oldX) * 5;
									_oldX = e.GetX ();
									var newValue = _view.GetX () + moveX;
									_orientation = moveX < 0 ? Orientation.RL : Orientation.LR;

									Android.Util.Log.Debug ("DebugTag8", "Move X"+newValue);
									if (newValue < 0 && Math.Abs (newValue) > THRESHOLD) {
										Android.Util.Log.Debug ("DebugTag8", "Move X1"+newValue);
										_view.SetX (-THRESHOLD);
										_iconDelete.Enabled = true;
										_iconDelete.Clickable = true;
										_model.DelIconIsShowing = true;
									} else if (newValue > 0) {
										Android.Util.Log.Debug ("DebugTag8", "Move X2"+newValue);
										_view.SetX (0);
										_iconDelete.Enabled = false;
										_iconDelete.Clickable = false;
										_model.DelIconIsShowing = false;
									} else {
										Android.Util.Log.Debug ("DebugTag8", "Move X3"+newValue);
										_view.SetX (newValue);
									}
								}
							}else{
								// Later moves of a swipe apply the same amplification and
								// clamping, measured from the last finger X.
								var moveX = (e.GetX () - _oldX) * 5;
								_oldX = e.GetX ();
								var newValue = _view.GetX () + moveX;
								_orientation = moveX < 0 ? Orientation.RL : Orientation.LR;
								if (newValue < 0 && Math.Abs (newValue) > THRESHOLD) {
									Android.Util.Log.Debug ("DebugTag8", "Move X11" + newValue);
									_view.SetX (-THRESHOLD);
									_iconDelete.Enabled = true;
									_iconDelete.Clickable = true;
									_model.DelIconIsShowing = true;
								} else if (newValue > 0) {
									Android.Util.Log.Debug ("DebugTag8", "Move X12" + newValue);
									_view.SetX (0);
									_iconDelete.Enabled = false;
									_iconDelete.Clickable = false;
									_model.DelIconIsShowing = false;
								} else {
									Android.Util.Log.Debug ("DebugTag8", "Move X13" + newValue);
									_view.SetX (newValue);
								}
							}
						}
						break;
					case MotionEventActions.Up:
					case MotionEventActions.Cancel:
						// Marks the gesture finished so the pending long-press check does nothing.
						isInvalid = true;
						if (!isFirst) {

							// The snap distance depends on the last direction: a quarter of
							// THRESHOLD after moving left, three quarters after moving right. With
							// THRESHOLD 80, a row released at −25 after a left move snaps open to
							// −80, while a row released at −50 after a right move closes to 0.
							var mDragThreshold = THRESHOLD * (_orientation == Orientation.RL ? 0.25 : 0.75);

							if (( Math.Abs (_view.GetX ()) > mDragThreshold )) {
								_view.SetX (-THRESHOLD);
								_iconDelete.Enabled = true;
								_iconDelete.Clickable = true;
								_model.DelIconIsShowing = true;
							} else {
								_view.SetX (0);
								_iconDelete.Enabled = false;
								_iconDelete.Clickable = false;
								_model.DelIconIsShowing = false;
							}
						} else if (!isScrollVertical && !isScrollHorizontal)
						{
							// It counts as a tap only when the finger moved less than 10 px on
							// both axes since Down.
							var a = Math.Abs (e.GetX () - _oldX);
							var b = Math.Abs (e.GetY () - _oldY);
							if(a < MIN_THRESHOLD && b< MIN_THRESHOLD)
							{
								isFirst = false;
								if(_onClick != null)
								{
									_onClick();
								}
							}
						}
						break;
					}
					// Every event is consumed for rows that have a DeviceDB record.
					return true;
				}
			} 
		}
	}
}
