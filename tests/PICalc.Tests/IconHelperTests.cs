using System.IO;
using EveAI;
using Xunit;

namespace Wellalin.PICalc.Tests
{
    public class IconHelperTests
    {
        [Fact]
        public void IconFileNamesTheFileInTheIconsFolder()
        {
            string file = IconHelper.ICON_PATH + "7_64_12.png";
            // The file must exist for GetIcon to return it, and the finally removes it even when
            // the assert fails.
            File.WriteAllBytes(file, new byte[0]);
            try
            {
                // "07_12" names 7_64_12.png: the leading zero goes and 64 sits between.
                Assert.Equal(file, IconHelper.GetIcon(new Icon { IconFile = "07_12" }));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("7")]
        [InlineData("x_12")]
        [InlineData("99999999999_12")]
        [InlineData("8_12")]
        public void AnythingElseGivesTheFallback(string iconFile)
        {
            var icon = iconFile == null ? null : new Icon { IconFile = iconFile };

            Assert.Equal(IconHelper.FallbackIcon, IconHelper.GetIcon(icon));
        }
    }
}
