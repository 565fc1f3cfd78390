using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Open source text model
    /// </summary>
    public class OpenSourceTextModel : BaseViewModel
    {
        /// <summary>
        /// Resolved on each read so the credit text follows the current UI language after a change
        /// notification.
        /// </summary>
        public string GeolocatorPlugin => Localize.Resource.AppResources.OPEN_SOURCE_GEO;

        /// <summary>
        /// Constructor
        /// </summary>
        public OpenSourceTextModel() { }
    }
}
