// Stand-in for Mono.Android's Java.Util: UUID, and Locale taken from the current .NET culture.
using System;
using System.Globalization;
using System.Linq;

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _value;

        UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override bool Equals(object obj) => obj is UUID other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value.ToString("D");
    }

    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language, string country)
        {
            Language = (language ?? "").ToLowerInvariant();
            Country = (country ?? "").ToUpperInvariant();
        }

        public string Language { get; }

        public string Country { get; }

        public static Locale English { get; } = new Locale("en", "");
        public static Locale Us { get; } = new Locale("en", "US");
        public static Locale Japanese { get; } = new Locale("ja", "");
        public static Locale Japan { get; } = new Locale("ja", "JP");
        public static Locale Chinese { get; } = new Locale("zh", "");
        public static Locale China { get; } = new Locale("zh", "CN");
        public static Locale Taiwan { get; } = new Locale("zh", "TW");

        /// <summary>The device locale: the current culture of the run (e.g. ja-JP gives ja_JP).</summary>
        public static Locale Default => FromCulture(CultureInfo.CurrentCulture);

        static Locale FromCulture(CultureInfo culture)
        {
            var parts = culture.Name.Split('-');
            return new Locale(culture.TwoLetterISOLanguageName, parts.Length > 1 ? parts[parts.Length - 1] : "");
        }

        public static Locale[] GetAvailableLocales() => CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(FromCulture).ToArray();

        /// <summary>
        /// A country with no three-letter code gives an empty string here, where Java throws
        /// MissingResourceException.
        /// </summary>
        public string ISO3Country
        {
            get
            {
                try
                {
                    return Country.Length == 0 ? "" : new RegionInfo(Country).ThreeLetterISORegionName;
                }
                catch (ArgumentException)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// inLocale is ignored and the name is always English, or the raw code when .NET does not
        /// know it; Java names the country in the language of inLocale.
        /// </summary>
        public string GetDisplayCountry(Locale inLocale)
        {
            try
            {
                return Country.Length == 0 ? "" : new RegionInfo(Country).EnglishName;
            }
            catch (ArgumentException)
            {
                return Country;
            }
        }

        public override bool Equals(object obj) => obj is Locale other && other.Language == Language && other.Country == Country;

        public override int GetHashCode() => (Language + "_" + Country).GetHashCode();

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}
