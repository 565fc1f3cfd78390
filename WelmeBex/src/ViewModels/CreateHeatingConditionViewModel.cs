/*
 * Runs a short wizard that turns the user's choices into a new heat condition and sends it to
 * other screens through MessagingCenter. The private _step counter drives every piece of state.
 * Step 0 lists four fiber options and step 1 lists three count ranges. Steps 2 and 3 change the
 * popup title and button texts. Choosing a list item records the choice and either advances or
 * builds the condition. The popup's OK command routes the condition to device selection or to the
 * create dialog, while cancel advances the popup or closes the flow.
 */
using System;
using WelmeBex.ViewModels.LanguagesModel;

using System.Collections.ObjectModel;
using WelmeBex.Models;
using Menu = WelmeBex.Models.Menu;

using System.Windows.Input;
using Xamarin.Forms;

using WelmeBex.ViewModels.Base;
using WelmeBex.Utils;
using WelmeBex.Bluetooth;

namespace WelmeBex.ViewModels
{
	public class CreateHeatingConditionViewModel : BaseScreenViewModel
	{
		/// <summary>
		/// Step index shared by list building, item handling, the popup commands and every text
		/// property.
		/// </summary>
		private int _step;
		private CreateHeatingConditionTextViewModel _language = new CreateHeatingConditionTextViewModel();
		private ObservableCollection<Models.Menu> _menuItems = new ObservableCollection<Models.Menu>();
		private int _rowHeight;
		/// <summary>
		/// Kept across steps because the level chosen at step 1 still depends on the step-0 choice.
		/// </summary>
		private Menu _stepOneResult;
		private Menu _stepTwoResult;
		/// <summary>
		/// Heat level sent with the condition, always 1 to 4. RegularCompletionTime comes from
		/// ShutdownValue, which is always set to 3.
		/// </summary>
		private uint TemperatureLevel { get; set; }
		private uint ShutdownValue { get; set; }

		public CreateHeatingConditionViewModel()
		{
			InitByStep();
		}
		public override string BackButtonTitle
		{
			get
			{
				return Localize.Resource.AppResources.CREATE_HEATING_CONDITION;
			}
		}
		private void InitByStep()
		{
			_menuItems.Clear();

			// Step 0 shows taller rows with a fiber image; every other step shows plain text rows
			// 60 high.
			if (_step == 0)
			{
				ListRowHeight = 83;
				// The image is square: ImageSize gives both its width and its height.
				int ImageSize = 49;

				Thickness margin = new Thickness(15, 0, 14, 0);
				_menuItems.Add(new Menu { Index = 0, Content = _language.Single, ContentAlignment = TextAlignment.Start, Image = "img_fiber", ImageWidth = ImageSize, ImageHeight = ImageSize, ImageMargin = margin });
				_menuItems.Add(new Menu { Index = 1, Content = _language.Normal, ContentAlignment = TextAlignment.Start, Image = "img_fiber", ImageWidth = ImageSize, ImageHeight = ImageSize, ImageMargin = margin });
				_menuItems.Add(new Menu { Index = 2, Content = _language.SWR, ContentAlignment = TextAlignment.Start, Image = "img_fiber", ImageWidth = ImageSize, ImageHeight = ImageSize, ImageMargin = margin });
				// The last option has no image, so its text is centered instead of start-aligned.
				_menuItems.Add(new Menu { Index = 3, Content = _language.Other, ContentAlignment = TextAlignment.Center });
			}
			else
			{
				ListRowHeight = 60;
				_menuItems.Add(new Menu { Index = 0, Content = _language.TwoToFour, ContentAlignment = TextAlignment.Start });
				_menuItems.Add(new Menu { Index = 1, Content = _language.FiveToEight, ContentAlignment = TextAlignment.Start });
				_menuItems.Add(new Menu { Index = 2, Content = _language.NineToTwelve, ContentAlignment = TextAlignment.Start });
			}

		}

