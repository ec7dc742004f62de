/*
 * Base for view models, built on NotificationObject's property-change notification and a set of
 * lifecycle events. Each protected On... method first sets IsBusy and HasError, then raises its
 * event if there are subscribers. Working sets busy and clears the error; an error clears busy,
 * sets the error, logs, raises ViewModelError and then WorkCompleted; saved, created, deleted and
 * create clear both flags and can set ViewModelMessage. The file also declares the error and edit
 * event argument types and their delegates, including an async edit delegate whose Task the base
 * awaits.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Reflection;
using log4net;

namespace Mellera.OnlineBackup.Common.BaseClasses
{
	public delegate void ViewModelErrorEventHandler(object sender, ViewModelErrorEventArgs e);
	public delegate void ViewModelEditEventHandler(object sender, ViewModelEditEventArgs e);
	/// <summary>
	/// Returns a Task so that OnViewModelEditAsync can await the handler.
	/// </summary>
	public delegate Task ViewModelEditAsyncEventHandler(object sender, ViewModelEditEventArgs e);
    public class ViewModelErrorEventArgs : EventArgs
	{
		public Exception ViewModelException { get; set; }

		public ViewModelErrorEventArgs(Exception ex)
		{
			ViewModelException = ex;
		}
	}

	public class ViewModelEditEventArgs : EventArgs
	{
		public object Arg { get; set; }
		public ViewModelEditEventArgs(object arg)
		{
			Arg = arg;
		}
	}

    /// <summary>
    /// Abstract with a protected constructor, so it is used only through derived view models.
    /// </summary>
    public abstract class ViewModelBase : NotificationObject, IDisposable
	{
		#region Events

		public event EventHandler ViewModelSaved;
		public event EventHandler ViewModelCreated;
		public event EventHandler ViewModelDeleted;
		public event EventHandler ViewModelCreate;
		public event ProgressChangedEventHandler ViewModelWorking;
		public event EventHandler ViewModelWorkCompleted;
		public event ViewModelErrorEventHandler ViewModelError;
		public event ViewModelEditEventHandler ViewModelEdit;
		public event ViewModelEditAsyncEventHandler ViewModelEditAsync;

		#endregion

		#region Properties

		/// <summary>
		/// Raises a change only when the value actually changes, so repeated sets to the same value
		/// notify once.
		/// </summary>
		public bool IsBusy
		{
			get
			{
				return m_IsBusy;
			}
			set
			{
				if (m_IsBusy != value)
				{
					m_IsBusy = value;
					RaisePropertyChanged(() => IsBusy);
				}
			}
		}
		private bool m_IsBusy;

		/// <summary>
		/// Unlike IsBusy, every set raises a change, even if the value stays the same.
		/// </summary>
		public bool HasError
		{
			get { return m_HasError; }
			set
			{
				m_HasError = value;
				RaisePropertyChanged(() => HasError);
			}
		}
		private bool m_HasError;

		/// <summary>
		/// Null, empty or whitespace values are ignored, so this setter cannot clear the message;
		/// the last non-blank text stays.
		/// </summary>
		public string ViewModelMessage
		{
			get { return m_ViewModelMessage; }
			set
			{
				if (!string.IsNullOrWhiteSpace(value))
				{
					m_ViewModelMessage = value;
					RaisePropertyChanged(() => ViewModelMessage);
				}
			}
		}
		private string m_ViewModelMessage;

		/// <summary>
		/// Same rule as ViewModelMessage: a blank value leaves the previous command in place.
		/// </summary>
		public string ViewModelCommand
		{
			get { return m_ViewModelCommand; }
			set
			{
				if (!string.IsNullOrWhiteSpace(value))
				{
					m_ViewModelCommand = value;
					RaisePropertyChanged(() => ViewModelCommand);
				}
			}
		}

		#endregion

		#region Logger

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		#region Fields

		/// <summary>
		/// Starts as an empty string, while m_ViewModelMessage starts as null.
		/// </summary>
		private string m_ViewModelCommand = String.Empty;

		#endregion

		#region Constructor

		protected ViewModelBase()
		{

		}

		#endregion

		#region Methods

		#region On Page Methods

		/// <summary>
		/// After ViewModelError handlers run, OnViewModelWorkCompleted sets IsBusy to false again;
		/// because IsBusy was already false, that second set sends no change notification.
		/// </summary>
		protected virtual void OnViewModelError(Exception ex)
		{
			IsBusy = false;
			HasError = true;
			logger.Error(ex);

			if (ViewModelError != null)
				ViewModelError(this, new ViewModelErrorEventArgs(ex));

			// HasError stays true until the next work, save, create, delete or edit clears it.
			OnViewModelWorkCompleted();
		}

		/// <summary>
		/// The percentage is passed to subscribers in a ProgressChangedEventArgs with null user
		/// state; the base does not check its range.
		/// </summary>
		protected virtual void OnViewModelWorking(int progressPercentage = 0)
		{
			IsBusy = true;
			HasError = false;

			if (ViewModelWorking != null)
				ViewModelWorking(this, new ProgressChangedEventArgs(progressPercentage, null));
		}

		protected virtual void OnViewModelWorkCompleted()
		{
			IsBusy = false;

			if (ViewModelWorkCompleted != null)
				ViewModelWorkCompleted(this, EventArgs.Empty);
		}

		#endregion

		#region ViewModel model methods

		/// <summary>
		/// A call with no arguments binds to this overload rather than the optional-parameter one.
		/// It forwards null, which is handled like a blank message.
		/// </summary>
		protected virtual void OnViewModelSaved()
		{
			OnViewModelSaved(null);
		}

		/// <summary>
		/// A blank or null message leaves ViewModelMessage unchanged; only the flags are reset and
		/// the event is raised.
		/// </summary>
		protected virtual void OnViewModelSaved(string message = "")
		{
			IsBusy = false;
			HasError = false;

			if (!string.IsNullOrWhiteSpace(message))
				ViewModelMessage = message;

			if (ViewModelSaved != null)
				ViewModelSaved(this, EventArgs.Empty);
		}

		protected virtual void OnViewModelEdit()
		{
			OnViewModelEdit(null);
		}

		/// <summary>
		/// Clears HasError but leaves IsBusy as it is, unlike the save, create and delete methods.
		/// </summary>
		protected virtual void OnViewModelEdit(object arg = null)
		{
			HasError = false;

			if (ViewModelEdit != null)
				ViewModelEdit(this, new ViewModelEditEventArgs(arg));
		}

		protected virtual async Task OnViewModelEditAsync()
		{
			await OnViewModelEditAsync(null);
		}

		/// <summary>
		/// When several handlers are attached, invoking the multicast delegate returns only the
		/// last handler's Task, so only that Task is awaited.
		/// </summary>
		protected virtual async Task OnViewModelEditAsync(object arg = null)
		{
			HasError = false;

			if (ViewModelEditAsync != null)
				await ViewModelEditAsync(this, new ViewModelEditEventArgs(arg));
		}

		protected virtual void OnViewModelCreated()
		{
			OnViewModelCreated(null);
		}

		protected virtual void OnViewModelCreated(string message = "")
		{
			IsBusy = false;
			HasError = false;

			if (!string.IsNullOrWhiteSpace(message))
				ViewModelMessage = message;

			if (ViewModelCreated != null)
				ViewModelCreated(this, EventArgs.Empty);
		}

		protected virtual void OnViewModelDeleted()
		{
			OnViewModelDeleted(null);
		}

		protected virtual void OnViewModelDeleted(string message = "")
		{
			IsBusy = false;
			HasError = false;

			if (!string.IsNullOrWhiteSpace(message))
				ViewModelMessage = message;

			if (ViewModelDeleted != null)
				ViewModelDeleted(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises ViewModelCreate, a different event from ViewModelCreated, and has no
		/// parameterless overload.
		/// </summary>
		protected virtual void OnViewModelCreate(string message = "")
		{
			IsBusy = false;
			HasError = false;

			if (!string.IsNullOrWhiteSpace(message))
				ViewModelMessage = message;

			if (ViewModelCreate != null)
				ViewModelCreate(this, EventArgs.Empty);
		}

		#endregion

		/// <summary>
		/// Empty, so derived view models override it to release their own resources.
		/// </summary>
		public virtual void Dispose()
		{

		}

		#endregion
	}
}
