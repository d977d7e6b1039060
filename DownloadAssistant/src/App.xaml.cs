/*
 * Runs the WPF application as a single instance and applies two app-wide behaviours. OnStartup
 * creates named mutexes in the session namespace and the Global namespace. If either one already
 * existed, it activates the running instance's window and shuts this process down. Any first
 * command-line argument is stored through RegMethod.SetShareBuffer before that check. The
 * constructor shows unhandled dispatcher exceptions in a message box. It also forces
 * SystemParameters' private menu-drop-alignment field to false, and does so again after every
 * static system-parameter change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DownloadAssistant.Kernel;
using DownloadAssistant.RegOpration;
using Utility;

namespace DownloadAssistant
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Both mutexes are kept in static fields so that the objects this process owns stay
        /// referenced for as long as it runs.
        /// </summary>
        private static Mutex _mutex;
        private static Mutex _globalMutex;
        /// <summary>
        /// This is null when SystemParameters has no such private static field, and then the
        /// alignment is never touched.
        /// </summary>
        private readonly FieldInfo _menuDropAlignmentField;
        public App()
        {
            this.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);
            _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
            EnsureStandardPopupAlignment();
            SystemParameters.StaticPropertyChanged += this.SystemParameters_StaticPropertyChanged;
        }

        void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string errorMessage = string.Format("An unhandled exception occurred: {0}", e.Exception.Message);
            MessageBox.Show(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the application running after the message box is
            // closed.
            e.Handled = true;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            string appName = "DownloadAssistant_{14E6B8C5-7EBB-46B2-BB0B-74443747E2F1}";
            bool createNew;
            // The mutex is requested as initially owned; createNew comes back false when another
            // process in this session already created it.
            _mutex = new Mutex(true, appName, out createNew);
            //sessions 全局互斥锁
            bool globalNew;
            // The Global\ prefix makes the name visible across terminal sessions, so an instance
            // in another session is also detected.
            _globalMutex = new Mutex(true, @"Global\" + appName, out globalNew);
            // The argument is written on every launch, including one that is about to exit as a
            // duplicate, because this step comes before the single-instance check.
            if (e.Args != null && e.Args.Count() > 0)
            {
                var torrentUri = e.Args[0];
                torrentUri = torrentUri.Trim();
                RegMethod.SetShareBuffer(torrentUri);
            }
            if (!createNew||!globalNew)
            {
                var processlst = new List<Process>();
                processlst.Add(Process.GetCurrentProcess());
                Win32Helper.ShowProcessWindowActive("DownloadAssistant", "Download Assistant", processlst);
                // Returning before base.OnStartup means the Startup event is never raised for the
                // duplicate instance.
                Shutdown();
                return;
            }
            base.OnStartup(e);
        }

        void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.EnsureStandardPopupAlignment();
        }

        void EnsureStandardPopupAlignment()
        {
            // The private field is written only when the public value reports true and the field
            // was found by reflection.
            if (SystemParameters.MenuDropAlignment && this._menuDropAlignmentField != null)
            {
                _menuDropAlignmentField.SetValue(null, false);
            }
        }
    }
}
