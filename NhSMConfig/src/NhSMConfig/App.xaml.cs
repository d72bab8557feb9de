/*
 * Starts the WPF application. It prepares a log file under local application data, loads UI
 * strings, enforces a single running instance, and creates the settings COM objects, sharing one
 * settings control instance among them; it then loads a theme. A named mutex held by the first
 * instance blocks a second launch, and the shutdown handler releases it along with the COM and
 * language resources. Unhandled UI exceptions are logged and swallowed, and a COM error with one
 * particular code relaunches the program with /restart, which skips the single-instance check.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using SonicMapperProfileCOMDllLib;
using NahimicSettingsWPFControls;
using LanguageManagerCOMLib;
using LanguageManager;
using System.Threading;
using NhSMConfig.Properties;
using Win32Helpers;
using System.Windows.Threading;
using System.Linq;

namespace NhSMConfig
{
    public partial class App : Application
    {
        private Manager appLanguageManager;
        /// <summary>
        /// Non-null only when this process created, and therefore owns, the named mutex.
        /// </summary>
        private Mutex srMutex;

        public static SonicMapperNahimicSettingsCOM sonicMapperNSCOM = new SonicMapperNahimicSettingsCOMClass();
        /// <summary>
        /// Starts as a bare file name. App_Startup prefixes the data folder, so LogToFile calls
        /// made before startup write to the current directory.
        /// </summary>
        private static string logFileName = "app.log";
        public static string tempFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\SS22.2.28";

        private void App_Startup(object sender, StartupEventArgs e)
        {
            Win32Helpers.Shell.SetCurrentProcessExplicitAppUserModelID("ObroDorcomputer.Inc.SS2.SonicRadar");

            //creates the temporary data folder under local appdata
            var tempFolder = tempFolderPath;

            logFileName = tempFolder + "/" + logFileName;

            if (!System.IO.Directory.Exists(tempFolder))
            {
                System.IO.Directory.CreateDirectory(tempFolder);
            }

            appLanguageManager = new Manager(Manager.LocalizationResourceType.LocalizationFileGenerated);
            appLanguageManager.InitializeUILanguage(this.Resources);

            // A relaunch passes exactly one argument, /restart. It skips the mutex check because
            // the instance that launched it calls Shutdown only after starting it, and may still
            // hold the mutex.
            if (e.Args == null || e.Args.Count() != 1 || !e.Args[0].Equals("/restart"))
            {
                if (IsAlreadyRunning())
                {
                    this.Shutdown();
                    return;
                }
            }

            // Subscribed only after the single-instance check, so a second instance that shuts
            // down early never runs the uninitialize and mutex-release steps.
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
            sonicMapperNSCOM.Initialize();
            object nsInstance = null;
            sonicMapperNSCOM.GetNSInstance(ref nsInstance);
            NSControlStore._nsCtrl = (NahimicSettingsControlLib.INSControl)nsInstance;
            NahimicSettingsControl.s_NahimicSettings = NSControlStore._nsCtrl;

            SonicMapperEnhancerProfileCOM sonicMapperEnhancerCOM = new SonicMapperEnhancerProfileCOMClass();
            sonicMapperEnhancerCOM.SetNSInstance(NSControlStore._nsCtrl);

            SonicMapperApplicationProfileCOM sonicMapperAppCOM = new SonicMapperApplicationProfileCOMClass();
            sonicMapperAppCOM.SetNSInstance(NSControlStore._nsCtrl);

            // Opens the settings store and reads one boolean setting purely as a probe. Any
            // exception here is treated as the settings component being absent: it is logged and
            // followed by Shutdown.
            try
            {
                bool r;
                NahimicSettingsControlLib.INSStore store;
                NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
                NahimicSettingsControlLib.INSSetting setting;
                store.OpenSetting(NahimicSettingsControlLib.ENahimicSetting.EnumEnableDisableTheThemeEngine, out setting);
                setting.GetBoolSetting(out r);
            }
            catch
            {
                LogToFile("NahimicSettings is not installed.");
                this.Shutdown();
            }

            ThemeLoader.LoadAssociatedTheme(this.Resources);
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            sonicMapperNSCOM.Uninitialize();
            if (appLanguageManager != null)
            {
                appLanguageManager.UninitializeUILanguage();
            }

            if (srMutex != null)
            {
                srMutex.ReleaseMutex();
            }
        }

        private bool IsAlreadyRunning()
        {
            string mutexName = "SonicRadar-SS2";

            bool createdNew;
            // Requests initial ownership. If the mutex already exists, createdNew is false and
            // this thread does not own it, so the reference is dropped to keep the shutdown
            // handler from calling ReleaseMutex on it.
            srMutex = new Mutex(true, mutexName, out createdNew);
            if (!createdNew)
            {
                srMutex = null;
            }

            return !createdNew;
        }

        public static void LogToFile(string textToLog)
        {
            try
            {
                using (StreamWriter w = File.AppendText(logFileName))
                {
                    w.WriteLine($"{DateTime.Now} : {textToLog}");
                }
            }
            catch { }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogToFile(e.Exception.Message);
            // Exact type comparison, so subclasses of COMException do not trigger the relaunch.
            if (e.Exception.GetType() == typeof(System.Runtime.InteropServices.COMException))
            {
                System.Runtime.InteropServices.COMException commException = (System.Runtime.InteropServices.COMException)e.Exception;
                int renderThreadFailureCode = -2003303418;

                if (commException.ErrorCode == renderThreadFailureCode)
                {
                    System.Diagnostics.Process.Start(Application.ResourceAssembly.Location, "/restart");
                    Application.Current.Shutdown();
                }
            }

            // Every unhandled dispatcher exception is marked handled, so the application keeps
            // running after logging it.
            e.Handled = true;
        }
    }

    public static class NSControlStore
    {
        public static NahimicSettingsControlLib.INSControl _nsCtrl;
    }
}
