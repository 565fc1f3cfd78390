/*
 * Declares the localization contract: reading the current culture and language, and building a
 * locale list for a Constants.Language.
 */
using System;
using System.Collections.Generic;
using WelmeBex.Utils;

namespace WelmeBex.Localize
{
	public interface ILocalize
	{
		System.Globalization.CultureInfo GetCurrentCultureInfo();
		List<String> GetLocales (List<String> locales, Constants.Language language);
		String GetCurrentLanguage();
	}
}
