/*
 * Provides the wheel-scroll tutorial description and its OK button text, both read from
 * AppResources on every get.
 */
namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Tutorial text model
    /// </summary>
    public class TutorialTextViewModel:Base.BaseViewModel
    {
        public string Description => Localize.Resource.AppResources.TUTORIAL_CT_DESCRIPTION_WHEEL_SCROLL;
        public string OK => Localize.Resource.AppResources.OK;

        /// <summary>
        /// Constructor
        /// </summary>
        public TutorialTextViewModel() { }
    }
}
