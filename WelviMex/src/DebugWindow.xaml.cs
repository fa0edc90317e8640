/*
 * A debug window that binds to itself and exposes a Status merging value, which raises
 * PropertyChanged on every set so bound controls refresh. One button steps Status through its
 * states. Another starts DatabasethreadThing on a named background thread, which creates and
 * updates layout records in a loop. Two grid handlers supply a list query and a config for
 * XCertificateData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using NorvaRo.GeneralControls.Design;
using Garrora.Data.X;
using Garrora.Printing;
using Garrora.Data;
using System.Windows.Controls;

namespace WelviMex
{
    /// <summary>
    /// Interaction logic for DebugWindow.xaml
    /// </summary>
    public partial class DebugWindow : Window, INotifyPropertyChanged
    {
        TCertificateData.eMergingStatus _status;

        public DebugWindow()
        {
            InitializeComponent();

            // Makes this window the binding source, so XAML bindings to Status resolve against the
            // property below.
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TCertificateData.eMergingStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                // Raised even when the new value equals the old one; nameof keeps the event name
                // in step with the property name.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        private void btnClick_Click(object sender, RoutedEventArgs e)
        {
            Thread thread0 = new Thread(DatabasethreadThing);
            Thread thread1 = new Thread(DatabasethreadThing);
            Thread thread2 = new Thread(DatabasethreadThing);
            Thread thread3 = new Thread(DatabasethreadThing);

            // Names are read back inside DatabasethreadThing through Thread.CurrentThread.Name to
            // tag each record.
            thread0.Name = "thread 0";
            thread1.Name = "thread 1";
            thread2.Name = "thread 2";
            thread3.Name = "thread 3";

            thread0.Start();
        }

        private void DatabasethreadThing()
        {
            // Each of the 1000 passes creates a fresh record and calls Add, then sets FoxyContext
            // and calls Update.
            for (int i = 0; i < 1000; i++)
            {
                TUserLayout c = new TUserLayout();

                c.Add();
                // For i = 5 on thread 0 this gives "Job 5 Thread thread 0 ", trailing space
                // included.
                c.FoxyContext = $"Job {i} Thread {Thread.CurrentThread.Name} ";
                c.Update();
            }
        }

        private void GrdFoxyTest_OnRequestData(List<string> visibleColumnsFieldNames)
        {
            new XCertificateData().GetList<XCertificateData>(visibleColumnsFieldNames, null, "");
        }

        private FoxyConfig GrdFoxyTest_OnRequestFoxyConfig()
        {
            return new FoxyConfig() { Context = "XCertificateData_MainList", Type = typeof(XCertificateData) };
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Cycles None, Open, Working, Complete, then back; any other value leaves Status
            // unchanged.
            if (Status == TCertificateData.eMergingStatus.None)
                Status = TCertificateData.eMergingStatus.Open;
            else if (Status == TCertificateData.eMergingStatus.Open)
                Status = TCertificateData.eMergingStatus.Working;
            else if (Status == TCertificateData.eMergingStatus.Working)
                Status = TCertificateData.eMergingStatus.Complete;
            else if (Status == TCertificateData.eMergingStatus.Complete)
                Status = TCertificateData.eMergingStatus.None;
        }
    }
}
