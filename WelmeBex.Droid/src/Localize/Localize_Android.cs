/*
 * Chooses the app's UI culture and, separately, a date language, each stored under its own key in
 * the "system_config" preferences. When a key has no value yet, it is derived from the device
 * locale (English, Japanese or Chinese) and saved for later calls. GetLocales turns three-letter
 * ISO country codes into country names shown in one of those three languages. Both language
 * methods read preferences on every call and keep no state of their own.
 */
using System;
using System.Collections.Generic;
using Android.Util;
using WelmeBex.Droid.Database;
using WelmeBex.Localize;
using WelmeBex.Utils;
using Java.Util;

[assembly: Xamarin.Forms.Dependency(typeof(WelmeBex.Droid.Localize.Localize_Android))]

namespace WelmeBex.Droid.Localize
{
    public class Localize_Android : ILocalize
    {
        public System.Globalization.CultureInfo GetCurrentCultureInfo()
        {
            //Get setting string: os / english/ japanese/ chinese
            SharePreference_Android share = new SharePreference_Android();
            // A null default lets a never-saved setting be told apart from any stored language
            // name.
            string systemLanguage = share.GetValue("language", null);
            Java.Util.Locale currentLocal = null;

            if (systemLanguage == null)
            {
                //Local.Default - cho biet gia tri dang setting cua thiet bi
                Java.Util.Locale defaultLanguage = Java.Util.Locale.Default;
                // Only English, Japanese and Chinese devices get a detected value saved; any other
                // language leaves currentLocal null and saves nothing, so detection reruns on each
                // call and the fallback below returns English.
                if (defaultLanguage.Language.Equals(Java.Util.Locale.English.Language)
                    || defaultLanguage.Language.Equals(Java.Util.Locale.Japan.Language)
                    || defaultLanguage.Language.Equals(Java.Util.Locale.China.Language)
                    )
                {
                    // Traditional Chinese on Taiwan is not mapped to Chinese: a zh_TW device
                    // passes the outer check, fails this one and the Japanese one, and ends up
                    // saved as English.
                    if (defaultLanguage.Language.Equals(Java.Util.Locale.China.Language)
                        && !defaultLanguage.Country.Equals(Java.Util.Locale.Taiwan.Country))
                    {
                        currentLocal = Java.Util.Locale.China;
                        systemLanguage = Constants.Language.Chinese.ToString();
                    }
                    else if (defaultLanguage.Language.Equals(Java.Util.Locale.Japan.Language))
                    {
                        currentLocal = Java.Util.Locale.Japan;
                        systemLanguage = Constants.Language.Japan.ToString();
                    }
                    else
                    {
                        currentLocal = Java.Util.Locale.English;
                        systemLanguage = Constants.Language.English.ToString();
                    }

                    //Save values
                    share.UpdateValue("language", systemLanguage.ToString());

                }
            }
            else if (systemLanguage.Equals(Constants.Language.Japan.ToString()))
            {
                // A stored value that is neither Japan nor Chinese, including English or any
                // unknown string, maps to English.
                currentLocal = Java.Util.Locale.Japan;
            }
            else if (systemLanguage.Equals(Constants.Language.Chinese.ToString()))
            {
                currentLocal = Java.Util.Locale.China;
            }
            else
            {
                currentLocal = Java.Util.Locale.English;
            }

            if (currentLocal == null)
            {
                currentLocal = Java.Util.Locale.English;
            }

            // Java locale strings use an underscore and .NET culture names a hyphen, so "ja_JP"
            // becomes "ja-JP" and "zh_CN" becomes "zh-CN"; English gives plain "en".
            return new System.Globalization.CultureInfo(currentLocal.ToString().Replace("_", "-"));
        }

        /// <summary>
        /// Each entry of locales is a three-letter ISO country code, for example "JPN". Codes with
        /// no matching available locale add nothing, so the result can be shorter than the input
        /// and its order follows the input.
        /// </summary>
        public List<string> GetLocales(List<string> locales, Constants.Language language)
        {
            Java.Util.Locale[] availableLocales = Java.Util.Locale.GetAvailableLocales();
            var lst = new List<string>();

            for (int i = 0; i < locales.Count; i++)
            {
                for (int j = 0; j < availableLocales.Length; j++)
                {
                    try
                    {
                        // ISO3Country can throw for locales that have no three-letter country
                        // code; the catch logs it and moves on to the next locale.
                        if (locales[i].Equals(availableLocales[j].ISO3Country))
                        {
                            // An empty language with only the country gives a locale whose display
                            // country can be rendered in whichever language is requested below.
                            Java.Util.Locale loc = new Java.Util.Locale("", availableLocales[j].Country);
                            lst.Add(loc.GetDisplayCountry(language == Constants.Language.Chinese ? Java.Util.Locale.Chinese : language == Constants.Language.Japan ? Java.Util.Locale.Japanese : Java.Util.Locale.English));
                            // Stops at the first match, since many available locales share one
                            // country and each code should give a single name.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("DistributorLocale", ex.ToString());
                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// Kept under its own "date_language" key, apart from the UI language, and adds EnglishUS
        /// for en-US devices.
        /// </summary>
        public string GetCurrentLanguage()
        {
            SharePreference_Android share = new SharePreference_Android();
            string systemLanguage = share.GetValue("date_language", null);
            string language = Java.Util.Locale.Default.Language;
            string country = Java.Util.Locale.Default.Country;

            // Unlike GetCurrentCultureInfo, every device locale leads to a saved value here, so
            // detection runs only once. For example, en_US becomes EnglishUS, en_GB becomes
            // English, and zh_TW falls through to English.
            if (systemLanguage == null)
            {
                //Local.Default - cho biet gia tri dang setting cua thiet bi
                if (language.Equals(Java.Util.Locale.English.Language)
                    && country.Equals(Java.Util.Locale.Us.Country))
                {
                    systemLanguage = Constants.Language.EnglishUS.ToString();
                }
                else if (language.Equals(Java.Util.Locale.China.Language)
                        && !country.Equals(Java.Util.Locale.Taiwan.Country))
                {
                    systemLanguage = Constants.Language.Chinese.ToString();
                }
                else if (language.Equals(Java.Util.Locale.Japan.Language))
                {
                    systemLanguage = Constants.Language.Japan.ToString();
                }
                else
                {
                    systemLanguage = Constants.Language.English.ToString();
                }

                //Save values
                share.UpdateValue("date_language", systemLanguage);
            }

            return systemLanguage;
        }
    }
}
