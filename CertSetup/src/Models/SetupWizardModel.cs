/*
 * Drives a WPF setup wizard and runs the chosen setup once the last page is reached. The
 * constructor reads two hash files beside the executable to fix the running mode, the start page
 * and the minor flavour. Page order comes from the PageNavigator, while the Enable*Button
 * properties combine the navigator's state with a shared busy flag. Moving forward onto the Finish
 * page calls DoSetup, which branches on Mode and appends styled entries to a private display log
 * and TaskItems to _SetupLog. Each setup routine ends by invoking UpdateLog so the view can redraw
 * the log through BuildTextBlockContents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using NorvaRo.Helpers;
using Garrora.CertificateBuilder.Core.Helpers;
using Garrora.CertificateBuilder.Core.Network;
using Core;

namespace Setup.Models
{
    public class SetupWizardModel : INotifyPropertyChanged
    {
        #region Constructor
        /// <summary>
        /// No navigator or window is set here, so on an instance built this way only members that
        /// touch neither Navigator nor mainWindow can be used.
        /// </summary>
        public SetupWizardModel()
        {
        }

        /// <summary>
        /// The mode file is read before the flavour file because the default program data path is
        /// derived from RunningMode. If the mode file does not give OK, RunningMode and Mode keep
        /// their enum defaults, and Mode's default is Client.
        /// </summary>
        public SetupWizardModel(MainWindow mainWindowRef)
        {
            
            _IconColour = Brushes.Gray;
            _SetupLog = new List<TaskItem>();
            _Log = new List<LogBase>();

            // The navigator is created before the force flags below are set on it, so those flags
            // are not yet set while its constructor runs.
            Navigator = new Helpers.PageNavigator(this);
            
            mainWindow = mainWindowRef;

            //see if running mode has been specificed by the hash file
            AppRunningModeHelper.ModeHashFileResult runmodefileResult =
                AppRunningModeHelper.RunningModeFromHashFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "execm.hash"));

            //if found work out what page to load
            if(runmodefileResult.Result == AppRunningModeHelper.eResult.OK)
            {
                // RunningMode keeps the finer-grained value, because Internal and Server both
                // collapse to eMode.Server below.
                RunningMode = runmodefileResult.RunningMode;
                switch(runmodefileResult.RunningMode)
                {
                    // Internal and Server share one branch. Like ProgramData mode, they start on
                    // ProgramData2, and the force flag makes EnableBackButton treat that page as
                    // the first page.
                    case eApplicationRunningMode.Internal:
                    case eApplicationRunningMode.Server:
                        Mode = eMode.Server;
                        Navigator.forceServer = true;
                        Navigator.CurrentPageEnum = Helpers.PageNavigator.ePage.ProgramData2;
                        break;

                    case eApplicationRunningMode.Client:
                        Mode = eMode.Client;
                        Navigator.forceClient = true;
                        Navigator.CurrentPageEnum = Helpers.PageNavigator.ePage.Client;
                        break;

                    case eApplicationRunningMode.ProgramData:
                        Mode = eMode.ProgramData;
                        Navigator.forceProgramData = true;
                        Navigator.CurrentPageEnum = Helpers.PageNavigator.ePage.ProgramData2;
                        break;
                }
            }

            //see if minor flavour has been specified by hash file
            AppFlavourHelper.FlavourHashFileResult flavourfileResult =
                AppFlavourHelper.MinorFlavourFromHashFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flavour.hash"));

            // Only an OK result sets a default ProgramDataPath. Otherwise the path stays null
            // until a caller sets it. Each of the two failure kinds tested sets its own flag, and
            // any other result sets neither flag.
            if(flavourfileResult.Result == AppFlavourHelper.eResult.OK)
            {
                MinorFlavour = flavourfileResult.MinorFlavour;
                _ProgramDataPath = CertificationLoaderHelper.DefaultProgramDataDir(
                    MinorFlavour, RunningMode);
            }
            else if(flavourfileResult.Result == AppFlavourHelper.eResult.InvalidHash)
            {
                InvalidHashFile = true;
            }
            else if(flavourfileResult.Result == AppFlavourHelper.eResult.MissingFile)
            {
                MissingHashFile = true;
            }
        }
        #endregion

        #region Networking
        internal RestHelper helper = RestHelper.GetInstance(false);
        #endregion

        #region Property change notifiers
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Null-checks the event before raising it, so no handler needs to be attached. Every
        /// caller in this class passes the property name explicitly instead of relying on
        /// CallerMemberName.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// None of the four button properties has a setter that notifies. They are computed from
        /// the navigator page and the busy flag, so any code that changes either of those must call
        /// this for bound buttons to refresh.
        /// </summary>
        private void TriggerButtonPropertyChanges()
        {
            OnPropertyChanged("EnableBackButton");
            OnPropertyChanged("EnableForwardButton");
            OnPropertyChanged("EnableFinishButton");
            OnPropertyChanged("Thread_ButtonsNotDisabled");
        }
        #endregion
        
        /// <summary>
        /// Raises PropertyChanged directly instead of through OnPropertyChanged, which has the same
        /// effect.
        /// </summary>
        public string CheckedUserOrGroupItem
        {
            get
            {
                return _CheckUserOrGroup;
            }
            set
            {
                _CheckUserOrGroup = value;
                
                if(PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CheckedUserOrGroupItem"));
                }
            }
        }

        public SolidColorBrush IconColour
        {
            get
            {
                return _IconColour;
            }
            set
            {
                _IconColour = value;
                
                if(PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IconColour"));
                }
            }
        }
        
        public string ShareFromServerValue { get; set; }
        public string ClientPINRequest { get; set; }

        public List<WindowsUsersHelper.UserGroupSecurity> UsersAndGroups { get; set; }
        public ObservableCollection<UserGroupComboItem> usersAndGroups { get; set; }

        /// <summary>
        /// Replaces the list on each call, so repeated calls do not accumulate entries. Local
        /// groups come first, then local users, and the IDs of those local entries are handed to
        /// the domain lookup before its results are appended.
        /// </summary>
        public void GetUsersAndGroups()
        {
            UsersAndGroups = WindowsUsersHelper.GetLocalGroups();
            UsersAndGroups.AddRange(WindowsUsersHelper.GetLocalUsers());

            //Extract domain users and groups
            UsersAndGroups.AddRange(WindowsUsersHelper.GetDomainUsersAndGroups(UsersAndGroups.Select(o => o.ID).ToList()));
        }

        #region Request screen to update
        private void RequestLogUpdate()
        {
            if(UpdateLog != null)
            {
                UpdateLog();
            }
        }
        #endregion

        /// <summary>
        /// Set by the view. Each setup routine invokes it as its last step, and when it is null no
        /// refresh happens.
        /// </summary>
        public Action UpdateLog;

        /// <summary>
        /// The share is fetched at call time. Because serverPin is passed by ref, the helper can
        /// replace the caller's string.
        /// </summary>
        public void RegisterServerData(ref string serverPin, Action okcallback, Action errorCallback)
        {
            PinCodeSetupHelper.RegisterServerData(ref serverPin, okcallback, errorCallback, SetupHelper.GetShare());
        }

        public eApplicationRunningMode RunningMode { get; private set; }
        public eMinorFlavour MinorFlavour { get; private set; }
        public bool MissingHashFile { get; private set; }
        public bool InvalidHashFile { get; private set; }

        /// <summary>
        /// Clears the collection before refilling it, so repeated updates do not duplicate text.
        /// AsInline builds a new element on every call, which matters because a WPF inline can
        /// belong to only one parent collection.
        /// </summary>
        public void BuildTextBlockContents(InlineCollection inlines)
        {
            inlines.Clear();
            inlines.AddRange(_Log.ConvertAll(o => o.AsInline));
        }

        #region User Group management
        public bool ShareReceivedFromServer;

        public Helpers.PageNavigator Navigator;
        private string _CheckUserOrGroup;

        /// <summary>
        /// DomainUser, LocalUser and SelectedUser act as a radio group: setting one to true clears
        /// the other two backing fields. Setting one to false clears only itself, so all three can
        /// end up false. No change notifications are raised, so bound controls do not see the
        /// cleared values.
        /// </summary>
        public bool DomainUser
        {
            get
            {
                return _DomainUser;
            }

            set
            {
                _DomainUser = value;
                if(value)
                {
                    _SelectedUser = false;
                    _LocalUser = false;
                }

            }
        }

        public bool LocalUser
        {
            get
            {
                return _LocalUser;
            }
            set
            {
                _LocalUser = value;
                if (value)
                {
                    _SelectedUser = false;
                    _DomainUser = false;
                }

            }
        }

        public bool SelectedUser
        {
            get
            {
                return _SelectedUser;
            }
            set
            {
                _SelectedUser = value;
                if (value)
                {
                    _DomainUser = false;
                    _LocalUser = false;
                }

            }
        }
        #endregion

        #region Program Data property

        private bool _DomainUser;
        private bool _LocalUser;
        private bool _SelectedUser;
        private string _ProgramDataPath;
        private SolidColorBrush _IconColour = Brushes.Gray;
        public List<TaskItem> _SetupLog = new List<TaskItem>();
        private List<LogBase> _Log = new List<LogBase>();
        private string GUID = Guid.NewGuid().ToString();

        public string ProgramDataPath
        {
            get { return _ProgramDataPath; }
            set
            {
                _ProgramDataPath = value;
                OnPropertyChanged("ProgramDataPath");
            }
        }

        #endregion

        #region Tracking different component user pin
        /// <summary>
        /// The SIDs start empty rather than null, because DoProgramDataSetup calls Trim on
        /// whichever one it picks.
        /// </summary>
        public string domainUsersSID = "";
        public string localUsersSID = "";
        public string selectedSID = "";
        #endregion

        private MainWindow mainWindow;
        /// <summary>
        /// Depends on the window passed to the second constructor.
        /// </summary>
        public void MainWindowNavigate(Page p) => mainWindow.Navigate(p);

        /// <summary>
        /// When the new page is Finish, the whole setup runs synchronously inside this call, before
        /// the buttons refresh. A null page returns early without raising the button notifications.
        /// </summary>
        public Page NavigateForward()
        {
            Page p = Navigator.NavigateForward();
            if (p == null) return null;
            if (Navigator.CurrentPageEnum == Helpers.PageNavigator.ePage.Finish)
            {
                DoSetup();
            }

            TriggerButtonPropertyChanges();
            
            return p;
        }

        /// <summary>
        /// The buttons are refreshed even if the navigator returns null.
        /// </summary>
        public Page NavigateBack()
        {
            Page p = Navigator.NavigateBack();
            TriggerButtonPropertyChanges();
            return p;
        }

        /// <summary>
        /// Starts true, so the buttons are governed only by page position until something marks the
        /// wizard busy.
        /// </summary>
        private bool _Thread_ButtonsNotDisabled = true;

        /// <summary>
        /// The setter raises no notification. The IsClient, IsServer and IsProgramData setters
        /// raise it for Mode instead.
        /// </summary>
        public eMode Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }
        private eMode _Mode;

        /// <summary>
        /// Only a true value changes Mode. Setting false leaves Mode untouched but still raises
        /// both notifications, which suits radio buttons where only the checked one sets a value.
        /// </summary>
        public bool IsClient
        {
            get
            {
                return Mode == eMode.Client;
            }
            set
            {
                if(value)
                {
                    Mode = eMode.Client;
                }
                OnPropertyChanged("IsClient");
                OnPropertyChanged("Mode");
            }
        }

        public bool IsServer
        {
            get
            {
                return Mode == eMode.Server;
            }
            set
            {
                if (value)
                {
                    Mode = eMode.Server;
                }
                OnPropertyChanged("IsServer");
                OnPropertyChanged("Mode");
            }
        }

        public bool IsProgramData
        {
            get
            {
                return Mode == eMode.ProgramData;
            }
            set
            {
                if (value)
                {
                    Mode = eMode.ProgramData;
                }
                OnPropertyChanged("IsProgramData");
                OnPropertyChanged("Mode");
            }
        }

        /// <summary>
        /// Setting this to false disables Back, Forward and Finish together, and setting it true
        /// restores their page-based state.
        /// </summary>
        public bool Thread_ButtonsNotDisabled
        {
            get
            {
                return _Thread_ButtonsNotDisabled;
            }
            set
            {
                _Thread_ButtonsNotDisabled = value;
                TriggerButtonPropertyChanges();
            }
        }
        
        /// <summary>
        /// Back is disabled on whichever page a forced mode starts on, and on First otherwise.
        /// </summary>
        public bool EnableBackButton
        {
            get
            {
                if(!_Thread_ButtonsNotDisabled)
                {
                    return false;
                }

                // Only one force flag is set by the constructor. If several were set, this check
                // order gives client priority, then server, then program data.
                if(Navigator.forceClient)
                {
                    return !(Navigator.CurrentPageEnum == Helpers.PageNavigator.ePage.Client);
                }
                else if(Navigator.forceServer)
                {
                    return !(Navigator.CurrentPageEnum == Helpers.PageNavigator.ePage.ProgramData2);
                }
                else if (Navigator.forceProgramData)
                {
                    return !(Navigator.CurrentPageEnum == Helpers.PageNavigator.ePage.ProgramData2);
                }
                else
                {
                    return !(Navigator.CurrentPageEnum == Helpers.PageNavigator.ePage.First);
                }
            }
        }

        public bool EnableForwardButton
        {
            get
            {
                if(!_Thread_ButtonsNotDisabled)
                {
                    return false;
                }
                // While not busy, Forward and Finish are always opposites. For example, on the
                // last page Forward is false and Finish is true, and while busy both are false.
                return !Navigator.IsLastPage();
            }
        }

        public bool EnableFinishButton
        {
            get
            {
                if (!_Thread_ButtonsNotDisabled)
                {
                    return false;
                }
                return Navigator.IsLastPage();
            }
        }

        public string ServerConfig { get; internal set; }


        
        /// <summary>
        /// Clears only the display log. _SetupLog keeps growing across repeated runs. Server mode
        /// runs the program data setup first and then the share setup, each adding its own summary
        /// line and triggering its own view update.
        /// </summary>
        public void DoSetup()
        {
            _Log.Clear();
            if(IsClient)
            {
                DoClientSetup();
            }
            else if(IsServer)
            {
                DoProgramDataSetup();
                DoServerSetup();
            }
            else if(IsProgramData)
            {
                DoProgramDataSetup();
            }
        }

        public void DoClientSetup()
        {
            SetupHelper.SetupHelperResult reply = null;
            TaskItem writeconfigtask = new TaskItem("Writing config location");
            _SetupLog.Add(writeconfigtask);
            
            // ShareReceivedFromServer decides between asking the user for the config location and
            // applying the ServerConfig string received earlier.
            if(!ShareReceivedFromServer)
            {
                reply = SetupHelper.BrowseConfigXML();
            }
            else
            {
                reply = SetupHelper.SetConfigXML(ServerConfig);
            }

            // The helper's message is always logged, whether or not the step succeeded.
            _Log.Add(new LogRun() { Text = reply.Message });

            if (!reply.OK)
            {
                //setup had issue
                _Log.Add(new LogRun()
                {
                    Text = "Setup completed with errors",
                    FontWeight = FontWeights.Bold,
                    Colour = Brushes.Red
                });
            }
            else
            {
                //setup was OK
                _Log.Add(new LogLineBreak());
                // On success, two line breaks separate the helper message from the green summary.
                // On failure, the red summary follows the message directly.
                _Log.Add(new LogLineBreak());
                _Log.Add(new LogRun()
                {
                    Text = "Setup completed OK",
                    FontWeight = FontWeights.Bold,
                    Colour = Brushes.Green
                });
            }
            writeconfigtask.Success = reply.OK;
            RequestLogUpdate();
        }

        /// <summary>
        /// Two steps run in order: creating the folder and granting access to the chosen SID, then
        /// recording the resulting path in the ini file. The second step is skipped if the first
        /// throws, so a failed folder never gets written to the ini.
        /// </summary>
        public void DoProgramDataSetup()
        {
            TaskItem programDatatask = new TaskItem("Program data setup");
            _SetupLog.Add(programDatatask);
            bool error = false;

            string sid = "";

            // The first true flag wins, checked in the order domain, local, selected. If all three
            // are false, sid stays empty.
            if (DomainUser)
            {
                sid = domainUsersSID;
            }
            else if (LocalUser)
            {
                sid = localUsersSID;
            }
            else if (SelectedUser)
            {
                sid = selectedSID;
            }

            // A whitespace-only SID counts as missing, so the folder is never created without a
            // user or group to grant access to.
            if (string.IsNullOrEmpty(sid.Trim()))
            {
                _Log.Add(new LogRun() { Text = "No user/group supplied" });
                error = true;
            }
            else
            {
                string path = "";

                try
                {
                    // The returned path, not ProgramDataPath, is what gets written to the ini file
                    // below.
                    path = CertificationLoaderHelper.SetProgramData(
                        MinorFlavour, RunningMode, ProgramDataPath, new List<string>() { sid });
                    _Log.Add(new LogRun() { Text = "Program Data directory created successfully" });
                }
                catch (Exception ex)
                {
                    // The exception is caught and turned into a log entry plus the error flag, so
                    // a failure here does not stop the later summary or the UpdateLog call.
                    _Log.Add(new LogRun() { Text = "An error occurred whilst creating or setting permissions of the selected program data folder" });
                    _Log.Add(new LogLineBreak());
                    _Log.Add(new LogRun() { Text = ex.Message });
                    error = true;
                }

                _Log.Add(new LogLineBreak());
                _Log.Add(new LogLineBreak());

                if (!error)
                {
                    try
                    {
                        CertificationLoaderHelper.SetINI(path);
                        _Log.Add(new LogRun() { Text = "Program Data directory successfully written to c4install.ini" });
                    }
                    catch (Exception ex)
                    {
                        _Log.Add(new LogRun() { Text = "An error occurred whilst saving the program data folder to c4install.ini" });
                        _Log.Add(new LogLineBreak());
                        _Log.Add(new LogRun() { Text = ex.Message });
                        error = true;
                    }
                }
            }

            _Log.Add(new LogLineBreak());
            _Log.Add(new LogLineBreak());

            if (error)
            {
                _Log.Add(new LogRun()
                {
                    Text = "Completed with errors",
                    FontWeight = FontWeights.Bold,
                    Colour = Brushes.Red
                });
            }
            else
            {
                _Log.Add(new LogRun()
                {
                    Text = "Completed OK",
                    FontWeight = FontWeights.Bold,
                    Colour = Brushes.Green
                });
            }
            _Log.Add(new LogLineBreak());
            // The task's success mirrors the summary line. An exception in either step, or a
            // missing SID, marks it failed.
            programDatatask.Success = !error;
            RequestLogUpdate();
        }

        /// <summary>
        /// Access paths are updated only after the share has been created. If share creation fails,
        /// updateaccesstask is still added to _SetupLog with Success left at its default of false.
        /// </summary>
        public void DoServerSetup()
        {
            TaskItem createsharetask = new TaskItem("Create shared folder");
            TaskItem updateaccesstask = new TaskItem("Update any access paths");
            _SetupLog.Add(createsharetask);
            _SetupLog.Add(updateaccesstask);

            bool error = false;
            
            // The share is created for the minor flavour read from flavour.hash, which is the enum
            // default if that file was missing or invalid.
            SetupHelper.SetupHelperResult sharereply = SetupHelper.CreateShare(MinorFlavour);
            createsharetask.Success = sharereply.OK;
            if(!sharereply.OK)
            {
                error = true;
            }

            if (sharereply.OK)
            {
                SetupHelper.SetupHelperResult accessreply = SetupHelper.AlterAccessPaths();
                updateaccesstask.Success = accessreply.OK;
                if(!accessreply.OK)
                {
                    error = true;
                }
                // Logging is deferred until both replies are known, so the share and access
                // messages appear together, separated by a blank line.
                _Log.Add(new LogRun() { Text = sharereply.Message });
                _Log.Add(new LogLineBreak());
                _Log.Add(new LogLineBreak());
                _Log.Add(new LogRun() { Text = accessreply.Message });
            }
            else
            {
                _Log.Add(new LogRun() { Text = sharereply.Message });
            }

            _Log.Add(new LogLineBreak());
            _Log.Add(new LogLineBreak());

            if (error)
            {
                _Log.Add(new LogRun()
                {
                    Text = "Setup completed with errors",
                    FontWeight = FontWeights.Bold,
                    Colour = Brushes.Red
                });
            }
            else
            {
                _Log.Add(new LogRun()
                {
                    Text = "Setup completed OK",
                    FontWeight = FontWeights.Bold,
                    Colour = Brushes.Green
                });
            }
            RequestLogUpdate();
        }

        /// <summary>
        /// Client is declared first, so it is the value a new model's Mode holds before anything
        /// sets it.
        /// </summary>
        public enum eMode
        {
            Client, Server, ProgramData
        }

        /// <summary>
        /// Log entries are stored as descriptions rather than WPF elements, so a new Inline can be
        /// built each time the view rebuilds its text.
        /// </summary>
        private abstract class LogBase
        {
            public abstract Inline AsInline { get; }
        }

        private class LogRun : LogBase
        {
            public LogRun()
            {
                FontWeight = FontWeights.Normal;
            }

            public string Text { get; set; }
            public FontWeight FontWeight { get; set; }
            /// <summary>
            /// Records whether Colour was ever assigned. An uncoloured run then leaves Foreground
            /// unset and inherits it from its container. Assigning null still counts as set and
            /// gives the run a null Foreground.
            /// </summary>
            private bool ColourSET = false;
            private Brush _Colour;
            public Brush Colour
            {
                get
                {
                    return _Colour;
                }
                set
                {
                    _Colour = value;
                    ColourSET = true;
                }
            }

            /// <summary>
            /// For example, the summary runs set Colour, so they get an explicit Foreground, while
            /// plain message runs do not.
            /// </summary>
            public override Inline AsInline => ColourSET ?
                new Run(Text) { FontWeight = FontWeight, Foreground = Colour } : 
                new Run(Text) { FontWeight = FontWeight };
        }

        private class LogLineBreak : LogBase
        {
            public override Inline AsInline => new LineBreak();
        }


        /// <summary>
        /// One row in the setup task list. Success stays false until the routine that owns the task
        /// records its result.
        /// </summary>
        public class TaskItem
        {
            public TaskItem(string task)
            {
                Task = task;
            }
            public string Task { get; set; }
            public bool Success { get; set; }
        }
    }
}
