// Stands in for the dashboard program, which is not here: it loads one plug-in DLL the way the
// dashboard does and shows the plug-in's panel in a window.
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Dashboard
{
    public static class Program
    {
        /// <summary>
        /// PDboard.exe PLUGIN_DLL [field|business]
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: PDboard.exe PLUGIN_DLL [field|business]");
                return 2;
            }
            string dllFilePath = Path.GetFullPath(args[0]);
            DashboardDateContext context = new DashboardDateContext();
            context.ControlFolderPath = Path.GetDirectoryName(dllFilePath) + Path.DirectorySeparatorChar;
            context.Skin = (SkinType)Enum.Parse(typeof(SkinType), args.Length > 1 ? args[1] : "field", true);

            // The control's pack URIs and InitializeComponent need the application first.
            Application application = new Application();

            // The constructor takes the context by ref, which Activator hands through the array.
            Type pluginType = Assembly.LoadFrom(dllFilePath).GetType("Dashboard.PluginDLL", true);
            IPlugin plugin = (IPlugin)Activator.CreateInstance(pluginType, new object[] { dllFilePath, context });
            plugin.SettingChangedEvent += (sender, e) => Console.WriteLine("{0}: {1}", sender, e.GetType().Name);

            if (!plugin.DLLInfo.Initialized || plugin.DLLInfo.Panel == null)
            {
                Console.WriteLine("{0} did not load its panel (Initialized: {1}).", dllFilePath, plugin.DLLInfo.Initialized);
                return 1;
            }
            Window window = new Window();
            window.Title = plugin.DLLInfo.ItemName;
            window.Content = plugin.DLLInfo.Panel;
            window.Width = 320;
            window.SizeToContent = SizeToContent.Height;
            return application.Run(window);
        }
    }
}
