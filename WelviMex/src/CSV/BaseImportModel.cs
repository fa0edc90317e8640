/*
 * Keeps the bindable state of a CSV import, save or cancel run: progress percentage, message,
 * completion flags and file name, each raising PropertyChanged so a bound view updates. Subclasses
 * supply the StartImport, StartSave and StartCancel work and the completion events. They end a run
 * by calling the OnXxxComplete or OnImportFailed helpers. Import_ItemSaved forwards per-item
 * progress into ProgressStatus, and CreateWindow builds a WPF window by reflection.
 */
using Garrora.CSV;
using Garrora.Data;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms.Integration;

namespace WelviMex.CSV
{
	public abstract class BaseImportModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Static, so one lock object is shared by every instance of every subclass.
		/// </summary>
		internal static object _lock = new object();
		internal ImportOptions ImportOptions { get; set; }
		internal bool IsImporting { get; set; }
		internal bool IsSaving { get; set; }
		internal bool IsCancelling { get; set; }

		internal CancellationTokenSource cancellationTokenSource;
		internal Task importTask, saveTask, cancelTask;

		internal bool importHasCompleted;
		public bool ImportHasCompleted
		{
			get
			{
				return importHasCompleted;
			}
			set
			{
				importHasCompleted = value;
				OnPropertyChanged("ImportHasCompleted");
			}
		}
		internal bool saveHasCompleted;
		public bool SaveHasCompleted
		{
			get
			{
				return saveHasCompleted;
			}
			set
			{
				saveHasCompleted = value;
				OnPropertyChanged("SaveHasCompleted");
			}
		}
		internal bool cancelHasCompleted;
		public bool CancelHasCompleted
		{
			get
			{
				return cancelHasCompleted;
			}
			set
			{
				cancelHasCompleted = value;
				OnPropertyChanged("CancelHasCompleted");
			}
		}

		internal int progressStatus;
		public int ProgressStatus
		{
			get
			{
				return progressStatus;
			}
			set
			{
				progressStatus = value;
				OnPropertyChanged("ProgressStatus");
			}
		}

		internal string progressMessage;
		/// <summary>
		/// Imported:
		/// Saved:
		/// Cancelled:
		/// </summary>
		public string ProgressMessage
		{
			get
			{
				return progressMessage;
			}
			set
			{
				progressMessage = value;
				OnPropertyChanged("ProgressMessage");
			}
		}

		internal string fileName;
		public string FileName
		{
			get
			{
				return fileName;
			}

			set
			{
				// Unlike the other setters, this one raises PropertyChanged only when the name
				// actually changes.
				if (value != fileName)
				{
					fileName = value;
					OnPropertyChanged("FileName");
				}
			}
		}

		public abstract event EventHandler ImportComplete;
		public abstract event EventHandler CancelComplete;
		public abstract event EventHandler SaveComplete;

		internal abstract void StartImport();
		internal abstract void StartSave();
		internal abstract void StartCancel();
		internal abstract void ExceptionHandler(Task task);

		internal void OnImportComplete()
		{
			IsImporting = false;
			ProgressMessage = "Imported: ";
			ProgressStatus = 100;
			// Set last so that a listener reacting to this flag already sees the final message and
			// a progress of 100.
			ImportHasCompleted = true;
		}

		internal void OnSaveComplete()
		{
			IsSaving = false;
			ProgressMessage = "Saved: ";
			ProgressStatus = 100;
			SaveHasCompleted = true;
		}

		/// <summary>
		/// An import or save that failed with an error ends the work and shows the error's message.
		/// </summary>
		internal void OnImportFailed(string message)
		{
			// Clears both busy flags whichever run failed, while progress and the completion flags
			// keep their values.
			IsImporting = false;
			IsSaving = false;
			ProgressMessage = message;
		}

		internal void OnCancelComplete()
		{
			IsCancelling = false;
			ProgressMessage = "Cancelled: ";
			ProgressStatus = 100;
			CancelHasCompleted = true;
		}

		internal void Import_ItemSaved(object sender, TBase item, int progress)
		{
			// The progress value is passed through as given, and sender and item are not used.
			ProgressStatus = progress;
		}

		public static T CreateWindow<T>(bool modal, params object[] constructorParams) where T : Window
		{
			// Activator picks the constructor matching constructorParams and throws
			// MissingMethodException if none matches.
			Window mainWindow = (T)Activator.CreateInstance(typeof(T), constructorParams);
			// Lets a WPF window opened modelessly from a Windows Forms host receive keyboard
			// input.
			if (!modal)
				ElementHost.EnableModelessKeyboardInterop(mainWindow);

			return (T)(object)mainWindow;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// When name is omitted, CallerMemberName fills in the calling member's name, though the
		/// setters here pass it explicitly.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string name = null)
			=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	}
}