		public override void HandleEvents()
		{
			base.HandleEvents();
			// The command parameter is cast straight to Menu, so the view must pass the tapped
			// Menu item.
			ItemClicked = new Command((obj) =>
			{
				if (IsEventValid())
				{
					OnItemSelected((Menu)obj);
				}
			});
			ProcessCommand = new Command(new Action<object>((obj) =>
			{
				OnOkSelected();
			}));
			// At step 2 or 3 cancel moves the popup one step further. At any other step it closes
			// the whole flow.
			CancelCommand = new Command(new Action<object>((obj) =>
			{
				if (_step == 2 || _step == 3)
				{
					_step++;
					// The parameter carries the new step value, 3 or 4, so the popup can show the
					// matching texts.
					MessagingCenter.Send(new NavigationMessage() { Parameter = _step }, eNavigationMessage.ShowCreateHeatingCondtionPopup.ToString());
				}
				else
				{
					MessagingCenter.Send<NavigationMessage>(new NavigationMessage(), eNavigationMessage.CloseCreateHeatingCondtion.ToString());
				}

			}));
		}

		private void OnOkSelected()
		{
			// Option index to level: Single (0) gives 1 and SWR (2) gives 4. Normal (1) and Other
			// (3) depend on the range picked at step 1. TwoToFour or FiveToEight (index 0 or 1)
			// gives 2, and NineToTwelve (2) gives 3. For example, Normal with FiveToEight gives
			// level 2.
			switch (_stepOneResult.Index)
			{
				case 0:
					TemperatureLevel = 1;
					break;

				case 2:
					TemperatureLevel = 4;
					break;

				default:
					if (_stepTwoResult.Index <= 1)
					{
						TemperatureLevel = 2;
					}
					else
					{
						TemperatureLevel = 3;
					}
					break;
			}
			ShutdownValue = 3;

			var newHeatCondition = new HeatConditions{ HeatLevel = TemperatureLevel, RegularCompletionTime = ShutdownValue, Title = string.Empty };
            // At step 2 or 4 the bare HeatConditions goes to device selection. Otherwise it is
            // wrapped in a HeatingConditionItem and opened in the create dialog.
            if (_step == 2 || _step == 4)
            {
                MessagingCenter.Send<NavigationMessage>(new NavigationMessage() { Parameter = newHeatCondition }, eNavigationMessage.ShowSelectDevice.ToString());
            }
            else
            {
                HeatingConditionItem heatCondition = new HeatingConditionItem(newHeatCondition);
                heatCondition.UpdatedDataCallback = UpdatedHeatCondition;
                MessagingCenter.Send<NavigationMessage>(new NavigationMessage() { Parameter = heatCondition }, eNavigationMessage.ShowCreateHeatingConditionDialog.ToString());
            }


            // Resets the counter so the next pass starts at the option list, or at the range list
            // when the first choice was Single. The list and texts are not rebound here.
            if (_stepOneResult != null && _stepOneResult.Index == 0)
            {
                _step = 0;
            }
            else
            {
                _step = 1;
            }
		}

		/// <summary>
		/// Called by the created item once its data is updated, and asks for the edit-selection
		/// screen.
		/// </summary>
		private void UpdatedHeatCondition()
		{
			MessagingCenter.Send<NavigationMessage>(new NavigationMessage() { }, eNavigationMessage.ShowSelectEditHeatCondition.ToString());
		}

		/// <summary>
		/// The choice is stored only at steps 0 and 1. Calls made at any other step change nothing.
		/// </summary>
		private void OnItemSelected(Menu menu)
		{
			if (_step == 0)
			{
				_stepOneResult = menu;
			}
			else if (_step == 1)
			{
				_stepTwoResult = menu;
			}


			if (_step == 0)
			{
				// Single needs no range, so the condition is created right away without moving to
				// step 1.
				if (_stepOneResult.Index == 0)
				{
					TemperatureLevel = 1;
					AddHeatCondition();
				}
				else
				{
					// Advances to step 1 and rebuilds the list with the three range options.
					_step++;
					BindingData();
				}


			}
			else if (_step == 1)
			{
				// Uses the same level mapping as OnOkSelected. Both places must be changed
				// together to keep the results the same.
				switch (_stepOneResult.Index)
				{
					case 0:
						TemperatureLevel = 1;
						break;

					case 2:
						TemperatureLevel = 4;
						break;

					default:
						if (_stepTwoResult.Index <= 1)
						{
							TemperatureLevel = 2;
						}
						else
						{
							TemperatureLevel = 3;
						}
						break;
				}
				AddHeatCondition();
			}

		}

