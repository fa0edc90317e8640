/*
 * Shows progress while one user is logged out and another is logged in. LogOut starts a
 * BackgroundWorker that works off the UI thread: it waits for the application's task dispatcher to
 * go idle, clears the queued tasks and removes all notifications. The completion handler then
 * clears LoggingOut and closes the window. The two user objects are held only so bindings can
 * display them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WelviMex.Views.Other_Views.Login
{
	public partial class LogOutProgressWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow, System.ComponentModel.INotifyPropertyChanged
	{
		private bool _LoggingOut;

		private Garrora.Data.TUser _LoggedOutUser;

		private Garrora.Data.TUser _LoggedInUser;

		private System.ComponentModel.BackgroundWorker logOutWorker;
        
		public bool LoggingOut
		{
			get
			{
				return this._LoggingOut;
			}
			set
			{
				this._LoggingOut = value;
				this.OnPropertyChanged("LoggingOut");
			}
		}

		public Garrora.Data.TUser LoggedOutUser
		{
			get
			{
				return this._LoggedOutUser;
			}
			set
			{
				this._LoggedOutUser = value;
				this.OnPropertyChanged("LoggedOutUser");
			}
		}

		public Garrora.Data.TUser LoggedInUser
		{
			get
			{
				return this._LoggedInUser;
			}
			set
			{
				this._LoggedInUser = value;
				this.OnPropertyChanged("LoggedInUser");
			}
		}
        
		public LogOutProgressWindow(Garrora.Data.TUser oldUser, Garrora.Data.TUser newUser)
		{
			this.LoggedOutUser = oldUser;
			this.LoggedInUser = newUser;
			this.InitializeComponent();
			base.DataContext = this;
		}

		public void LogOut()
		{
			this.logOutWorker = new System.ComponentModel.BackgroundWorker();
			this.logOutWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.LogOutWorker_DoWork);
			this.logOutWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.LogOutWorker_RunWorkerCompleted);
			// LoggingOut is raised before the worker starts, so bound progress indicators appear
			// at once. Each call creates a new worker.
			this.LoggingOut = true;
			this.logOutWorker.RunWorkerAsync();
		}

		private void LogOutWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// When started from the WPF UI thread, BackgroundWorker raises this event back on that
			// thread, so the window is closed from the UI thread.
			this.LoggingOut = false;
			base.Close();
		}

		private void LogOutWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// Waiting for idle first lets running tasks finish before the queue is cleared.
			App.ApplicationContainer.TaskDispatcher.WaitForIdle();
			App.ApplicationContainer.TaskDispatcher.ClearTasks();
			App.ApplicationContainer.Notifications.RemoveAllNotifications();
		}
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
