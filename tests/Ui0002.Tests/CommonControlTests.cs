/*
 * Checks that CommonControl.Load takes a DLL path and a context by ref, then reports item name,
 * control path, file path and the very same context instance.
 */
using System.IO;
using Dashboard;
using Xunit;

namespace Ui0002.Tests
{
    public class CommonControlTests
    {
        [Fact]
        public void LoadKeepsPathAndContextAndNamesTheItemAndItsControlPath()
        {
            string folder = "Controls" + Path.DirectorySeparatorChar;
            DashboardDateContext context = new DashboardDateContext { ControlFolderPath = folder };
            CommonControl control = new CommonControl();

            Assert.True(control.Load("plugins/Ui0002.dll", ref context));

            Assert.Equal("Volume", control.ItemName());
            // Expects the context's folder joined to the DLL name without its extension, e.g.
            // Controls/Ui0002.
            Assert.Equal(folder + "Ui0002", control.DllControlPath());
            Assert.Equal("plugins/Ui0002.dll", control.DllFilePath());
            Assert.Same(context, control.GetDashboardDataContext());
        }
    }
}