		private void AddHeatCondition()
		{
			ShutdownValue = 3;

			HeatingConditionItem heatCondition = new HeatingConditionItem(new HeatConditions { HeatLevel = TemperatureLevel, RegularCompletionTime = ShutdownValue, Title = string.Empty });
			heatCondition.UpdatedDataCallback = UpdatedHeatCondition;
			MessagingCenter.Send<NavigationMessage>(new NavigationMessage() { Parameter = heatCondition }, eNavigationMessage.ShowCreateHeatingConditionDialog.ToString());
		}


		/// <summary>
		/// MenuItems keeps the same collection instance, so clearing and refilling it updates the
		/// bound list. The texts and flags below are announced by name.
		/// </summary>
		private void BindingData()
		{
			InitByStep();
			PushPropertyChanged("Description");

			PushPropertyChanged("IsListButtonVisible");
			PushPropertyChanged("IsListMenuItemVisible");
			// The ListRowHeight setter raises no notification, so the new height reaches the view
			// only through this call.
			PushPropertyChanged("ListRowHeight");

			PushPropertyChanged("PopupTitle");
			PushPropertyChanged("ProcessButton");
			PushPropertyChanged("CancelButton");
		}

		public ObservableCollection<Models.Menu> MenuItems
		{
			get { return _menuItems; }
		}

		public string Description
		{
			get
			{
				if (_step == 0)
				{
					return _language.DescriptionStep1;
				}
				else
				{
					return _language.DescriptionStep2;
				}
			}
		}

		/// <summary>
		/// Step 2 shows DescriptionStep3 and step 3 shows DescriptionStep4. Every other step,
		/// including 4, shows DescriptionStep5.
		/// </summary>
		public string PopupTitle
		{
			get
			{
				if (_step == 2)
				{
					return _language.DescriptionStep3;
				}
				if (_step == 3)
				{
					return _language.DescriptionStep4;
				}
				else
				{
					return _language.DescriptionStep5;
				}
			}
		}

		public string ProcessButton
		{
			get
			{
				if (_step == 2)
				{
					return _language.Yes;
				}
				if (_step == 3)
				{
					return _language.Yes;
				}
				else
				{
					return _language.Yes;
				}
			}
		}

		/// <summary>
		/// Step 2 shows "not sure", which advances the popup. Later steps show "no".
		/// </summary>
		public string CancelButton
		{
			get
			{
				if (_step == 2)
				{
					return _language.NotSure;
				}
				if (_step == 3)
				{
					return _language.No;
				}
				else
				{
					return _language.No;
				}
			}
		}
		public int ListRowHeight
		{
			get { return _rowHeight; }
			set
			{
				_rowHeight = value;
			}
		}
		public override string HeaderTextSection1
		{
			get
			{
				return _language.HeaderTextSection1;
			}
		}

		public bool IsListButtonVisible
		{
			get
			{
                return false;
			}
		}

		public bool IsListMenuItemVisible
		{
			get
			{
				return true;
			}
		}

		public override void UpdateUILanguage()
		{
			base.UpdateUILanguage();
			// Rebinding after a language change reapplies the localized menu texts as well as the
			// text properties.
			BindingData();
		}

		public override BaseViewModel LanguageVM
		{
			get
			{
				return _language;
			}
		}

		public override eNavigationMessage ScreenKey
		{
			get
			{
				return eNavigationMessage.CreateHeatingCondition;
			}
		}

		public ICommand ItemClicked { get; set; }
		public ICommand ProcessCommand { get; set; }
		public ICommand CancelCommand { get; set; }
	}
}
