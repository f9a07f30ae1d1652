/*
 * Runs the WPF application's startup and shutdown, logging through log4net to an "application"
 * logger and a "debug" logger. Logging is configured from an XML file before the startup event is
 * written, and shut down on exit after the final exit-code entry. Unhandled dispatcher exceptions
 * go to the debug log and are marked handled. The licensing checks hash a value with MD5 and
 * compare the hex result to a server reply or to a code kept in the current user's registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Threading;
using log4net;
using log4net.Config;
using JallaTec.Dialog;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Net;
using System.Diagnostics;

namespace JallaTec
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        #region [  DEFINES  ]
        #region Protected
        #endregion

        #region Privates

        /// <summary>
        /// Holds the raw MAC address found by VerifyLicenze, such as "00:1A:2B:3C:4D:5E". It is
        /// null until that runs, or when no adapter reports an address.
        /// </summary>
        public static string KeyUser = null;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// These logger names must match loggers defined in the XML configuration read by
        /// CreateLog.
        /// </summary>
        private static readonly ILog logfileApp = LogManager.GetLogger("application");
        private static readonly ILog logfileDebug = LogManager.GetLogger("debug");




        #endregion

        #region Public


        #endregion

        #endregion [ DEFINES ]

        #region [  PROPERTIES  ]
        public static bool IsInDesignMode
        {
            // Reads the default of the designer's dependency property, which is true only when the
            // code is hosted by a visual designer.
            get { return (bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue; }
        }
        #endregion [ PROPERTIES ]

        #region [  CONSTUCTORS  ]
        private App()
        {
            // Subscribing in the constructor covers exceptions raised before or during OnStartup.
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
        }
        #endregion

        #region [  OVERRIDE METHOD ]
        #region Protected



        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Configuration has to come before the first log call, or the startup entries have
            // nowhere to go.
            CreateLog();

            LogAppEvent(-1, "APP START V 0.1");
        }


        protected override void OnExit(ExitEventArgs e)
        {
            // This runs before the design-mode check, so rendering is stopped even in the
            // designer.
            Project.Instance.StopRendering();
            if (IsInDesignMode)
                return;

            base.OnExit(e);

            RemoveLog(e.ApplicationExitCode);
        }
        #endregion

        #endregion

        #region [  PUBLIC METHOD  ]
        // Generate a random string with a given size    
        public static string GetRandomString(int length)
        {
            Random random = new Random();
            // Random.Next excludes its upper bound, so each character is printable ASCII from
            // space (0x20) to '~' (0x7E).
            string s = new string(Enumerable.Range(0, length).Select(n => (char)random.Next(0x20, 0x7f)).ToArray());
            return s;
        }


        private static bool VerifyLicenze2()
        {
            try
            {
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    string rnd = GetRandomString(6);
                    string urlCheck = string.Format("http://licensing.example/magazine/code.php?rnd={0}", rnd);
                    string md5 = CalculateMD5Hash(rnd);
                    string response = wc.DownloadString(urlCheck);

                    // The reply has to equal the uppercase hex MD5 of the random string sent,
                    // ignoring case.
                    bool isValid = response.Equals(md5, StringComparison.InvariantCultureIgnoreCase);
                    if (!isValid)
                    {
                        DialogConfirm dialog = new DialogConfirm()
                        {
                            Title = "Attention!",
                            Message = " The trial period of this version is expired. Would you like to visit Zentenor site?",
                            LabelButtonOk = "Yes",
                            LabelButtonCancel = "No"
                        };
                        bool? result = dialog.ShowDialog();
                        if (result.GetValueOrDefault() && result == true)
                        {
                            Process.Start("http://www.google.com");
                        }
                    }
                }
            }
            catch (WebException)
            {
                DialogConfirm dialog = new DialogConfirm()
                {
                    Title = "Attention!",
                    Message = "The beta version requires the Internet connection to work. The application will be closed.",
                    LabelButtonOk = "Ok",
                    LabelButtonCancel = null
                };
                dialog.ShowDialog();
                // Only a WebException yields false here; any other exception propagates to the
                // caller.
                return false;
            }
            return true;
        }

        public static bool VerifyLicenze()
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            // Cleared first so that a failed lookup leaves null rather than an earlier value.
            KeyUser = null;
            foreach (ManagementObject mo in moc)
            {
                if (mo["MacAddress"] != null)
                {
                    // Takes the first adapter in WMI enumeration order that has a non-null MAC
                    // address.
                    KeyUser = mo["MacAddress"].ToString();
                    break;
                }
            }

            if (string.IsNullOrEmpty(KeyUser))
                return false;

            string[] arSplit = KeyUser.Split(':');
            // Joins the first six colon-separated pairs, so "00:1A:2B:3C:4D:5E" becomes
            // "001A2B3C4D5E".
            string AddressMAC = arSplit[0] + arSplit[1] + arSplit[2] + arSplit[3] + arSplit[4] + arSplit[5];


            // Opens or creates the key with write access, which SetValue and DeleteValue need
            // later.
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Vallefen\Magazine\", RegistryKeyPermissionCheck.ReadWriteSubTree);
            try
            {
                // A missing value, or one that is not a string, gives null and leads to the
                // licensing dialog.
                string alk = registryKey.GetValue("code") as string;


                if (alk == null)
                {
                    var dialog = new Dialog.DialogLicensing();
                    var result = dialog.ShowDialog();
                    if (result.GetValueOrDefault() && result == true)
                    {
                        alk = dialog.TxtCode.Text;
                        if (string.IsNullOrWhiteSpace(alk))
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                }


                if (alk != null)
                {
                    // The expected code is the 32-character uppercase hex MD5 of the joined MAC
                    // string.
                    string md5 = CalculateMD5Hash(AddressMAC);

                    bool result = md5.Equals(alk, StringComparison.InvariantCultureIgnoreCase);

                    if (result)
                    {
                        // Storing the accepted code lets the next launch skip the dialog.
                        registryKey.SetValue("code", alk);
                        return true;
                    }
                    else
                    {
                        // Removing a wrong code makes the next launch prompt again; false
                        // suppresses the error when no value exists.
                        registryKey.DeleteValue("code", false);
                    }
                }
            }
            finally
            {
                // The finally block disposes the key on every return path inside the try.
                if (registryKey != null)
                    registryKey.Dispose();
            }

            return false;
        }


        public static string CalculateMD5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // ASCII encoding turns any non-ASCII character into '?' before hashing.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "X2" writes two uppercase hex digits per byte, so 16 hash bytes become 32
                // characters.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }


        #region [LOG]
        private void CreateLog()
        {
            // The path is built from the current working directory, so it depends on where the
            // process was launched from.
            Uri uri = new Uri(Environment.CurrentDirectory + @"/resources/xml/log_config.xml");

            XmlConfigurator.Configure(uri);

            LogApp("Application start...");
        }

        private void RemoveLog(int exitCode = -1)
        {
            LogApp(string.Concat("Application end with: ", exitCode));

            // Shutdown flushes and closes the appenders, so it must follow the last LogApp call.
            LogManager.Shutdown();
        }


        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogError(e.Exception);
            // Marking the exception handled keeps the application running instead of terminating.
            e.Handled = true;
        }

        public static void LogError(Exception ex)
        {

            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("\n{0}\n", ex.Message);
            sb.AppendFormat("Exception {0}.", ex.StackTrace);

            logfileDebug.Error(sb.ToString());
        }

        public static void LogApp(string msg)
        {
            logfileApp.Info(msg);
        }

        public static void LogAppEvent(int id, string desc = null)
        {
            desc = desc == null ? string.Empty : desc;

            // For id -1 and "APP START V 0.1", this logs "0, -1, 'APP START V 0.1', 1500".
            LogApp(String.Format("0, {0}, '{1}', 1500", id, desc));
        }

        #endregion
        #endregion

    }
}
