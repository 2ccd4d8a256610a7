/*
 * Wraps a dashboard item loaded from a DLL path. The constructor has CommonControl load the file
 * into the shared data context. On success it builds the Ui0002 volume control and publishes it as
 * the item's panel through DLLInfo. Setting-change subscribers are kept here, and settings export
 * and import are forwarded to the control.
 */
using System;
using System.Windows.Controls;
using System.Windows;
namespace Dashboard
{
    public class PluginDLL : IPlugin
    {

        private Ui0002.UserControlUI _Control;

        private ItemDLLInfo _DLLInfo;

        private event SettingChangedEventHandler _SettingChangedEvent;

        /// <summary>
        /// Each add or remove runs under objectLock and then hands the control the whole current
        /// delegate, which it stores by replacing its own. The control's copy therefore matches
        /// this list after every change, and removing the last handler passes null.
        /// </summary>
        public event Dashboard.SettingChangedEventHandler SettingChangedEvent
        {
            add
            {
                lock (objectLock)
                {
                    _SettingChangedEvent += value;
                    if (_Control != null)
                    {
                        _Control.SetSettingChangedEvent(_SettingChangedEvent);
                    }
                }
            }
            remove
            {
                lock (objectLock)
                {
                    _SettingChangedEvent -= value;
                    if (_Control != null)
                    {
                        _Control.SetSettingChangedEvent(_SettingChangedEvent);
                    }
                }
            }
        }

        private Object objectLock = new Object();

        public PluginDLL(string DllFilePath, ref DashboardDateContext GlobalDataContext)
        {

            _DLLInfo = new ItemDLLInfo();

            CommonControl commonCtrl = new CommonControl();

            _DLLInfo.Initialized = commonCtrl.Load(DllFilePath, ref GlobalDataContext);

            if (_DLLInfo.Initialized)
            {
                _DLLInfo.ItemName = commonCtrl.ItemName();

                _Control = new Ui0002.UserControlUI(commonCtrl);

                // Panel stays unset when the control could not register its device callbacks, so a
                // loaded DLL can be told apart from a usable panel.
                if (_Control.LoadedSuccess)
                {
                    _DLLInfo.Panel = _Control;
                }
            }
        }

        public ItemDLLInfo DLLInfo
        {
            get { return _DLLInfo; }
        }

        public bool RestoreDefault()
        {
            return false;
        }

        public bool IsDefault()
        {
            return false;
        }

        public bool ExportSettings(object targetResource)
        {
            return _Control.ExportSettings(targetResource);
        }

        public bool ImportSettings(object targetResource)
        {
            return _Control.ImportSettings(targetResource);
        }
    }

}
