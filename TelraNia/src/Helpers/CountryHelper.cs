/*
 * Holds a fixed table of countries (ISO code, English name, dial code) and answers the country
 * picker and dial-code lookups from it with plain linear scans. GetCountries turns every row into
 * a Country, the dial-code lookup goes from a culture or country code to a dial code, and the flag
 * lookup goes from a dial code back to a flag path. Every flag path is built by FlagUrl, so the
 * resource naming lives in one place. Some dial codes are shared by two rows (+1 for Canada and
 * United States, +7 for Kazakhstan and Russia), and reverse lookups then find the earlier row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelraNia.Models;

namespace TelraNia.Helpers
{
    /// <summary>
    /// The countries offered in the country picker, with their dial codes. Flags are embedded as
    /// resource://TelraNia.Svg.Flags.{iso code}.svg.
    /// </summary>
    public static class CountryHelper
    {
        // ISO 3166 code, English name, dial code.
        static readonly string[,] CountryTable =
        {
            { "AF", "Afghanistan", "+93" }, { "AL", "Albania", "+355" }, { "DZ", "Algeria", "+213" },
            { "AD", "Andorra", "+376" }, { "AO", "Angola", "+244" }, { "AR", "Argentina", "+54" },
            { "AM", "Armenia", "+374" }, { "AU", "Australia", "+61" }, { "AT", "Austria", "+43" },
            { "AZ", "Azerbaijan", "+994" }, { "BH", "Bahrain", "+973" }, { "BD", "Bangladesh", "+880" },
            { "BY", "Belarus", "+375" }, { "BE", "Belgium", "+32" }, { "BA", "Bosnia and Herzegovina", "+387" },
            { "BR", "Brazil", "+55" }, { "BG", "Bulgaria", "+359" }, { "CA", "Canada", "+1" },
            { "CL", "Chile", "+56" }, { "CN", "China", "+86" }, { "CO", "Colombia", "+57" },
            { "HR", "Croatia", "+385" }, { "CY", "Cyprus", "+357" }, { "CZ", "Czech Republic", "+420" },
            { "DK", "Denmark", "+45" }, { "EG", "Egypt", "+20" }, { "EE", "Estonia", "+372" },
            { "ET", "Ethiopia", "+251" }, { "FO", "Faroe Islands", "+298" }, { "FI", "Finland", "+358" },
            { "FR", "France", "+33" }, { "GE", "Georgia", "+995" }, { "DE", "Germany", "+49" },
            { "GH", "Ghana", "+233" }, { "GR", "Greece", "+30" }, { "GL", "Greenland", "+299" },
            { "HK", "Hong Kong", "+852" }, { "HU", "Hungary", "+36" }, { "IS", "Iceland", "+354" },
            { "IN", "India", "+91" }, { "ID", "Indonesia", "+62" }, { "IR", "Iran", "+98" },
            { "IQ", "Iraq", "+964" }, { "IE", "Ireland", "+353" }, { "IL", "Israel", "+972" },
            { "IT", "Italy", "+39" }, { "JP", "Japan", "+81" }, { "JO", "Jordan", "+962" },
            { "KZ", "Kazakhstan", "+7" }, { "KE", "Kenya", "+254" }, { "KW", "Kuwait", "+965" },
            { "LV", "Latvia", "+371" }, { "LB", "Lebanon", "+961" }, { "LI", "Liechtenstein", "+423" },
            { "LT", "Lithuania", "+370" }, { "LU", "Luxembourg", "+352" }, { "MY", "Malaysia", "+60" },
            { "MT", "Malta", "+356" }, { "MX", "Mexico", "+52" }, { "MD", "Moldova", "+373" },
            { "MC", "Monaco", "+377" }, { "ME", "Montenegro", "+382" }, { "MA", "Morocco", "+212" },
            { "NL", "Netherlands", "+31" }, { "NZ", "New Zealand", "+64" }, { "NG", "Nigeria", "+234" },
            { "MK", "North Macedonia", "+389" }, { "NO", "Norway", "+47" }, { "OM", "Oman", "+968" },
            { "PK", "Pakistan", "+92" }, { "PE", "Peru", "+51" }, { "PH", "Philippines", "+63" },
            { "PL", "Poland", "+48" }, { "PT", "Portugal", "+351" }, { "QA", "Qatar", "+974" },
            { "RO", "Romania", "+40" }, { "RU", "Russia", "+7" }, { "SA", "Saudi Arabia", "+966" },
            { "RS", "Serbia", "+381" }, { "SG", "Singapore", "+65" }, { "SK", "Slovakia", "+421" },
            { "SI", "Slovenia", "+386" }, { "SO", "Somalia", "+252" }, { "ZA", "South Africa", "+27" },
            { "KR", "South Korea", "+82" }, { "ES", "Spain", "+34" }, { "LK", "Sri Lanka", "+94" },
            { "SE", "Sweden", "+46" }, { "CH", "Switzerland", "+41" }, { "SY", "Syria", "+963" },
            { "TW", "Taiwan", "+886" }, { "TH", "Thailand", "+66" }, { "TN", "Tunisia", "+216" },
            { "TR", "Turkey", "+90" }, { "UA", "Ukraine", "+380" }, { "AE", "United Arab Emirates", "+971" },
            { "GB", "United Kingdom", "+44" }, { "US", "United States", "+1" }, { "VN", "Vietnam", "+84" },
        };

        /// <summary>
        /// Builds a new list on each call, in table order, so a caller may change its list without
        /// affecting the table or other callers.
        /// </summary>
        public static List<Country> GetCountries()
        {
            var countries = new List<Country>();
            // GetLength(0) is the number of rows; columns 0, 1 and 2 hold code, name and dial
            // code.
            for (int i = 0; i < CountryTable.GetLength(0); i++)
            {
                countries.Add(new Country
                {
                    Code = CountryTable[i, 0],
                    Name = CountryTable[i, 1],
                    DialCode = CountryTable[i, 2],
                    FlagSvg = FlagUrl(CountryTable[i, 0])
                });
            }
            return countries;
        }

        /// <summary>
        /// Takes a culture name such as "nb-NO" or a bare ISO country code such as "NO" and gives
        /// the country's dial code, "+47". Gives "" when the country is not in the list.
        /// </summary>
        public static string GetDialCodeByTwoLetterISOLanguageName(string isoName)
        {
            // Null or empty input returns "" before any string work.
            if (string.IsNullOrEmpty(isoName))
                return "";
            // Keeps the part after the last hyphen: "nb-NO" gives "NO", "zh-Hant-TW" gives "TW".
            // Input without a hyphen is matched as a country code as it stands, so a bare language
            // name such as "nb" finds no row and gives "", while "de" happens to match Germany and
            // gives "+49".
            var code = isoName.Contains("-") ? isoName.Substring(isoName.LastIndexOf('-') + 1) : isoName;
            for (int i = 0; i < CountryTable.GetLength(0); i++)
            {
                // Case-insensitive, so "no" and "NO" both match the "NO" row.
                if (string.Equals(CountryTable[i, 0], code, StringComparison.OrdinalIgnoreCase))
                    return CountryTable[i, 2];
            }
            // No row matched; callers get an empty string, not null.
            return "";
        }

        /// <summary>
        /// The flag of the first listed country with this dial code, or null when none has it.
        /// </summary>
        public static string GetFlagByDialCode(string dialCode)
        {
            for (int i = 0; i < CountryTable.GetLength(0); i++)
            {
                // Exact ordinal comparison including the plus sign: "47" or "+47 " find nothing.
                // "+1" reaches Canada before United States, so it gives the Canadian flag; "+7"
                // gives Kazakhstan's.
                if (CountryTable[i, 2] == dialCode)
                    return FlagUrl(CountryTable[i, 0]);
            }
            // Unlike the dial-code lookup, a miss here gives null rather than "".
            return null;
        }

        static string FlagUrl(string code) => $"resource://TelraNia.Svg.Flags.{code.ToLower()}.svg";
    }
}
