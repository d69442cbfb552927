/*
 * Starts the note app as a single instance. The constructor handles the "reg"/"unreg" autorun
 * switches and then exits. Otherwise it makes sure the script API file exists and takes a named
 * mutex. A later launch finds the mutex taken, connects to the pipe of the same name and exits,
 * and the first instance's pipe thread then brings its window forward. App_Startup configures the
 * host and database, picks the first window, and installs the keyboard hook that OnExit removes.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.Views.UCs;
using Q.MainExecute.Views.Wnds;

namespace Q.MainExecute
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // "reg" or "unreg" enters this branch; given both, autorun is set and then removed.
            // Either way the process exits before any window or mutex is created.
            if (Environment.GetCommandLineArgs().Contains("reg") || Environment.GetCommandLineArgs().Contains("unreg"))
            {
                // Setting autorun needs elevation; without it only an error box is shown and
                // nothing changes.
                if (MemCache.IsAdministrator())
                {
                    if (Environment.GetCommandLineArgs().Contains("reg"))
                    {
                        SettingService.SetAutoRun(null, true);
                    }
                    if (Environment.GetCommandLineArgs().Contains("unreg"))
                    {
                        SettingService.SetAutoRun(null, false);
                    }
                }
                else
                {
                    MessageBox.Show("请右键以管理员身份操作.", "", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                Environment.Exit(0);

                return;
            }

            //启动目录问题
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The file is copied from Assets only when missing, so an existing copy is never
            // overwritten.
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, "scriptEngine\\scriptAPI.js")))
            {
                // File.Copy makes no folder, so the target folder is created first.
                Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "scriptEngine"));
                File.Copy(Path.Combine(Environment.CurrentDirectory, "Assets\\scriptAPI.js"),
                    Path.Combine(Environment.CurrentDirectory, "scriptEngine\\scriptAPI.js"));
            }

            // The mutex is requested as initially owned; createdNew is true only for the first
            // process that creates this name.
            mutex = new Mutex(true, "Q.MainExecute", out var createdNew);
            if (createdNew)
            {
                StartPipeReadThread();
            }
            else
            {
                // Connecting alone is the signal to the running instance; nothing is written to
                // the pipe.
                using (var pipeClient = new NamedPipeClientStream(".", "Q.MainExecute", PipeDirection.Out, PipeOptions.WriteThrough|PipeOptions.Asynchronous))
                {
                    pipeClient.Connect(500);
                    if (pipeClient.IsConnected)
                    {
                        Environment.Exit(0);

                        return;
                    }
                }
            }
            this.Startup += App_Startup;
            this.DispatcherUnhandledException += (s, e) =>
            {
                LogHelper.eLog(this, "", e.Exception);
                MessageBox.Show(e.Exception.ToString(), "");
            };
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                LogHelper.eLog(this, "" + e.ExceptionObject, null);
                MessageBox.Show(e.ExceptionObject.ToString(), "");
            };
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            ShortcutKey.UnInstall();
        }

        private void StartPipeReadThread()
        {
            // Each pass serves one connection with a fresh server stream, shows the current window
            // on the UI thread, and then disposes the stream and listens again. As a background
            // thread it does not keep the process alive.
            new Thread(() =>
            {
                while (true)
                {
                    using (var pipeServer = new NamedPipeServerStream("Q.MainExecute", PipeDirection.In))
                    {
                        pipeServer.WaitForConnection();
                        Dispatcher.Invoke(() =>
                        {
                            // A MainWindow is brought forward with ShowMainWnd, a LoginWnd is
                            // simply shown, and any other window is left alone.
                            var window = MainWindow;
                            (window as MainWindow)?.ShowMainWnd();
                            (window as LoginWnd)?.Show();
                        });
                    }
                }
            })
            {
                IsBackground = true
            }.Start();
        }

        Mutex mutex;

        /// <summary>
        /// Closes the main window and launches the upgrade program beside the executable, passing
        /// the version as its argument.
        /// </summary>
        internal void SetupNewVersion(string version)
        {
            (MainWindow as MainWindow).ForceClose();
            System.Diagnostics.Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "upgrade/upgrade.exe"), version);
        }
        /// <summary>
        /// Runs the save handler of each visible note editor, then blocks the calling thread for
        /// five seconds.
        /// </summary>
        internal void SaveUnsaved()
        {
            foreach (var uc in NoteContentEditUC.UsedUCList)
            {
                if (uc.IsVisible)
                {
                    uc.SaveNoteBtn_Click(null, null);
                }
            }
            Thread.Sleep(5000);
        }
        /// <summary>
        /// Only the file's existence is checked; it selects the auto-login window over the login
        /// window.
        /// </summary>
        public static string AutoLoginFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "autologin");
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // The note server's address is the Host setting of App.config; the local tables are
            // created before the first window reads them.
            ConstWebSocket.Host = System.Configuration.ConfigurationManager.AppSettings["Host"];
            LinqToDB.Data.DataConnection.DefaultConfiguration = "QDB";
            DataModels.QDB.CreateTables();
            // A StartupUri set in App.xaml is kept; the choice below runs only when none is set.
            if (StartupUri == null)
            {
                if (File.Exists(AutoLoginFile))
                {
                    StartupUri = new Uri("Views/Wnds/AutoLoginLoadingWnd.xaml", UriKind.RelativeOrAbsolute);
                }
                else
                {
                    StartupUri = new Uri("Views/Wnds/LoginWnd.xaml", UriKind.RelativeOrAbsolute);
                }
            }
            ShortcutKey.Init();
        }
        /// <summary>
        /// BeginInvoke queues the lock on the UI thread, so a caller such as the keyboard hook
        /// returns without waiting.
        /// </summary>
        public void Lock()
        {
            if (MainWindow is MainWindow)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (MainWindow as MainWindow).LockAppBtn_Click(null, null);
                }));
            }
        }
    }
}
