using SIMULTAN;
using SIMULTAN.Util;
using Xunit;

namespace Tests.Util
{
    /// <summary>
    /// Names for new and copied items
    /// </summary>
    public class AdmissibleNameTests
    {
        [Fact]
        public void AdmissibleNames_FreeNameIsKept_TakenNamesAndCopiesAreNumbered()
        {
            var taken = new HashSet<string> { "Tool", "Tool (1)" };
            Assert.Equal((true, "New"), AdmissibilityQueries.PropertyNameIsAdmissible("New", x => !taken.Contains(x)));
            Assert.Equal((false, "Tool (2)"), AdmissibilityQueries.PropertyNameIsAdmissible("Tool", x => !taken.Contains(x)));

            // a copy never keeps the original's name, even when nothing is taken
            var copy = string.Format(Lang.GEO_COPY_NAME_FORMAT, "Wall");
            Assert.Equal(copy, AdmissibilityQueries.FindCopyName("Wall", x => false));
            Assert.Equal(copy + " (1)", "Wall".FindCopyName(x => x == copy));
        }
    }
}
