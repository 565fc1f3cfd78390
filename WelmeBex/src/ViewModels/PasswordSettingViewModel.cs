/*
 * Backs a password-lock settings screen: the constructor flags choose which sections are visible,
 * and OkClicked checks the new password and its effective date and time before passing the view
 * model to OnSuccess. A failed check sets WarningMessage and IsShowWarning and returns, so the
 * caller is called back only for input that passed. The lock-time dropdown is a lazily built list
 * of localized labels chosen by LockTimeIndex. LockTimeSelected sets that index directly;
 * SetLockTimeSelected sets it after a delay and then broadcasts it through MessagingCenter. Most
 * properties raise PropertyChanged only when their value changes.
 */
using WelmeBex.Localize.Resource;
using WelmeBex.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using WelmeBex.ViewModels.LanguagesModel;
using Xamarin.Forms;

namespace WelmeBex.ViewModels
{
    public class PasswordSettingViewModel : ScreenViewModel
    {
        /// <summary>
        /// Called with this instance once OkClicked passes validation, or at once when the
        /// new-password section is hidden; if it is unset, a successful click only clears the
        /// warning.
        /// </summary>
        public Action<PasswordSettingViewModel> OnSuccess;
        /// <summary>
        /// The flags only set the visibility properties; of the three, OkClicked reads only
        /// IsShowNewPassword.
        /// </summary>
        public PasswordSettingViewModel(bool isEdit = false, bool showNewPassword = true, bool showLockTime = true)
        {
            IsEditPassword = isEdit;
            IsShowNewPassword = showNewPassword;
            IsShowLockTime = showLockTime;

            OkClicked = new Command(() =>
            {
                // All checks sit under IsShowNewPassword, so when it is false nothing is validated
                // and the click goes straight to success.
                if (IsShowNewPassword)
                {
                    // TimeSpan's hh gives the hours component as two digits and drops days, so
                    // 14:05 becomes "14:05" and then "1405", the HHmm tail of the parse pattern
                    // below.
                    var hmTime = EffectiveTime.ToString("hh\\:mm").Replace(":", "");
                    // The date picker's DateDisplayConverter.ConvertBack writes EffectiveDate as
                    // yyyyMMddHHmm, so its first 8 characters are the date: "202405011405" gives
                    // "20240501". A null or shorter date throws here.
                    DateTime compareDate = DateTime.ParseExact(EffectiveDate.Substring(0, 8).Replace("/", "") + hmTime, "yyyyMMddHHmm", 
                        CultureInfo.InvariantCulture);

                    // Length must be 4 to 32 inclusive and must match ConfirmPassword exactly,
                    // case included: "abc" fails on length, and "abcd" with "abcD" fails the
                    // match. This runs before the date check, so when both fail the password
                    // warning is the one shown.
                    if (NewPassword.Length < 4 || NewPassword.Length > 32 || !NewPassword.Equals(ConfirmPassword))
                    {
                        WarningMessage = AppResources.FS_LOCK_WARNING_MESSAGE_INCORRECT_NEW_PASSWORD;
                        IsShowWarning = true;
                        return;
                    }

                    // compareDate has zero seconds, so the current minute already counts as past:
                    // at 14:05:30 a chosen 14:05 is rejected and 14:06 passes.
                    if (compareDate < DateTime.Now)
                    {
                        WarningMessage = AppResources.FS_LOCK_WARNING_MESSAGE_INVALID_DATE;
                        IsShowWarning = true;
                        return;
                    }
                }

                // Reaching this point clears any earlier warning before the callback runs.
                IsShowWarning = false;
                if (OnSuccess != null)
                    OnSuccess(this);
            });

            // Sets the index without the delay or the MessagingCenter broadcast that
            // SetLockTimeSelected adds.
            LockTimeSelected = i => { LockTimeIndex = i; };
        }

        /// <summary>
        /// async void, so callers cannot await it, and the index changes about 500 ms after the
        /// call. The broadcast runs on the main thread, reads LockTimeIndex at that moment and
        /// sends it as the parameter under the SetDropdownMenu key.
        /// </summary>
        public async void SetLockTimeSelected(int lockTimeIndex)
        {
            await System.Threading.Tasks.Task.Delay(500);
            LockTimeIndex = lockTimeIndex;
            Device.BeginInvokeOnMainThread(() =>
            {
                Xamarin.Forms.MessagingCenter.Send(new NavigationMessage { Parameter = LockTimeIndex },
               eNavigationMessage.SetDropdownMenu.ToString());
            });
        }

        public Action<int> LockTimeSelected { get; set; }

