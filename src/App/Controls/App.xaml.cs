/*
 * Starts the WPF application. The constructor registers services and creates a shared
 * HandlerRegistry. OnStartup installs a process-wide crash logger, then builds the shell window
 * with an initialised MainViewModel as its data context and shows it. Both unhandled-exception
 * paths append a timestamped message to a log file under the current directory and then end the
 * application: the AppDomain path through Environment.Exit, the dispatcher path through Shutdown.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class KeyApplication : Application
    {
        /// <summary>
        /// Static, so every caller of GetSharedContext gets the registry built by the most recent
        /// KeyApplication constructor; it is null until a constructor has run.
        /// </summary>
        private static HandlerRegistry _sharedContext;

        public KeyApplication()
        {
            // Services are registered before the registry is created and before OnStartup runs.
            ServiceBootstrap.RegisterServices();
            _sharedContext = new HandlerRegistry();
        }
        
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Runs for exceptions that no code caught; the handler logs what it can and then ends
            // the process with exit code 0.
            currentDomain.UnhandledException += (sender, args) =>
            {
                DateTime dateTime = DateTime.Now;
                string currPath = System.IO.Directory.GetCurrentDirectory();
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendFormat(EncryptedStrings.GetString(844929976), EncryptedStrings.GetString(844929967));
                sb.AppendFormat(EncryptedStrings.GetString(844929939), dateTime);
                sb.AppendFormat(EncryptedStrings.GetString(844930007), ((Exception)args.ExceptionObject).Message);
                string errLogFile = string.Format(EncryptedStrings.GetString(844930011), currPath, EncryptedStrings.GetString(844929993));
                // Any failure while creating the folder or writing the file is swallowed, so the
                // exit below is still reached.
                try
                {
                    if (!System.IO.Directory.Exists(currPath))
                    {
                        System.IO.Directory.CreateDirectory(currPath);
                    }
                    System.IO.File.AppendAllText(errLogFile, sb.ToString());
                }
                catch (Exception)
                {
                }
                Environment.Exit(0);
            };

            var shellWindow = new ShellWindow();
            var mainModel = new MainViewModel();
            mainModel.Init();
            EventHandler handler = null;
            // handler is first declared as null so the lambda can refer to itself, unsubscribe on
            // the first MainEvent, and close the window only once.
            handler = (sender, args) =>
            {
                mainModel.MainEvent -= handler;
                shellWindow.Close();
            };
            mainModel.MainEvent += handler;
            shellWindow.DataContext = mainModel;

            #region Application Restart-Loop
            try
            {

                shellWindow.Show();
            }
            catch (Exception ex)
            {
                // The message joins the outer exception message with the inner one, or with an
                // empty string when there is no inner exception; the original stays attached as
                // the inner exception.
                string msg = string.Format(EncryptedStrings.GetString(844929866), ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty);
                throw new InvalidOperationException(msg, ex);
            }

            #endregion
        }

        public static HandlerRegistry GetSharedContext()
        {
            return _sharedContext;
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs s)
        {
            // Marking the exception handled stops the dispatcher from passing it on; the
            // application is then shut down explicitly below.
            s.Handled = true;
            DateTime dateTime = DateTime.Now;
            string currPath = System.IO.Directory.GetCurrentDirectory();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat(EncryptedStrings.GetString(844929976), EncryptedStrings.GetString(844929967));
            sb.AppendFormat(EncryptedStrings.GetString(844929939), dateTime);
            sb.AppendFormat(EncryptedStrings.GetString(844930007), s.Exception.Message);
            // Uses the same format string as the AppDomain handler but a different second
            // argument, so the two paths can write to different log files.
            string errLogFile = string.Format(EncryptedStrings.GetString(844930011), currPath, EncryptedStrings.GetString(844929057));
            try
            {
                if (!System.IO.Directory.Exists(currPath))
                {
                    System.IO.Directory.CreateDirectory(currPath);
                }
                System.IO.File.AppendAllText(errLogFile, sb.ToString());
            }
            catch (Exception)
            {
            }
            Current.Shutdown();
            
        }
    }
}
