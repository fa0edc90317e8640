/*
 * A component that holds public delegate fields for privilege, lock, list-loading, state-change,
 * property-change and error notifications, and exposes each one again as an event. Each event's
 * add and remove accessors combine into the matching field, so subscribers can attach through
 * either the event or the field. Code that raises a notification reads the field. When disposing,
 * Dispose empties every field and then disposes the inner Container that InitializeComponent
 * creates.
 */
namespace Garrora.Components;

using System.ComponentModel;
using Garrora.Data;

public class TDataEventContainer : Component
{
	/// <summary>
	/// Server is the only value, and the constructor that takes it ignores the argument. Passing it
	/// just picks an overload that creates the component without registering it in a container.
	/// </summary>
	public enum eCreationJustification
	{
		Server
	}

	/// <summary>
	/// These fields are public so that raising code can invoke them directly. The events below read
	/// and write these same fields, not separate storage.
	/// </summary>
	public TBase.PrivilegeErrorHandler OnPrivilegeError;
	public TBase.LockErrorHandler OnLockError;
	public TSuperBase.BeginGetListHandler OnStartGetList;
	public TSuperBase.EndGetListHandler OnEndGetList;
	public TBase.StateChangeHandler OnStateChange;
	public TBase.PropertyChangedHandler OnPropertyChanged;
	public TBase.InteractiveErrorHandler OnError;
	private IContainer components;
	public event TBase.PrivilegeErrorHandler PrivilegeError
	{
		add
		{
			OnPrivilegeError += value;
		}
		remove
		{
			OnPrivilegeError -= value;
		}
	}
	public event TBase.LockErrorHandler LockError
	{
		add
		{
			OnLockError += value;
		}
		remove
		{
			OnLockError -= value;
		}
	}
	public event TSuperBase.BeginGetListHandler StartGetList
	{
		add
		{
			OnStartGetList += value;
		}
		remove
		{
			OnStartGetList -= value;
		}
	}
	public event TSuperBase.EndGetListHandler EndGetList
	{
		add
		{
			OnEndGetList += value;
		}
		remove
		{
			OnEndGetList -= value;
		}
	}
	public event TBase.StateChangeHandler StateChange
	{
		add
		{
			OnStateChange += value;
		}
		remove
		{
			OnStateChange -= value;
		}
	}
	public event TBase.PropertyChangedHandler PropertyChanged
	{
		add
		{
			OnPropertyChanged += value;
		}
		remove
		{
			OnPropertyChanged -= value;
		}
	}
	public event TBase.InteractiveErrorHandler Error
	{
		add
		{
			this.OnError += value;
		}
		remove
		{
			this.OnError -= value;
		}
	}
	public TDataEventContainer(TDataEventContainer.eCreationJustification justification)
	{
		this.InitializeComponent();
	}
	/// <summary>
	/// When a container is given, the component is added to it first, so the container's disposal
	/// also disposes this component. A null container behaves like the parameterless constructor.
	/// </summary>
	public TDataEventContainer(IContainer container)
	{
		if (container != null)
		{
			container.Add(this);
		}
		this.InitializeComponent();
	}
	public TDataEventContainer()
	{
		this.InitializeComponent();
	}
	/// <summary>
	/// Removing a delegate from itself (x -= x) leaves null, so each handler list is emptied and no
	/// subscriber stays referenced after disposal.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (this.OnEndGetList != null)
			{
				this.OnEndGetList -= this.OnEndGetList;
			}
			if (this.OnError != null)
			{
				this.OnError -= this.OnError;
			}
			if (this.OnLockError != null)
			{
				this.OnLockError -= this.OnLockError;
			}
			if (this.OnPrivilegeError != null)
			{
				this.OnPrivilegeError -= this.OnPrivilegeError;
			}
			if (this.OnPropertyChanged != null)
			{
				this.OnPropertyChanged -= this.OnPropertyChanged;
			}
			if (this.OnStartGetList != null)
			{
				this.OnStartGetList -= this.OnStartGetList;
			}
			if (this.OnStateChange != null)
			{
				this.OnStateChange -= this.OnStateChange;
			}
		}
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}
	/// <summary>
	/// This is the only place the inner Container is created, and Dispose disposes it.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new Container();
	}
}
