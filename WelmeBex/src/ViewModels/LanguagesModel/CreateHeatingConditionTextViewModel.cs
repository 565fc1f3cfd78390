/*
 * Supplies the heat recipe wizard labels; each getter reads AppResources on every access, so
 * nothing is cached.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    /// <summary>
    /// Texts for the heat recipe wizard, step by step in the order the questions appear.
    /// </summary>
    public class CreateHeatingConditionTextViewModel : BaseViewModel
    {
        public string HeaderTextSection1 => AppResources.ALL_RS;

        /// <summary>
        /// Single, Normal, SWR and Other are choices of one question; Other uses the OTHER_NOT_SURE
        /// key, distinct from the NOT_SURE key behind NotSure.
        /// </summary>
        public string Single => AppResources.CREATE_HEATING_CONDITION_SINGLE;

        public string Normal => AppResources.CREATE_HEATING_CONDITION_NORMAL;

        public string SWR => AppResources.CREATE_HEATING_CONDITION_SWR;

        public string Other => AppResources.CREATE_HEATING_CONDITION_OTHER_NOT_SURE;

        /// <summary>
        /// TwoToFour, FiveToEight and NineToTwelve label the 2 to 4, 5 to 8 and 9 to 12 range
        /// answers.
        /// </summary>
        public string TwoToFour => AppResources.CREATE_HEATING_CONDITION_2_TO_4;

        public string FiveToEight => AppResources.CREATE_HEATING_CONDITION_5_8;

        public string NineToTwelve => AppResources.CREATE_HEATING_CONDITION_9_12;

        /// <summary>
        /// One description per wizard step, numbered 1 to 5.
        /// </summary>
        public string DescriptionStep1 => AppResources.CREATE_HEATING_CONDITION_DESCRIPTION_STEP1;

        public string DescriptionStep2 => AppResources.CREATE_HEATING_CONDITION_DESCRIPTION_STEP2;

        public string DescriptionStep3 => AppResources.CREATE_HEATING_CONDITION_DESCRIPTION_STEP3;

        public string DescriptionStep4 => AppResources.CREATE_HEATING_CONDITION_DESCRIPTION_STEP4;

        public string DescriptionStep5 => AppResources.CREATE_HEATING_CONDITION_DESCRIPTION_STEP5;

        /// <summary>
        /// Yes and No use wizard-specific keys, not the shared YES and NO keys of the individual
        /// menu popups.
        /// </summary>
        public string Yes => AppResources.CREATE_HEATING_CONDITION_YES;

        public string No => AppResources.CREATE_HEATING_CONDITION_NO;

        public string NotSure => AppResources.CREATE_HEATING_CONDITION_NOT_SURE;
    }
}
