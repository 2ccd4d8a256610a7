/*
 * Keeps a dashboard item's DLL path, display name and control path for ICommonControl callers.
 * Load must run first: it stores the path and shared context, reads the item name from resources,
 * and builds the control path from the context's folder and this assembly's title. The getters
 * only return those stored fields and yield null before Load.
 */
using System;
using System.Reflection;
using System.Xaml;
using System.Windows;

namespace Dashboard
{
    public class CommonControl : ICommonControl
    {
        string _DllFilePath;
        string _ItemName;
        string _DllControlPath;
        ItemButtonDataCotext _ItemButtonBinding;
        DashboardDateContext _DashboardDataContext;

        public CommonControl()
        {

        }

        /// <summary>
        /// The context is stored as given, so callers reading GetDashboardDataContext see the same
        /// object passed here.
        /// </summary>
        public Boolean Load(string aDllFilePath, ref DashboardDateContext aDashboardDataContext)
        {
            // 各種情報を保持する
            _DllFilePath = aDllFilePath;
            _DashboardDataContext = aDashboardDataContext;

            //文字列リソースからアイテム名を取得する
            _ItemName = Ui0002.Properties.Resources.ItemName;

            // アセンブリからアセンブリのタイトルを取得する
            AssemblyTitleAttribute title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));

            // モジュールのタイトルをフルパスにするならこの変数は必要
            // The folder and title are joined with no separator added, so folder "Controls\" and
            // title "Item" give "Controls\Item".
            _DllControlPath = string.Format("{0}{1}", _DashboardDataContext.ControlFolderPath, title.Title);

            // Returns true whenever it gets this far; if the assembly has no title attribute,
            // title is null and the line above throws instead.
            return true;
        }

        public string DllFilePath()
        {
            return _DllFilePath;
        }

        public string ItemName()
        {
            return _ItemName;
        }

        public string DllControlPath()
        {
            return _DllControlPath;
        }

        public DashboardDateContext GetDashboardDataContext()
        {
            return _DashboardDataContext;
        }

        public ItemButtonDataCotext GetItemButtonDataContext()
        {
            return _ItemButtonBinding;
        }
    }
}
