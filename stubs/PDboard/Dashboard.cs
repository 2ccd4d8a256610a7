// Stands in for the dashboard program's types (assembly PDboard), which are not here: only the
// members that the plug-in and this stand-in's Main use.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dashboard
{
    public delegate void SettingChangedEventHandler(object sender, RoutedEventArgs e);

    public interface IPlugin
    {
        ItemDLLInfo DLLInfo { get; }

        event SettingChangedEventHandler SettingChangedEvent;
    }

    public interface ICommonControl
    {
        DashboardDateContext GetDashboardDataContext();
    }

    public enum SkinType
    {
        Field = 0,
        Business = 1,
    }

    public class DashboardDateContext
    {
        public string ControlFolderPath { get; set; }

        public SkinType Skin { get; set; }
    }

    public class ItemDLLInfo
    {
        public bool Initialized { get; set; }

        public string ItemName { get; set; }

        public UserControl Panel { get; set; }
    }

    public class ItemButtonDataCotext
    {
    }

    public class ImagePerSkin : Image
    {
        public List<ImageSource> ImageList { get; set; }
    }
}
