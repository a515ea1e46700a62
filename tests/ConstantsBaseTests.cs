/*
 * ConstantsBase is checked through a subclass that sets the assembly and an embedded icon resource
 * name. Icon loads a 16×16 icon and hands back the same instance on repeat calls. InstallDir is
 * the folder of that assembly. AddPaths joins two parts, adds a backslash only when the first has
 * no trailing separator, and returns the second part alone for an empty or null first.
 */
using System.Drawing;
using System.IO;
using TaldaRio;
using Xunit;

namespace Tests
{
    public class ConstantsBaseTests
    {
        private class AppConstants : ConstantsBase
        {
            public AppConstants()
            {
                // The subclass only fills the protected fields that the base class reads for Icon
                // and InstallDir.
                m_Assembly = typeof(StandardIcons).Assembly;
                m_strAppIconName = "TaldaRio.StandardIcons.DalladexIcon.ico";
            }
        }

        [Fact]
        public void GivesIconInstallDirAndJoinedPaths()
        {
            AppConstants constants = new AppConstants();
            Assert.Equal(new Size(16, 16), constants.Icon.Size);
            Assert.Same(constants.Icon, constants.Icon);
            Assert.Equal(Path.GetDirectoryName(typeof(StandardIcons).Assembly.Location), constants.InstallDir);

            Assert.Equal("C:\\Data\\Maps", ConstantsBase.AddPaths("C:\\Data", "Maps"));
            Assert.Equal("C:\\Data\\Maps", ConstantsBase.AddPaths("C:\\Data\\", "Maps"));
            Assert.Equal("/data/Maps", ConstantsBase.AddPaths("/data/", "Maps"));
            Assert.Equal("Maps", ConstantsBase.AddPaths("", "Maps"));
            Assert.Equal("Maps", ConstantsBase.AddPaths(null, "Maps"));
        }
    }
}
