/*
 * Binds a reminder setup as the control's data context, passes it to the child selection control,
 * and forwards the secondary button's click to a caller-set callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using NorvaRo.Support;


namespace WelviMex.Views.Settings.CertSettings
{
	public partial class ReminderSettings : UserControl
	{
		public Action OnApplyToAllAction
		{
			get; set;
		}


		public ReminderSettings() => InitializeComponent();

		public ReminderSettings(ReminderSetup setup) => InitializeComponent();

        public void Init(ReminderSetup setup)
		{
			DataContext = setup;

			UserselectionControl.Init(setup);
		}

		/// <summary>
		/// Does nothing when no callback has been assigned.
		/// </summary>
		private void SecondaryButton_Click(object sender, RoutedEventArgs e) => OnApplyToAllAction?.Invoke();
    }
}
