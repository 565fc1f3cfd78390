using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using WelmeBex.Bluetooth;
using WelmeBex.Localize.Resource;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
	/// <summary>
	/// Shows the cleaver's 16 × 3 blade counter table (counter command 3) and clears it (counter
	/// command 10) after the user confirms.
	/// </summary>
	public class CTListBladeUsedViewModel : TemplateViewModel
	{
		public Action<bool> DidLoadContent;

		/// <summary>
		/// The table is read each time the screen appears, so it follows the cuts made while the
		/// user was elsewhere.
		/// </summary>
		public CTListBladeUsedViewModel() : base()
		{
			MessagingCenter.Subscribe<NavigationMessage>(this, eNavigationMessage.CTListBladeUsedAppearing.ToString(), (msg) =>
			{
				UpdateConnectionState();
			});
		}

		public void UnSubscribe()
		{
			MessagingCenter.Unsubscribe<NavigationMessage>(this, eNavigationMessage.CTListBladeUsedAppearing.ToString());
		}

		public override eNavigationMessage ScreenKey
		{
			get
			{
				return eNavigationMessage.CTListBladeUsed;
			}
		}

		public override Constants.DeviceType DeviceType
		{
			get
			{
				return Constants.DeviceType.CT;
			}
		}

		public override string BackButtonTitle
		{
			get { return AppResources.CT_USAGE_COUNT_LIST; }
		}

		private ListBladeUsedTextViewModel _language = new ListBladeUsedTextViewModel();
		public override BaseViewModel LanguageVM
		{
			get
			{
				return _language;
			}
		}

		public override void HandleEvents()
		{
			base.HandleEvents();
			RefreshCommandClick = new Command(() =>
			{
				if (IsEventValid())
				{
					UpdateConnectionState();
				}
			});
			BladeResetClick = new Command(() =>
			{
				if (IsEventValid() && IsBleConnected)
				{
					// The screen shows the confirm popup and calls back only on Yes.
					var msg = new NavigationMessage { CallBack = obj => ResetCounter() };
					MessagingCenter.Send(msg, eNavigationMessage.ShowCTListPopupConfirm.ToString());
				}
			});
		}

		/// <summary>
		/// The loading view stays up while the table is read; a disconnected cleaver shows the
		/// last table read.
		/// </summary>
		protected override void UpdateConnectionState(object sender = null)
		{
			base.UpdateConnectionState(sender);
			IsShowContentView = false;
			Task.Run(async () =>
			{
				await ReadAllCounter();
				IsShowContentView = true;
			});
		}

		private void ResetCounter()
		{
			if (!IsBleConnected)
			{
				return;
			}
			RsCommandApi.ShareInstance.ClearAllCounter(_ribbonModel, (res) =>
			{
				if (res.Status == BLEResponseStatus.Success)
				{
					UpdateConnectionState();
				}
			});
		}

		/// <summary>
		/// The grid builds its cells from the first list it gets, so later reads update the same
		/// Counter items in place. Both happen on the main thread.
		/// </summary>
		private Task<BLEResult> ReadAllCounter()
		{
			var tcs = new TaskCompletionSource<BLEResult>();
			if (IsBleConnected && _ribbonModel != null)
			{
				RsCommandApi.ShareInstance.ReadAllCounter(_ribbonModel, (res) =>
				{
					List<Counter> li = res.Result as List<Counter>;
					if (res.Status != BLEResponseStatus.Success || li == null)
					{
						tcs.SetResult(res);
						return;
					}
					Device.BeginInvokeOnMainThread(() =>
					{
						if (ListCounter == null || ListCounter.Count != li.Count)
						{
							ListCounter = new ObservableCollection<Counter>(li);
						}
						else
						{
							for (int i = 0; i < li.Count; i++)
							{
								ListCounter[i].Update(li[i]);
							}
						}
						tcs.SetResult(res);
					});
				});
			}
			else
			{
				tcs.SetResult(new BLEResult { Status = BLEResponseStatus.Faile });
			}
			return tcs.Task;
		}

		public ICommand RefreshCommandClick { get; set; }

		public ICommand BladeResetClick { get; set; }

		private bool _isShowContentView = false;
		public bool IsShowContentView
		{
			get
			{
				return _isShowContentView;
			}
			set
			{
				_isShowContentView = value;
				PushPropertyChanged("IsShowContentView");
				PushPropertyChanged("IsShowLoadingView");
				if (DidLoadContent != null)
				{
					DidLoadContent(_isShowContentView);
				}
			}
		}

		public bool IsShowLoadingView
		{
			get
			{
				return !IsShowContentView;
			}
		}

		private Constants.HeightPositionState _heightPosition;
		/// <summary>
		/// The blade height the cleaver is at; the screen highlights that row.
		/// </summary>
		public Constants.HeightPositionState HeightPosition
		{
			get
			{
				return _heightPosition;
			}
			set
			{
				_heightPosition = value;
				PushPropertyChanged("HeightPosition");
			}
		}

		private ObservableCollection<Counter> _listCounter;
		public ObservableCollection<Counter> ListCounter
		{
			get
			{
				return _listCounter;
			}
			set
			{
				_listCounter = value;
				PushPropertyChanged("ListCounter");
			}
		}
	}
}
