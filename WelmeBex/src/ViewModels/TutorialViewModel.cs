using System;
using System.Collections.Generic;
using System.Windows.Input;
using WelmeBex.Models;
using WelmeBex.Utils;
using WelmeBex.ViewModels.Base;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    /// <summary>
    /// Coach marks shown over the CT menu on first use. Each TutorialInformation is one highlighted
    /// circle; OK steps to the next one, and after the last it closes the popup.
    /// </summary>
    public class TutorialViewModel : ScreenViewModel
    {
        /// <summary>
        /// Size of the pointer icon, and the length of its sliding animation in the screen.
        /// </summary>
        private const int POINTER_SIZE = 30;
        private const int POINTER_SLIDE = 100;
        private const int TEXT_MARGIN = 13;

        private List<TutorialInformation> _tutorialInformations;
        private int _count = 0;
        private Constants.TutorialStatus _tutorialNotify = Constants.TutorialStatus.None;
        private TutorialTextViewModel _language = new TutorialTextViewModel();

        public override eNavigationMessage ScreenKey
        {
            get { return eNavigationMessage.Tutorial; }
        }

        public override BaseViewModel LanguageVM
        {
            get { return _language; }
        }

        public override void HandleEvents()
        {
            base.HandleEvents();
            ButtonSkipClick = new Command(() =>
            {
                if (TutorialInformations != null && Count < TutorialInformations.Count - 1)
                {
                    Count++;
                    TutorialNotify = Constants.TutorialStatus.Next;
                }
                else
                {
                    // The screen removes itself on Skip.
                    MessagingCenter.Send(new NavigationMessage(), eNavigationMessage.Skip.ToString());
                }
            });
        }

        /// <summary>
        /// Setting the list places the pointer and the text at the first circle. The circle's
        /// diameter is the larger of the width and height, as the platform view draws it.
        /// </summary>
        public List<TutorialInformation> TutorialInformations
        {
            get { return _tutorialInformations; }
            set
            {
                _tutorialInformations = value;
                if (_tutorialInformations != null && _tutorialInformations.Count > 0)
                {
                    TutorialInformation first = _tutorialInformations[0];
                    double diameter = Math.Max(first.Width, first.Height);
                    // The pointer slides POINTER_SLIDE to the right, so it starts half of that
                    // left of the centre and crosses it.
                    PositionSelect = new Point(first.X + diameter / 2 - POINTER_SIZE / 2 - POINTER_SLIDE / 2, first.Y + diameter / 2 - POINTER_SIZE / 2);
                    PositionTextWheelScroll = new Point(TEXT_MARGIN, first.Y + diameter + TEXT_MARGIN);
                }
                PushPropertyChanged("TutorialInformations");
            }
        }

        public Point PositionSelect { get; private set; }

        public Point PositionTextWheelScroll { get; private set; }

        /// <summary>
        /// Index of the circle shown. The pointer and the description belong to the first one.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set
            {
                _count = value;
                PushPropertyChanged("Count");
                PushPropertyChanged("IsSelect");
            }
        }

        public bool IsSelect
        {
            get { return Count == 0; }
        }

        /// <summary>
        /// Only OK closes the popup, so a stray tap does not dismiss the tutorial.
        /// </summary>
        public bool IsCloseWhenBackground
        {
            get { return false; }
        }

        /// <summary>
        /// Next tells the platform view to move to the next circle.
        /// </summary>
        public Constants.TutorialStatus TutorialNotify
        {
            get { return _tutorialNotify; }
            set
            {
                _tutorialNotify = value;
                PushPropertyChanged("TutorialNotify");
            }
        }

        public ICommand ButtonSkipClick { get; set; }
    }
}
