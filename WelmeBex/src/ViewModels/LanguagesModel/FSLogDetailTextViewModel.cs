/*
 * Exposes the labels of the fusion splice log detail screen as properties that read AppResources
 * on each get. Nothing is cached, so a change notification with an empty property name refreshes
 * every label after a language change.
 */
namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// FS Log detail text model
    /// </summary>
    public class FSLogDetailTextViewModel : Base.BaseViewModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FSLogDetailTextViewModel() { }

        /// <summary>
        /// These labels head the summary and data sections of the log detail.
        /// </summary>
        public string SpliceResultSummary => Localize.Resource.AppResources.FS_LOG_SPLICE_RESULT_SUMMARY;
        public string SpliceData => Localize.Resource.AppResources.FS_LOG_SPLICE_DATA;
        public string Time => Localize.Resource.AppResources.FS_LOG_TIME;
        public string Mode => Localize.Resource.AppResources.FS_LOG_MODE;
        public string Error => Localize.Resource.AppResources.FS_LOG_ERROR;
        public string Memo => Localize.Resource.AppResources.FS_LOG_MEMO;
        public string ConnectionLoss => Localize.Resource.AppResources.FS_LOG_LOSS;
        public string LeftFaceAngle => Localize.Resource.AppResources.FS_LOG_CLEAVE_LEFT;
        public string RightFaceAngle => Localize.Resource.AppResources.FS_LOG_CLEAVE_RIGHT;
        public string FiberAngle => Localize.Resource.AppResources.FS_LOG_FIBER_ANGLE;
        /// <summary>
        /// CompositeAxisGapClad and AxisDeviation both read FS_LOG_OFFSET_CLAD, so they always show
        /// the same text.
        /// </summary>
        public string CompositeAxisGapClad => Localize.Resource.AppResources.FS_LOG_OFFSET_CLAD;
        public string CompositeAxisGapCore => Localize.Resource.AppResources.FS_LOG_OFFSET_CORE;
        /// <summary>
        /// No reads FS_LOG_FIBER_NO.
        /// </summary>
        public string No => Localize.Resource.AppResources.FS_LOG_FIBER_NO;
        public string EndFaceDistance => Localize.Resource.AppResources.FS_LOG_GAP;
        public string AxisDeviation => Localize.Resource.AppResources.FS_LOG_OFFSET_CLAD;
        /// <summary>
        /// The multi-fiber variant has its own resource, so it can differ from AxisDeviation.
        /// </summary>
        public string AxisDeviationMulti => Localize.Resource.AppResources.FS_LOG_OFFSET_CLAD_MULTI;
        /// <summary>
        /// The FERRBIT properties keep their resource key names as property names. Bindings must
        /// use these exact upper-case names.
        /// </summary>
        public string FERRBIT_LOSS => Localize.Resource.AppResources.FERRBIT_LOSS;
        public string FERRBIT_BUBBLE => Localize.Resource.AppResources.FERRBIT_BUBBLE;
        public string FERRBIT_FAT => Localize.Resource.AppResources.FERRBIT_FAT;
        public string FERRBIT_THIN => Localize.Resource.AppResources.FERRBIT_THIN;
        public string FERRBIT_TAPER => Localize.Resource.AppResources.FERRBIT_TAPER;
        public string FERRBIT_ARCDUST => Localize.Resource.AppResources.FERRBIT_ARCDUST;
        public string FERRBIT_OFFSET => Localize.Resource.AppResources.FERRBIT_OFFSET;
        public string FERRBIT_CLEAVEANGLE => Localize.Resource.AppResources.FERRBIT_CLEAVEANGLE;
        public string FERRBIT_CLEAVESHAPE => Localize.Resource.AppResources.FERRBIT_CLEAVESHAPE;
        public string FERRBIT_FIBERANGEL => Localize.Resource.AppResources.FERRBIT_FIBERANGEL;
        public string FERRBIT_SEPARATED => Localize.Resource.AppResources.FERRBIT_SEPARATED;
        public string FERRBIT_GAP => Localize.Resource.AppResources.FERRBIT_GAP;
        /// <summary>
        /// Location, longitude and latitude labels for the position stored with a log.
        /// </summary>
        public string Location => Localize.Resource.AppResources.FS_LOG_LOCATION;
        public string Longitude => Localize.Resource.AppResources.FS_LOG_LONGITUDE;
        public string Latitude => Localize.Resource.AppResources.FS_LOG_LATITUDE;
    }
}
