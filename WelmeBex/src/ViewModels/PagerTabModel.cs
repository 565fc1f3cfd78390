/*
 * Plain data holder for one tutorial pager tab, with a title, two text sections and an image,
 * reporting RSTutorial as its screen key.
 */
using WelmeBex.ViewModels.Base;
namespace WelmeBex.ViewModels
{
    public class PagerTabModel:ScreenViewModel
    {
        public override eNavigationMessage ScreenKey
        {
            get{ return eNavigationMessage.RSTutorial;}
        }

        public string Title
        {
            get;set;
        }
        public string TextSession1
        {
            get;set;
        }

        public string TextSession2
        {
            get;
            set;
        }
        public string Image
        {
            get;set;
        }
    }
}
