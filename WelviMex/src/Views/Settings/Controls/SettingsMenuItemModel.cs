/*
 * Models one settings menu entry: its title, the page instance or page type behind it, a loaded
 * flag, a selected flag that notifies bindings, and a click callback supplied at construction that
 * takes the item itself.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WelviMex.Controls_and_Objects.Interfaces;

namespace WelviMex.Views.Settings.Controls
{
    public class SettingsMenuItemModel : INotifyPropertyChanged
    {
        public string Title { get; set; }
        public IDefaultSettings SettingsPage { get; set; }
        public Type SettingsPageType { get; set; }
        public bool Loaded { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }


        /// <summary>
        /// Stored exactly as passed to the constructor; this class never invokes it.
        /// </summary>
        public Action<SettingsMenuItemModel> Callback;
        public SettingsMenuItemModel(Action<SettingsMenuItemModel> OnClickCallback)
        {
            Callback = OnClickCallback;            
        }

        private bool _selected;
        /// <summary>
        /// This is the only property here that raises `PropertyChanged`, so only selection changes
        /// refresh bound views. Changes to `Title`, `SettingsPage` or `Loaded` do not.
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                RaisePropertyChanged(nameof(Selected));
            }
        }
    }
}
