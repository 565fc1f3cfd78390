namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// CT log data text model
    /// </summary>
    public class CTLogDataTextViewModel : Base.BaseViewModel
    {
        /// <summary>
        /// Column titles and buttons of the cleaver cut log. Latitude and Longitude share the FS
        /// log captions, since no CT ones exist.
        /// </summary>
        public string LogDataList => Localize.Resource.AppResources.LOG_DATA_DESCRIPTION;
        public string Location => Localize.Resource.AppResources.CT_LOG_LOCATION;
        public string BladePosition => Localize.Resource.AppResources.CT_LOG_BLADE_POSITION;
        public string HeightPosition => Localize.Resource.AppResources.CT_LOG_HEIGHT_POSITION;
        public string Latitude => Localize.Resource.AppResources.FS_LOG_LATITUDE;
        public string Longitude => Localize.Resource.AppResources.FS_LOG_LONGITUDE;
        public string Lastest => Localize.Resource.AppResources.LOG_DATA_LASTEST;
        public string Export => Localize.Resource.AppResources.EXPORT;
        public string Delete => Localize.Resource.AppResources.DELETE;
        public string NoData => Localize.Resource.AppResources.MESSAGE_NO_DATA;

        /// <summary>
        /// Constructor
        /// </summary>
        public CTLogDataTextViewModel() { }
    }
}
