/*
 * Runs a change-password dialog that is its own binding source. The setters of NewPassword and
 * ConfirmPassword raise change notifications for the derived properties by name, so bound controls
 * re-read the strength, colour, match state, warning text and CanOK. Strength comes from the
 * password policy's PasswordStrength call. It is checked against an optional required strength
 * given at construction. The OK and Cancel buttons only set DialogResult to true or false.
 */
using Garrora.ControlLibrary.Window;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
namespace WelviMex.Views.Other_Views.Login
{
	public partial class ChangePasswordWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow, System.ComponentModel.INotifyPropertyChanged
	{
		private string _NewPassword;

		private string _ConfirmPassword;

		/// <summary>
		/// Null means no minimum was given; MinimumStrengthMet treats that case as not met.
		/// </summary>
		private System.Nullable<Garrora.TPasswordPolicy.ePasswordStrength> _RequiredPasswordStrength;

		public string NewPassword
		{
			get
			{
				return this._NewPassword;
			}
			set
			{
				this._NewPassword = value;
				// The derived properties have no setters, so each one that depends on the new
				// password is announced here by name. A binding to a derived property left off
				// this list would keep showing a stale value.
				this.OnPropertyChanged("NewPassword");
				this.OnPropertyChanged("NewPasswordStrength");
				this.OnPropertyChanged("PasswordTextForeground");
				this.OnPropertyChanged("PasswordsMatch");
				this.OnPropertyChanged("WarningText");
				this.OnPropertyChanged("CanOK");
			}
		}

		public string ConfirmPassword
		{
			get
			{
				return this._ConfirmPassword;
			}
			set
			{
				this._ConfirmPassword = value;
				// Strength and colour depend only on NewPassword, so only the match, warning and
				// OK state are refreshed here.
				this.OnPropertyChanged("PasswordsMatch");
				this.OnPropertyChanged("WarningText");
				this.OnPropertyChanged("CanOK");
			}
		}

		public System.Nullable<Garrora.TPasswordPolicy.ePasswordStrength> RequiredPasswordStrength
		{
			get
			{
				return this._RequiredPasswordStrength;
			}
			set
			{
				this._RequiredPasswordStrength = value;
			}
		}

		public Garrora.TPasswordPolicy.ePasswordStrength NewPasswordStrength
		{
			get
			{
				// A null or empty password is reported as Weak without asking the policy.
				if (string.IsNullOrEmpty(this.NewPassword))
				{
					this.OnPropertyChanged("PasswordsMatch");
					return Garrora.TPasswordPolicy.ePasswordStrength.Weak;
				}
				return Garrora.TPasswordPolicy.PasswordStrength(this.NewPassword);
			}
		}

		public bool PasswordsMatch
		{
			get
			{
				bool result;
				// An empty new password never matches. An empty confirmation counts as a match, so
				// no mismatch warning shows before the user starts typing it. Example: new "abc"
				// with confirm "" gives true, and with confirm "ab" gives false. CanOK still needs
				// exact equality.
				if (string.IsNullOrEmpty(this.NewPassword))
				{
					result = false;
				}
				else
				{
					if (string.IsNullOrEmpty(this.ConfirmPassword))
					{
						result = true;
					}
					else
					{
						result = (this.NewPassword == this.ConfirmPassword);
					}
				}
				return result;
			}
		}

		public string WarningText
		{
			get
			{
				string result;
				// A blank password takes precedence over a mismatch; an empty string means there
				// is nothing to warn about.
				if (string.IsNullOrEmpty(this.NewPassword))
				{
					result = "Blank passwords are not allowed";
				}
				else
				{
					if (!this.PasswordsMatch)
					{
						result = "Passwords do not match";
					}
					else
					{
						result = string.Empty;
					}
				}
				return result;
			}
		}

		public System.Windows.Media.SolidColorBrush PasswordTextForeground
		{
			get
			{
				// Unknowable, VeryWeak and Weak map to red, Medium maps to a custom semi-opaque
				// brush built on each read, and any other value maps to green.
				Garrora.TPasswordPolicy.ePasswordStrength newPasswordStrength = this.NewPasswordStrength;
				System.Windows.Media.SolidColorBrush result;
				if (newPasswordStrength != Garrora.TPasswordPolicy.ePasswordStrength.Unknowable && newPasswordStrength != Garrora.TPasswordPolicy.ePasswordStrength.VeryWeak)
				{
					if (newPasswordStrength != Garrora.TPasswordPolicy.ePasswordStrength.Weak)
					{
						if (newPasswordStrength != Garrora.TPasswordPolicy.ePasswordStrength.Medium)
						{
							result = System.Windows.Media.Brushes.Green;
						}
						else
						{
							result = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(235, 108, 0, 255));
						}
					}
					else
					{
						result = System.Windows.Media.Brushes.Red;
					}
				}
				else
				{
					result = System.Windows.Media.Brushes.Red;
				}
				return result;
			}
		}

