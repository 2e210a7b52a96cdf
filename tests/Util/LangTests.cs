/*
 * Checks that a LocalizationAssembly built from the Lang resource base name and its assembly
 * returns the generated Lang strings, returns null for an unknown key and lists an English culture
 * among its cultures.
 */
using System.Globalization;
using SIMULTAN;
using SIMULTAN.Util.Localize;
using Xunit;

namespace Tests.Util
{
    public class LangTests
    {
        [Fact]
        public void LocalizationAssembly_FindsTheLangResourcesAsTheProgramRegistersThem()
        {
            var dictionary = new LocalizationAssembly("SIMULTAN.Lang", typeof(Lang).Assembly);

            Assert.Equal(Lang.CM_WARNING, dictionary.GetObject(nameof(Lang.CM_WARNING), CultureInfo.GetCultureInfo("de-AT")));
            Assert.Null(dictionary.GetObject("NO_SUCH_KEY", CultureInfo.InvariantCulture));
            Assert.Contains(dictionary.GetCultures(), c => c.TwoLetterISOLanguageName == "en");
        }
    }
}
