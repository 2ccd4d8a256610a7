/*
 * Shows the default playback device's volume as a slider and mute box and keeps both in step with
 * the device through MixerCtl.dll. User edits are written to the device only when they differ from
 * what it reports. Device-side changes arrive as native callbacks that only arm a dispatcher
 * timer. Its tick reads level and mute back, sets the controls with _settingFromDevice raised so
 * their handlers do not echo the values, refreshes the skin-dependent icon and stops. A failed
 * native call greys out both controls and shows them as zero and unmuted.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Dashboard;

namespace Ui0002
{
    public partial class UserControlUI : UserControl
    {
        private bool _bloaded = false;

        public bool LoadedSuccess { get { return _bloaded; } }

        private ICommonControl _CommonCtrl;

        private System.Windows.Threading.DispatcherTimer dispatcherTimer;
        /// <summary>
        /// The handles keep the two callback delegates reachable while MixerCtl.dll holds function
        /// pointers to them; they are freed only in the finalizer, after both callbacks are
        /// unregistered.
        /// </summary>
        GCHandle _functionVolumeNotifyGCHandle;
        FunctionNotify _functionVolumeNotify;
        GCHandle _functionDeviceNotifyGCHandle;
        FunctionNotify _functionDeviceNotify;
        /// <summary>
        /// Set by a default-device change so the next tick calls Active before reading; it is
        /// cleared only once Active succeeds, so a failed attempt is retried on the following tick.
        /// </summary>
        bool _requestActive = false;
        // Set while the controls are set from the device, so that their handlers do not write
        // those values back to it.
        bool _settingFromDevice = false;

        private List<ImageSource> imgEnableList = new List<ImageSource>();
        private List<ImageSource> imgDisableList = new List<ImageSource>();

        /// <summary>
        /// True only when the slider is not zero and the mute box is explicitly unchecked; an
        /// indeterminate (null) box counts as disabled because null never equals false.
        /// </summary>
        private bool IsEnableVolume()
        {
            if (Slider_VolumeLevel.Value != 0 && ChkBox_Mute.IsChecked == false)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void UpdateIconImage()
        {
            if (IsEnableVolume())
            {
                IconImg.ImageList = imgEnableList;
            }
            else
            {
                IconImg.ImageList = imgDisableList;
            }
            // The skin value indexes both lists, which hold two images each in the order added
            // above: 0 picks the field image and 1 the business image.
            IconImg.Source = IconImg.ImageList[(int)_CommonCtrl.GetDashboardDataContext().Skin];
        }
       
        public UserControlUI(ICommonControl aCommonCtrl)
        {
            imgEnableList.Add(new BitmapImage(new Uri("pack://application:,,,/Ui0002;component/Images/field/status_icon_volume_normal.png")));
            imgEnableList.Add(new BitmapImage(new Uri("pack://application:,,,/Ui0002;component/Images/business/status_icon_volume_normal.png")));
            imgDisableList.Add(new BitmapImage(new Uri("pack://application:,,,/Ui0002;component/Images/field/status_icon_volume_disable.png")));
            imgDisableList.Add(new BitmapImage(new Uri("pack://application:,,,/Ui0002;component/Images/business/status_icon_volume_disable.png")));

            InitializeComponent();

            // With no common control the constructor stops after building the images and UI,
            // leaving _bloaded false, so the plugin does not publish this control as its panel.
            if (aCommonCtrl == null)
            {
                return;
            }

            _CommonCtrl = aCommonCtrl;
            this.DataContext = _CommonCtrl.GetDashboardDataContext();

            ChkBox_Mute.Content = Ui0002.Properties.Resources.Mute;
            int volume = 0;
            bool mute = false;

            // LoadedSuccess reflects only this block, which registers both native callbacks; a
            // later failure to read the device disables the controls but leaves the control marked
            // loaded.
            try
            {
                dispatcherTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
                dispatcherTimer.Tick += new EventHandler(TimerTick);
                _functionDeviceNotify = new FunctionNotify(OnDeviceNotify);
                _functionDeviceNotifyGCHandle = GCHandle.Alloc(_functionDeviceNotify, GCHandleType.Normal);
                _functionVolumeNotify = new FunctionNotify(OnNotify);
                _functionVolumeNotifyGCHandle = GCHandle.Alloc(_functionVolumeNotify, GCHandleType.Normal);
                NativeMethods.RegistDefaultDeviceChanged(_functionDeviceNotify);
                NativeMethods.RegistEndpointVolumeChanged(_functionVolumeNotify);
                _bloaded = true;
            }
            catch (Exception)
            {
                _bloaded = false;
            }

            // The initial read sets Value and IsChecked, which fire the change handlers; the flag
            // makes those handlers skip writing the values straight back to the device.
            _settingFromDevice = true;
            try
            {
                NativeMethods.Active(EDataFlow.eRender);
                NativeMethods.GetVolume(EDataFlow.eRender, ref volume);
                Slider_VolumeLevel.Value = volume;
                NativeMethods.GetMute(EDataFlow.eRender, ref mute);
                ChkBox_Mute.IsChecked = mute;
            }
            catch
            {
                Slider_VolumeLevel.Value = 0;
                Slider_VolumeLevel.IsEnabled = false;
                ChkBox_Mute.IsChecked = false;
                ChkBox_Mute.IsEnabled = false;
            }
            _settingFromDevice = false;
            UpdateIconImage();
        }

        /// <summary>
        /// Unregisters before freeing the handles, so native code no longer holds the callbacks
        /// when their delegates become collectable.
        /// </summary>
        ~UserControlUI()
        {
            NativeMethods.UnregistEndpointVolumeChanged(_functionVolumeNotify);
            NativeMethods.UnregistDefaultDeviceChanged(_functionDeviceNotify);
            _functionDeviceNotifyGCHandle.Free();
            _functionVolumeNotifyGCHandle.Free();
        }

        private event SettingChangedEventHandler _SettingChangedEvent;

        /// <summary>
        /// Replaces rather than combines: the caller passes its full current delegate, or null once
        /// every handler is removed.
        /// </summary>
        public void SetSettingChangedEvent(SettingChangedEventHandler aSettingChangedEvent)
        {
            _SettingChangedEvent = aSettingChangedEvent;
        }

        public bool RestoreDefault()
        {
            return false;
        }

        public bool IsDefault()
        {
            return true;
        }

        private void Slider_VolumeLevel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_SettingChangedEvent != null)
            {
                _SettingChangedEvent(this, e);
            }
            Slider slider = sender as Slider;
            // Listeners are notified even for device-driven updates, but the device is written
            // only for user changes.
            if (slider != null && !_settingFromDevice)
            {
                int volume = 0;
                try
                {
                    NativeMethods.GetVolume(EDataFlow.eRender, ref volume);
                    // The device takes whole levels, so the slider is rounded: 37.6 becomes 38 and
                    // is written only if the device does not already report 38.
                    int dest = (int)Math.Round(slider.Value);
                    if (dest != volume)
                    {
                        NativeMethods.SetVolume(EDataFlow.eRender, dest);
                    }
                    // Setting the mute box here raises Checked or Unchecked, whose ChangeMute then
                    // mutes the device at level 0 and unmutes it at any other level.
                    if (dest == 0)
                    {
                        ChkBox_Mute.IsChecked = true;
                    }
                    else
                    {
                        ChkBox_Mute.IsChecked = false;
                    }
                }
                catch
                {
                    // Reads the device back, so the slider shows its level or the failure.
                    OnNotify();
                }
            }

        }

        private void ChkBox_Mute_Checked(object sender, RoutedEventArgs e)
        {
            if (_SettingChangedEvent != null)
            {
                _SettingChangedEvent(this, e);
            }
            ChangeMute(true);
        }

        private void ChkBox_Mute_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_SettingChangedEvent != null)
            {
                _SettingChangedEvent(this, e);
            }
            ChangeMute(false);
        }

        private void ChangeMute(bool mute)
        {
            bool deviceMute = false;
            // Device-driven updates of the mute box must not be written back to the device they
            // came from.
            if (_settingFromDevice)
            {
                return;
            }
            try
            {
                NativeMethods.GetMute(EDataFlow.eRender, ref deviceMute);
                if (mute != deviceMute)
                {
                    NativeMethods.SetMute(EDataFlow.eRender, mute);
                }
            }
            catch (Exception)
            {
                OnNotify();
            }
        }

        /// <summary>
        /// Volume callbacks restart a 100 ms timer that the tick stops, so a burst of notifications
        /// leads to one read-back 100 ms after the last of them.
        /// </summary>
        void OnNotify()
        {
            if (dispatcherTimer.IsEnabled)
            {
                dispatcherTimer.Stop();
            }
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// A default-device change shortens the interval to 1 ms without stopping the timer first,
        /// and flags that the new device must be activated before the next read.
        /// </summary>
        void OnDeviceNotify()
        {
            _requestActive = true;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            dispatcherTimer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            int volume = 0;
            bool mute = false;
            _settingFromDevice = true;
            try
            {
                // Any non-zero native result is turned into an exception so that all failures
                // share the catch below.
                if(_requestActive)
                {
                    if (0 != NativeMethods.Active(EDataFlow.eRender))
                    {
                        throw new InvalidOperationException();
                    }
                    _requestActive = false;
                }

                if (0 != NativeMethods.GetVolume(EDataFlow.eRender, ref volume))
                {
                    throw new InvalidOperationException();
                }
                // Writing Value raises ValueChanged, which only notifies listeners here. The
                // comparison avoids that when the level already matches.
                if ((int)Math.Round(Slider_VolumeLevel.Value) != volume)
                {
                    Slider_VolumeLevel.Value = volume;
                }
                Slider_VolumeLevel.IsEnabled = true;
                // The mute box is set from the device's own mute state.
                if (0 != NativeMethods.GetMute(EDataFlow.eRender, ref mute))
                {
                    throw new InvalidOperationException();
                }
                ChkBox_Mute.IsChecked = mute;
                ChkBox_Mute.IsEnabled = true;
            }
            catch
            {
                // Both controls are greyed out and shown as level 0, unmuted; a later successful
                // tick re-enables them.
                Slider_VolumeLevel.Value = 0;
                Slider_VolumeLevel.IsEnabled = false;
                ChkBox_Mute.IsChecked = false;
                ChkBox_Mute.IsEnabled = false;
            }
            _settingFromDevice = false;
            UpdateIconImage();
            // Stopping here makes every arming of the timer produce a single tick.
            dispatcherTimer.Stop();
        }

        public bool ImportSettings(object targetResource)
        {
            return false;
        }

        public bool ExportSettings(object targetResource)
        {
            return false;
        }

        private enum EDataFlow : int
        {
            eRender = 0,
            eCapture = 1,
        }

        private delegate void FunctionNotify();

        /// <summary>
        /// All calls in this class pass eRender. The Regist and Unregist entries take the callback
        /// marshalled as a function pointer, which is why the delegates are held by the GCHandle
        /// fields.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("MixerCtl.dll", EntryPoint = "Active", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, PreserveSig = false)]
            public static extern int Active(EDataFlow flow);

            [DllImport("MixerCtl.dll", EntryPoint = "GetVolume", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, PreserveSig = false)]
            public static extern int GetVolume(EDataFlow flow, ref int pVolume);

            [DllImport("MixerCtl.dll", EntryPoint = "SetVolume", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, PreserveSig = false)]
            public static extern int SetVolume(EDataFlow flow, int pVolume);

            [DllImport("MixerCtl.dll", EntryPoint = "GetMute", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, PreserveSig = false)]
            public static extern int GetMute(EDataFlow flow, ref bool pbMute);

            [DllImport("MixerCtl.dll", EntryPoint = "SetMute", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, PreserveSig = false)]
            public static extern int SetMute(EDataFlow flow, bool bMute);

            [DllImport("MixerCtl.dll", EntryPoint = "RegistEndpointVolumeChanged", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public static extern void RegistEndpointVolumeChanged([MarshalAs(UnmanagedType.FunctionPtr)] FunctionNotify callback);

            [DllImport("MixerCtl.dll", EntryPoint = "UnregistEndpointVolumeChanged", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public static extern void UnregistEndpointVolumeChanged(FunctionNotify callback);

            [DllImport("MixerCtl.dll", EntryPoint = "RegistDefaultDeviceChanged", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public static extern void RegistDefaultDeviceChanged([MarshalAs(UnmanagedType.FunctionPtr)] FunctionNotify callback);

            [DllImport("MixerCtl.dll", EntryPoint = "UnregistDefaultDeviceChanged", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public static extern void UnregistDefaultDeviceChanged(FunctionNotify callback);
        }
    }
}
