/*
 * Lists every named message in one enum, grouped by screen or popup. Many screens have a plain
 * member plus a Show-prefixed member, and several also have Appearing and Disappearing members or
 * a Close-prefixed counterpart. No member has an explicit value, so each number comes from its
 * position in the list.
 */
namespace WelmeBex
{
	public enum eNavigationMessage
	{
		/// <summary>
		/// SplashScreen is 0 and POP is 1. Inserting or removing any member renumbers every member
		/// after it, which matters wherever the numeric value is stored or compared.
		/// </summary>
		SplashScreen,
		POP,
		OnApplicationDestroy,
		LanguageChanged,

		// select edit heat condition
		SelectEditHeatCondition,
		/// <summary>
		/// The pattern starts here: a screen member followed by its Show-prefixed twin, such as
		/// SelectEditHeatCondition and ShowSelectEditHeatCondition.
		/// </summary>
		ShowSelectEditHeatCondition,

		// rs individual purpose menu
		RSIndividualPurposeMenu,
		ShowRSIndividualPurposeMenu,

		// rs tutorial
		RSTutorial,
		ShowRSTutorial,

		// create heating condition
		CreateHeatingCondition,
		ShowCreateHeatingCondition,

		// application setting
		AppSetting,
		ShowAppSetting,

		// frm mail
		ShowMailPopup,
		/// <summary>
		/// Popups pair a Show member with a Close member, and the mail popup also has a separate
		/// screen member.
		/// </summary>
		CloseMailPopup,
		MailPopupScreen,

		// alert dialog
		ShowAlertDialog,

		// frm distributor
		ShowDistributorPopup,
		CloseDistributorPopup,
		DistributorPopupScreen,

		// language
		LanguageScreen,
		ShowLanguageScreen,

		// contact distributor
		ContactDistributor,
		ShowContactDistributor,
		/// <summary>
		/// Some screens add a lifecycle member alongside their screen and Show members; this one
		/// has only an Appear member.
		/// </summary>
		ContactDistributorAppear,

		// update firmware
		UpdateFirmware,
		ShowUpdateFirmware,

		// select device
		SelectDevice,
		ShowSelectDevice,

		/// <summary>
		/// Here the Show member comes before its screen member, so the pair order is not uniform.
		/// </summary>
		ShowHistoriesScreen,
		HistoriesScreen,

		DeleteHistoryItems,
		ShareHistoryItems,

		RemoveMenuItems,
		DeleteAllHistories,
		ShowMenuItems,
		TopScreen,

		// data graph screen
		DataGraphScreen,
		ShowDataGraphScreen,

		HideMenuItem,

		HeatingConditionsOptimizationScreen,
		ShowHeatingConditionsOptimizationScreen,

		// rs individual menu
		RSIndividualMenu,
		ShowRSIndividualMenu,

		// setting
		ShowBuzzerVolumePopup,
		CloseBuzzerVolumePopup,

		ShowBladeResetPopup,
		CloseBladeResetPopup,

		ShowShutdownTimePopup,
		CloseShutdownTimePopup,

		//Device Selection
		DeviceSelection,
		ShowDeviceSelection,

		/// <summary>
		/// Lifecycle members come in Appearing and Disappearing pairs for the named screen.
		/// </summary>
		TopScreenAppearing,
		TopScreenDisappearing,

		DeviceSelectionAppearing,
		DeviceSelectionDisappearing,

		ShowCreateHeatingCondtionPopup,
		CloseCreateHeatingCondtionPopup,
		CloseCreateHeatingCondtion,

		ShowHeatLevelPopup,
		ShowNickNamePopup,
		SelectDeviceAppearing,
		SelectDeviceDisappearing,

		ShowHeatingConditionPresetPopup,
		CloseHeatingConditionPresetPopup,

		ShowHeatingConditionResultPopup,
		CloseHeatingConditionResultPopup,

		CloseHeatingCondtionOptimize,
		ConfirmPopup,

