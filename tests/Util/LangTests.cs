using System.Globalization;
using System.Linq;
using System.Reflection;
using SIMULTAN;
using SIMULTAN.Util.Localize;
using Xunit;

namespace Tests.Util
{
    public class LangTests
    {
        [Fact]
        public void EveryLangPropertyHasAText()
        {
            var properties = typeof(Lang).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)).ToList();
            Assert.True(properties.Count > 500);
            var empty = properties.Where(p => string.IsNullOrEmpty((string)p.GetValue(null))).Select(p => p.Name).ToList();
            Assert.Empty(empty);
        }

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