		public bool MinimumStrengthMet
		{
			get
			{
				// False whenever no required strength was set. Otherwise the enums are compared by
				// their underlying numeric values, so a password passes when its strength value is
				// at least the required one.
				return this.RequiredPasswordStrength.HasValue && this.NewPasswordStrength >= this.RequiredPasswordStrength.Value;
			}
		}

		public bool CanOK
		{
			get
			{
				// All three must hold: exact equality, a non-empty password and the minimum
				// strength. An empty confirmation fails here, even though PasswordsMatch accepts
				// it.
				return this.NewPassword == this.ConfirmPassword && !string.IsNullOrEmpty(this.NewPassword) && this.MinimumStrengthMet;
			}
		}
        
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The setters pass property names explicitly; the CallerMemberName default applies only
		/// when the method is called with no argument.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public ChangePasswordWindow()
		{
			// DataContext points at this instance before InitializeComponent, so the bindings
			// created from the XAML use this window as their source.
			base.DataContext = this;
			this.InitializeComponent();
		}

		public ChangePasswordWindow(System.Nullable<Garrora.TPasswordPolicy.ePasswordStrength> requiredStrength)
		{
			// The required strength is stored before InitializeComponent, so the first binding
			// pass already sees it.
			this.RequiredPasswordStrength = requiredStrength;
			base.DataContext = this;
			this.InitializeComponent();
			// tbMinimumStrength shows the enum member's name, or "any" when no minimum was given.
			if (this.RequiredPasswordStrength.HasValue)
			{
				this.tbMinimumStrength.Text = this.RequiredPasswordStrength.ToString();
			}
			else
			{
				this.tbMinimumStrength.Text = "any";
			}
		}

		private void EvalulatePassword()
		{
			bool flag = false;
			if (string.IsNullOrEmpty(this.pb_newPassword.Password))
			{
				this.tbPasswordStrength.Foreground = System.Windows.Media.Brushes.Red;
				this.tbPasswordStrength.Text = "Blank passwords are not allowed";
			}
			else
			{
				if (this.NewPassword == this.ConfirmPassword || this.ConfirmPassword == "")
				{
					Garrora.TPasswordPolicy.ePasswordStrength ePasswordStrength = Garrora.TPasswordPolicy.PasswordStrength(this.pb_newPassword.Password);
					switch (ePasswordStrength)
					{
					case Garrora.TPasswordPolicy.ePasswordStrength.VeryWeak:
						this.tbPasswordStrength.Text = "Password strength : Very Weak";
						break;
					case Garrora.TPasswordPolicy.ePasswordStrength.Weak:
						this.tbPasswordStrength.Text = "Password strength : Weak";
						break;
					case Garrora.TPasswordPolicy.ePasswordStrength.Medium:
						this.tbPasswordStrength.Text = "Password strength : Medium";
						break;
					case Garrora.TPasswordPolicy.ePasswordStrength.Strong:
						this.tbPasswordStrength.Text = "Password strength : Strong";
						break;
					case Garrora.TPasswordPolicy.ePasswordStrength.Strongest:
						this.tbPasswordStrength.Text = "Password strength : Strongest";
						break;
					default:
						this.tbPasswordStrength.Text = "Password strength : ";
						break;
					}
					if (ePasswordStrength == Garrora.TPasswordPolicy.ePasswordStrength.VeryWeak || ePasswordStrength == Garrora.TPasswordPolicy.ePasswordStrength.Weak)
					{
						this.tbPasswordStrength.Foreground = System.Windows.Media.Brushes.Red;
					}
					else
					{
						if (ePasswordStrength == Garrora.TPasswordPolicy.ePasswordStrength.Medium)
						{
							this.tbPasswordStrength.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(235, 108, 0, 255));
						}
						else
						{
							this.tbPasswordStrength.Foreground = System.Windows.Media.Brushes.Green;
						}
					}
					if (this.RequiredPasswordStrength.HasValue)
					{
						if (ePasswordStrength < this.RequiredPasswordStrength.Value)
						{
							flag = true;
						}
					}
				}
				else
				{
					this.tbPasswordStrength.Text = "Passwords do not match";
					this.tbPasswordStrength.Foreground = System.Windows.Media.Brushes.Red;
				}
				this.btnOk.IsEnabled = (this.NewPassword == this.ConfirmPassword && !string.IsNullOrEmpty(this.NewPassword) && !flag);
			}
		}

		private void btnOk_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Setting DialogResult closes a window opened with ShowDialog, and ShowDialog returns
			// this value.
			base.DialogResult = new System.Nullable<bool>(true);
		}

		private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			base.DialogResult = new System.Nullable<bool>(false);
		}
	}
}