		/// <summary>
		/// This member stands alone, with no paired Close member.
		/// </summary>
		ShowTimeoutPopup,

		//LogData
		LogData,
		ShowLogData,

		DeleteAllLog,
		ExportLog,

		AppSettingAppearing,
		AppSettingDisapprearing,

		DeleteHeatCondition,

		ShowLoadingDialog,

		CloseLogData,
		DeviceSelected,

		RSIndividualPurposeMenuAppearing,
		RSIndividualPurposeMenuDisAppearing,

		ShowFirmwareSetting,
		ShowRegularComptionTimePopup,
		ShowPreHeatLevelPopup,

		ScrollTo,
		EditDeviceNickname,
		ShowCreateHeatingConditionDialog,
		ShowBatteryWarningPopup,
		ShowBladeUsedWarningPopup,

		ShowHeatTimePopup,
		RequestShowCreateHeatingConditionDialog,
		CreateHeatingConditionAppearing,
		CreateHeatingConditionDisappearing,
		OpenTutorialDetailScreen,
		TutorialDetailScreen,
		CloseTutorialDetailScreen,
		CloseAllTutorialDetailScreen,
		MoveTutorialDetailScreen,
		CannotDownloadFile,
		DataInvalid,
		StartDownloadDistributor,

		SetDropdownMenu,
		ShowDistributorListScreen,
		DistributorListScreen,
		DistributorSelected,
		CloseLanguageSetting,

		ShowFirmwareUpdatePopup,
		CloseFirmwareUpdatePopup,

		RSIndividualMenuAppearing,
		RSIndividualMenuDisAppearing,

		FSIndividualMenu,
		FSIndividualMenuAppearing,
		FSIndividualMenuDisAppearing,

		ShowLockScreen,
		FSLockScreen,
		FSLockAppearing,
		FSLockDisAppearing,
		SelectEditHeatConditionAppearing,
		ShowRestoreSetting,
		RestoreSettingScene,
		RestoreSettingSceneAppearing,
		RestoreSettingSceneDisappearing,
		/// <summary>
		/// The three iOS-prefixed members here, and the two status bar members further down, are
		/// the only platform-named entries.
		/// </summary>
		iOSOpenBluetoothSetting,
		iOSBluetoothShouldForgetDevices,
		iOSBluetoothShouldResetRS,
		ShowLostConnection,
        FSLogDetailAppearing,
        FSLogDetailDisAppearing,
        ShowFSLogDetailScreen,
        FSLogDetail,
        ShowLogScreen,

        /// <summary>
        /// Show and hide pair for the status bar.
        /// </summary>
        iOSShowStatusBar,
        iOSHiddenStatusBar,

        ShowPasswordDialog,
		ShowUpdateSerialNo,
		UpdateSerialNoScene,
		UpdateAppVersion,

		ShowResetArcCount,
		CloseResetArcCount,

		FSPasswordLockSetting,
		ShowPasswordLockSetting,
		ClosePasswordLockSetting,

		/// <summary>
		/// RequireLocation and UnRequireLocation form an on/off pair.
		/// </summary>
		RequireLocation,

		UnRequireLocation,

		OpenSourceScreen,
		ShowOpenSourceScreen,

		OpenSourceDetailScreen,
		ShowOpenSourceDetailScreen,
        /// <summary>
        /// The CT individual menu has its lifecycle pair here, while its plain member
        /// CTIndividualMenu is declared further down.
        /// </summary>
        CTIndividualMenuAppearing,
        CTIndividualMenuDisAppearing,
        ConfirmRotate,

        TranslateNotify,

        TutorialCT,
        CTIndividualMenu,
        Tutorial,
        Skip,
        LogDataCT,
        ShowListUpdateFirmware,

        CTConfirmNotify,

        CountListCT,
        CTListBladeUsed,
        CTListBladeUsedAppearing,
        CTListBladeUsedDisAppearing,
        /// <summary>
        /// Last member, so appending new members after it leaves all existing numbers unchanged.
        /// </summary>
        ShowCTListPopupConfirm
    }
}
