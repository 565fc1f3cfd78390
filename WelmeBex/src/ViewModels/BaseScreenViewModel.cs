/*
 * Supplies default captions and state for a screen's back, next and exit buttons. Captions come
 * from the localized resources, and all three buttons report visible and enabled. A derived screen
 * overrides single members to change that. The three click commands are plain settable slots for
 * the derived screen or view to fill.
 */
using WelmeBex.ViewModels.Base;
using WelmeBex.Localize.Resource;
using System.Windows.Input;

namespace WelmeBex.ViewModels
{
    public class BaseScreenViewModel : TemplateViewModel
    {
        public virtual string BackButton
        {
            get {return AppResources.BACK;}
        }

        public virtual string MoveButton
        {
            get { return AppResources.NEXT; }
        }

        public virtual string ExitButton
        {
            get { return AppResources.EXIT; }
        }

        public virtual bool IsMoveButtonVisible
        {
            get { return true; }
        }

        public virtual bool IsBackButtonVisible
        {
            get { return true; }
        }

        public virtual bool IsExitButtonVisible
        {
            get { return true; }
        }

        public virtual bool IsMoveButtonEnable
        {
            get { return true; }
            // The setter is empty, so an assignment has no effect and the getter keeps returning
            // true unless a subclass overrides both.
            set{}
        }

        public virtual bool IsBackButtonEnable
        {
            get { return true; }
            set { }
        }

        public virtual bool IsExitButtonEnable
        {
            get { return true; }
        }

        public ICommand BackClick { get; set; }
        public ICommand ExitClick { get; set; }
        public ICommand MoveClick { get; set; }

        /// <summary>
        /// This get-only auto-property is never assigned here, so it yields the enum's default
        /// value unless a subclass overrides it.
        /// </summary>
        public override eNavigationMessage ScreenKey
        {
            get;
        }

    }

}
