/*
 * Checks two texts read through Strings, including literal newlines and the %s placeholder.
 */
using Xunit;

namespace GARRETRA.EC.AutoUpdate.Tests {
    public class StringsTests {
        [Fact]
        public void TextsComeFromTheEmbeddedResource() {
            Assert.Equal("There are no other available updates.", Strings.InstallComplete);
            Assert.Equal("The following updates are available.\n\n%s\n\nProceed with the update process?", Strings.UpdateAvailable);
        }
    }
}
