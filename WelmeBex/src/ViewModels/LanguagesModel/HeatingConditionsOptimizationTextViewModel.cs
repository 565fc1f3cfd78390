/*
 * Provides the wording for the heating-condition optimization flow: ribbon type choices, fiber
 * count ranges, stripping steps, options A to D, the continue-or-stop prompt, and the result and
 * save texts. Every property reads AppResources on each access rather than storing a copy. The
 * class has no access modifier, so it is internal to its assembly. It declares no constructor, so
 * C# supplies a default parameterless one.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;

namespace WelmeBex.ViewModels.LanguagesModel
{
    class HeatingConditionsOptimizationTextViewModel : BaseViewModel
    {
        /// <summary>
        /// The header reads ALL_RS, the same key that SelectHeatConditionTextViewModel uses for its
        /// title.
        /// </summary>
        public string HeaderTextSection1 => AppResources.ALL_RS;

        public string TYPE_OF_RIBBON => AppResources.HEATING_CONDITION_OPTIMIZATION_TYPE_OF_RIBBON;
        /// <summary>
        /// Two resources are joined with a newline so the option renders on two lines, with the
        /// normal text above the thickness text. Calling ToString on the resulting string returns
        /// that same string.
        /// </summary>
        public string RIBBON_NORMAL_THICKNESS => (AppResources.HEATING_CONDITION_OPTIMIZATION_NORMAL + "\n" + AppResources.HEATING_CONDITION_OPTIMIZATION_THICKNESS).ToString();
        /// <summary>
        /// This follows the same pattern, with the shared NORMAL text on the first line and THIN on
        /// the second, so the two ribbon options differ only in their second line.
        /// </summary>
        public string RIBBON_THIN => (AppResources.HEATING_CONDITION_OPTIMIZATION_NORMAL + "\n" + AppResources.HEATING_CONDITION_OPTIMIZATION_THIN).ToString();
        public string RIBBON_SWR => AppResources.HEATING_CONDITION_OPTIMIZATION_SWR;
        /// <summary>
        /// This not-sure label, like FIBBER_NOT_SURE below, reads a CREATE_HEATING_CONDITION key
        /// rather than an optimization key, so editing the optimization resources leaves both
        /// unchanged.
        /// </summary>
        public string ORTHER_NOT_SURE => AppResources.CREATE_HEATING_CONDITION_OTHER_NOT_SURE;

        public string HOW_MANY_FIBBER => AppResources.HEATING_CONDITION_OPTIMIZATION_HOW_MANY_FIBBER;
        public string FIBBER_ONE_TO_FOURE => AppResources.HEATING_CONDITION_OPTIMIZATION_ONE_TO_FOUR;
        public string FIBBER_FIVE_TO_EIGHT => AppResources.HEATING_CONDITION_OPTIMIZATION_FIVE_TO_EIGHT;
        public string FIBBER_NINE_TO_TWELVE => AppResources.HEATING_CONDITION_OPTIMIZATION_NINE_TO_TWELVE;
        public string FIBBER_NOT_SURE => AppResources.CREATE_HEATING_CONDITION_NOT_SURE;

        public string STRIP_THE_FIBBER => AppResources.HEATING_CONDITION_OPTIMIZATION_STRIP_FIBER;
        public string STRIP_THE_FIBBER_STEP1 => AppResources.HEATING_CONDITION_OPTIMIZATION_STRIP_FIBER_STEP1;
        public string STRIP_THE_FIBBER_STEP2 => AppResources.HEATING_CONDITION_OPTIMIZATION_STRIP_FIBER_STEP2;
        public string STRIP_THE_FIBBER_STEP3 => AppResources.HEATING_CONDITION_OPTIMIZATION_STRIP_FIBER_STEP3;

        public string NEXT => AppResources.NEXT;

        public string HOW_THE_FIBBER => AppResources.HEATING_CONDITION_OPTIMIZATION_HOW_THE_FIBER;
        public string OPTION_A => AppResources.HEATING_CONDITION_OPTIMIZATION_OPTION_A;
        public string OPTION_B => AppResources.HEATING_CONDITION_OPTIMIZATION_OPTION_B;
        public string OPTION_C => AppResources.HEATING_CONDITION_OPTIMIZATION_OPTION_C;
        public string OPTION_D => AppResources.HEATING_CONDITION_OPTIMIZATION_OPTION_D;

        public string MODIFIED_HEAT_RESULT => AppResources.HEATING_CONDITION_OPTIMIZATION_MODIFIED_HEAT_RESULT;
        public string CONTINUE_OPTIMIZE_CONFIRM => AppResources.HEATING_CONDITION_OPTIMIZATION_CONTINUE_OPTIMIZE_CONFIRM;
        public string CONTINUE_OPTIMIZE => AppResources.HEATING_CONDITION_OPTIMIZATION_CONTINUE_OPTIMIZE;
        public string STOP_OPTIMIZE => AppResources.HEATING_CONDITION_OPTIMIZATION_STOP_OPTIMIZE;

        public string RESULT_TITLE => AppResources.HEATING_CONDITION_OPTIMIZATION_RESULT_TITLE;
        public string HEAT_TEMP_TITLE => AppResources.HEATING_CONDITION_OPTIMIZATION_HEAT_TEMP_TITLE;
        public string SHUTDOWN_TITLE => AppResources.HEATING_CONDITION_OPTIMIZATION_SHUTDOWN_TIME_TITLE;
        public string SAVE_CREATED_RECIPE => AppResources.HEATING_CONDITION_OPTIMIZATION_SAVE_CREATED_RECIPE;
        public string SAVE_CREATED_RECIPE_NOT_OPTIMIZED => AppResources.HEATING_CONDITION_OPTIMIZATION_SAVE_CREATED_RECIPE_NOT_OPTIMIZED;
        public string YES => AppResources.YES;
        public string NO => AppResources.NO;
    }
}