        /// <summary>
        /// Position in LockTimeOptions, 0 by default, which is the no-limit entry; setting it
        /// raises no PropertyChanged.
        /// </summary>
        public int LockTimeIndex { get; set; }
        private List<string> lockTimeOptions;
        public List<string> LockTimeOptions
        {
            get
            {
                // Built on first read and then cached, so the labels keep the language in effect
                // at that moment. There are eight entries, indexes 0 to 7: no limit, then 1, 5, 10
                // and 30 minutes, then 1, 3 and 10 hours.
                if (lockTimeOptions == null)
                {
                    lockTimeOptions = new List<string>();
                    lockTimeOptions.Add(AppResources.FS_LOCK_TIME_NO_LIMIT);
                    lockTimeOptions.Add("1 " + AppResources.FS_LOCK_TIME_MINUTE);
                    lockTimeOptions.Add("5 " + AppResources.FS_LOCK_TIME_MINUTES);
                    lockTimeOptions.Add("10 " + AppResources.FS_LOCK_TIME_MINUTES);
                    lockTimeOptions.Add("30 " + AppResources.FS_LOCK_TIME_MINUTES);
                    lockTimeOptions.Add("1 " + AppResources.FS_LOCK_TIME_HOUR);
                    lockTimeOptions.Add("3 " + AppResources.FS_LOCK_TIME_HOURS);
                    lockTimeOptions.Add("10 " + AppResources.FS_LOCK_TIME_HOURS);
                }
                return lockTimeOptions;
            }
        }

        public string GetSelectedLockTime()
        {
            // An index outside 0 to 7 throws ArgumentOutOfRangeException; index 4 gives the
            // 30-minutes label.
            return LockTimeOptions[LockTimeIndex];
        }
        public override eNavigationMessage ScreenKey
        {
            get { return eNavigationMessage.FSPasswordLockSetting; }
        }
        private bool isShowWarning;
        public bool IsShowWarning
        {
            get
            {
                return isShowWarning;
            }

            set
            {
                // An equal value returns early, so no PropertyChanged is raised for an unchanged
                // value; the properties below follow the same pattern.
                if (isShowWarning == value)
                {
                    return;
                }
                isShowWarning = value;
                PushPropertyChanged("IsShowWarning");
            }
        }
        private string warningMessage;
        public string WarningMessage
        {
            get
            {
                return warningMessage;
            }

            set
            {
                if (warningMessage == value)
                {
                    return;
                }
                warningMessage = value;
                PushPropertyChanged("WarningMessage");
            }
        }

        private bool isShowLockTime;
        public bool IsShowLockTime
        {
            get
            {
                return isShowLockTime;
            }

            set
            {
                if (isShowLockTime == value)
                {
                    return;
                }
                isShowLockTime = value;
                PushPropertyChanged("IsShowLockTime");
            }
        }
        private bool isShowNewPassword;
        public bool IsShowNewPassword
        {
            get
            {
                return isShowNewPassword;
            }

            set
            {
                if (isShowNewPassword == value)
                {
                    return;
                }
                isShowNewPassword = value;
                PushPropertyChanged("IsShowNewPassword");
            }
        }
        private bool isEditPassword;
        public bool IsEditPassword
        {
            get
            {
                return isEditPassword;
            }

            set
            {
                if (isEditPassword == value)
                {
                    return;
                }
                isEditPassword = value;
                PushPropertyChanged("IsEditPassword");
            }
        }
        /// <summary>
        /// Plain auto-property that raises no change notification, unlike its neighbors.
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// The password fields start as empty strings, so the Length and Equals calls in OkClicked
        /// work before the user types anything.
        /// </summary>
        private string currentPassword = "";
        public string CurrentPassword
        {
            get
            {
                return currentPassword;
            }

            set
            {
                if (currentPassword == value)
                {
                    return;
                }
                currentPassword = value;
                PushPropertyChanged("CurrentPassword");
            }
        }
        private string newPassword = "";
        public string NewPassword
        {
            get
            {
                return newPassword;
            }

            set
            {
                if (newPassword == value)
                {
                    return;
                }
                newPassword = value;
                PushPropertyChanged("NewPassword");
            }
        }
        private string confirmPassword = "";
        public string ConfirmPassword
        {
            get
            {
                return confirmPassword;
            }

            set
            {
                if (confirmPassword == value)
                {
                    return;
                }
                confirmPassword = value;
                PushPropertyChanged("ConfirmPassword");
            }
        }
        /// <summary>
        /// Starts null, unlike the password strings. OkClicked takes its first eight characters and
        /// then removes any slashes from them.
        /// </summary>
        private string effectiveDate;
        public string EffectiveDate
        {
            get
            {
                return effectiveDate;
            }

            set
            {
                if (effectiveDate == value)
                {
                    return;
                }
                effectiveDate = value;
                PushPropertyChanged("EffectiveDate");
            }
        }
        /// <summary>
        /// OkClicked uses only the hours and minutes; seconds and days are ignored.
        /// </summary>
        private TimeSpan effectiveTime;
        public TimeSpan EffectiveTime
        {
            get
            {
                return effectiveTime;
            }

            set
            {
                if (effectiveTime == value)
                {
                    return;
                }
                effectiveTime = value;
                PushPropertyChanged("EffectiveTime");
            }
        }
        private int lockTime;
        public int LockTime
        {
            get
            {
                return lockTime;
            }

            set
            {
                if (lockTime == value)
                {
                    return;
                }
                lockTime = value;
                PushPropertyChanged("LockTime");
            }
        }
        /// <summary>
        /// Text provider for this screen, created once with the view model and exposed through
        /// LanguageVM.
        /// </summary>
        private Base.BaseViewModel language = new FSPasswordSettingTextViewModel();
        public override Base.BaseViewModel LanguageVM => language;
        public ICommand OkClicked { get; set; }
    }
}
