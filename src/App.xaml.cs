/*
 * Runs the WPF application as a single instance. OnStartup takes a named system-wide mutex; a
 * second process that cannot create it logs a warning and shuts down without building a window.
 * The first process builds MainWindow from the command-line arguments and registers it as the
 * application's main window. Unhandled dispatcher exceptions are logged, shown to the user and
 * passed to the window's Exit, and OnExit releases the mutex.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using De.Selveria.ZRobocopy.Gui.Main;

using log4net;

using MessageBox = System.Windows.MessageBox;

using Thread = System.Threading.Thread;

[assembly: log4net.Config.XmlConfigurator( Watch = true )]

namespace De.Selveria.ZRobocopy
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		private const string AppGuid = "{BD61F13E-E5FD-4E98-8AA0-7B2BA380FBD8}";
		private Mutex _mutex;

		private MainWindow _mainWindow;

		/// <summary>
		/// do on startup.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnStartup( StartupEventArgs e )
		{
			if( e == null )
				throw new ArgumentNullException( nameof(e) );

			// The Global\ prefix makes the name visible across all sessions on the machine, and
			// createdNew is false when another process already holds a mutex of that name.
			_mutex = new Mutex( true, $@"Global\{AppGuid}", out var createdNew );
			if( !createdNew )
			{
				log.Warn( "ZRobocopy already running!" );
				Current.Shutdown();
				// Returning before base.OnStartup and before MainWindow is set means this process
				// never creates a window.
				return;
			}

			_mainWindow = new MainWindow( e.Args );

			this.MainWindow = _mainWindow;
			
			base.OnStartup( e );
		}

		/// <summary>
		/// On Wpf exceptions do:
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Application_DispatcherUnhandledException( object sender, DispatcherUnhandledExceptionEventArgs e )
		{
			log.Error("Application error", e.Exception);
			MessageBox.Show( "An unhandled exception just occurred: " + e.Exception.Message, "ZRobocopy Exception", MessageBoxButton.OK, MessageBoxImage.Warning );
			_mainWindow.Exit();
			// Marking the exception handled stops WPF from treating it as fatal and ending the
			// process on its own.
			e.Handled = true;
		}

		/// <inheritdoc/>
		protected override void OnExit( ExitEventArgs e )
		{
			_mutex?.Close();
			_mutex?.Dispose();
			log.Info("ZRobocopy shutdown!");
			base.OnExit( e );
		}
	}
}
