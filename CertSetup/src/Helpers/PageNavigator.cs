/*
 * Drives the setup wizard's page order for client, server and ProgramData modes, with the mode and
 * starting page taken from the command line. The current page is held as an enum plus an Index
 * into the mode's ordered list. NavigateForward and NavigateBack step through that list in client
 * and server mode, and use a switch for pages outside it. Page objects are built on first request
 * and cached, so each page keeps its state across back-and-forth moves. The wizard model supplies
 * the mode and is handed to every page.
 */
using Setup.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Controls;

namespace Setup.Helpers
{
    public class PageNavigator
    {
        public enum ePage
        {
            First,
            Client,
            Server,
            Finish,
            ProgramData1,
            ProgramData2,
            ServerNetBroadcast
        }

        /// <summary>
        /// Server-mode order after the Server page. Index points into this list, so Index 0 is
        /// ProgramData2 and the last entry, Index 2, is ServerNetBroadcast.
        /// </summary>
        List<ePage> _ServerPages = null;
        private List<ePage> ServerPageNavigation
        {
            get
            {
                if (_ServerPages == null)
                {
                    _ServerPages = new List<ePage> { ePage.ProgramData2, ePage.Finish, ePage.ServerNetBroadcast };
                }
                return _ServerPages;
            }
        }

        /// <summary>
        /// Client-mode order: Index 0 is the Client page, reached from First, and Index 1 is
        /// Finish, the last page.
        /// </summary>
        List<ePage> _ClientPages = null;
        private List<ePage> ClientPageNavigation
        {
            get
            {
                if (_ClientPages == null)
                {
                    _ClientPages = new List<ePage> { ePage.Client, ePage.Finish };
                }
                return _ClientPages;
            }
        }


        /// <summary>
        /// The three force flags are set only in the constructor, from the first command-line
        /// argument or a PROGRAMDATA argument.
        /// </summary>
        public bool forceClient = false;
        public bool forceServer = false;
        public bool forceProgramData = false;
        SetupWizardModel _setupWizard;
        public ePage CurrentPageEnum = ePage.First;
        /// <summary>
        /// Position in the current mode's list. It stays 0 on First and Server, which lie outside
        /// the lists, so the first forward step from ProgramData2 in server mode lands on Index 1,
        /// Finish.
        /// </summary>
        private int Index = 0;

        public PageNavigator(SetupWizardModel setupWizard)
        {
            _setupWizard = setupWizard;
            // args[0] is the program path, so the mode word is read from args[1]. It is compared
            // after upper-casing and trimming, so " client " matches CLIENT.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1 && args[1].ToUpper().Trim() == "CLIENT")
            {
                _setupWizard.Mode = SetupWizardModel.eMode.Client;
                forceClient = true;
                CurrentPageEnum = ePage.Client;
            }
            else if (args.Length > 1 && args[1].ToUpper().Trim() == "SERVER")
            {
                _setupWizard.Mode = SetupWizardModel.eMode.Server;
                forceServer = true;
                // Starts at ProgramData2 with Index 0, the head of the server list, skipping First
                // and Server. A CLIENT start likewise sits at Index 0 of the client list.
                CurrentPageEnum = ePage.ProgramData2;
            }
            else if (args.Length > 1)
            {
                // This scan covers every argument, args[0] included, and Contains is
                // case-sensitive, so only upper-case PROGRAMDATA matches. With no match, the
                // model's mode and the First page are left as they were.
                if (args.ToList().Exists(o => o.Contains("PROGRAMDATA")))
                {
                    _setupWizard.Mode = SetupWizardModel.eMode.ProgramData;
                    forceProgramData = true;
                    CurrentPageEnum = ePage.ProgramData2;
                }
            }
        }

        Page _FirstPage = null;
        Page _ClientPage = null;
        Page _ServerPage = null;
        Page _FinishPage = null;
        Page _ProgramDataPage1 = null;
        Page _ProgramDataPage2 = null;
        Page _ServerNetBroadcast = null;

        public Page CurrentPage
        {
            get { return EnumToPage(CurrentPageEnum); }
        }

        /// <summary>
        /// Server and client modes answer by Index, 2 or 1 respectively. Any other mode answers by
        /// whether Finish is shown, since its switch path ends there.
        /// </summary>
        public bool IsLastPage()
        {
            if (_setupWizard.Mode == SetupWizardModel.eMode.Server)
            {
                return Index == ServerPageNavigation.Count - 1;
            }
            else if (_setupWizard.Mode == SetupWizardModel.eMode.Client)
            {

                return Index == ClientPageNavigation.Count - 1;
            }
            else
            {
                return CurrentPageEnum == ePage.Finish;
            }
        }

        /// <summary>
        /// Each page is built once with the wizard model and cached in its field, so later requests
        /// return the same instance with its entries intact. Values without a case, First among
        /// them, fall to the default and yield the First page.
        /// </summary>
        Page EnumToPage(ePage p)
        {
            switch (p)
            {
                default:
                    {
                        if (_FirstPage == null)
                            _FirstPage = new First(_setupWizard);
                        return _FirstPage;
                    }
                case ePage.Client:
                    {

                        if (_ClientPage == null)
                        {
                            // The handler is attached only when the Client page is created, so
                            // caching keeps it from being subscribed twice.
                            _ClientPage = new Client(_setupWizard);
                            ((Client)_ClientPage).OnServerConfigReceived += PageNavigator_OnServerConfigReceived;
                        }
                        return _ClientPage;

                    }
                case ePage.Server:
                    {
                        if (_ServerPage == null)
                            _ServerPage = new Server(_setupWizard);
                        return _ServerPage;
                    }

                case ePage.ServerNetBroadcast:
                    {
                        if (_ServerNetBroadcast == null)
                            _ServerNetBroadcast = new ServerNetBroadcast(_setupWizard);
                        return _ServerNetBroadcast;
                    }
                case ePage.Finish:
                    {
                        if (_FinishPage == null)
                            _FinishPage = new Finish(_setupWizard);
                        return _FinishPage;
                    }
                case ePage.ProgramData1:
                    {
                        if (_ProgramDataPage1 == null)
                            _ProgramDataPage1 = new ProgramData1(_setupWizard);
                        return _ProgramDataPage1;
                    }
                case ePage.ProgramData2:
                    {
                        if (_ProgramDataPage2 == null)
                            _ProgramDataPage2 = new ProgramData2(_setupWizard);
                        return _ProgramDataPage2;
                    }
            }
        }

        /// <summary>
        /// Called when the Client page reports its server configuration lookup. On success it
        /// advances through the wizard model and shows whatever page this navigator then holds; on
        /// failure the page stays.
        /// </summary>
        private void PageNavigator_OnServerConfigReceived(bool wasFound)
        {
            if (wasFound)
            {
                _setupWizard.NavigateForward();
                _setupWizard.MainWindowNavigate(_setupWizard.Navigator.CurrentPage);
            }
        }

        /// <summary>
        /// In server and client modes Index stops at the last entry, so extra calls keep returning
        /// the last page. The First and Server pages lie before the lists and go by the switch.
        /// </summary>
        public Page NavigateForward()
        {
            // First and Server are excluded because they are not in the server list, so from them
            // the switch takes over. For example, Server goes to ProgramData2 by the switch, then
            // Index 0 to 1 gives Finish and 1 to 2 gives ServerNetBroadcast.
            if (_setupWizard.Mode == SetupWizardModel.eMode.Server && CurrentPageEnum != ePage.First && CurrentPageEnum != ePage.Server)
            {
                if (Index + 1 < ServerPageNavigation.Count)
                {
                    Index += 1;
                }
                else
                {
                    // Reached when Index is already at the end. Clamping keeps the list access in
                    // range, so repeated calls stay on the last page.
                    Index = ServerPageNavigation.Count - 1;
                }
                CurrentPageEnum = ServerPageNavigation[Index];
                return CurrentPage;
            }
            else if (_setupWizard.Mode == SetupWizardModel.eMode.Client && CurrentPageEnum != ePage.First)
            {

                if (Index + 1 < ClientPageNavigation.Count)
                {
                    Index += 1;
                }
                else
                {
                    Index = ClientPageNavigation.Count - 1;
                }
                CurrentPageEnum = ClientPageNavigation[Index];
                return CurrentPage;
            }
            else
            {
                // The next page depends on the page now shown, and a page with no case here stays
                // where it is. Each page this leads to is at Index 0 of its mode's list.
                switch (CurrentPageEnum)
                {
                    case ePage.First:
                        {
                            // IsClient is checked before IsServer, so if both hold, the Client
                            // page wins. If neither holds, the next page is ProgramData2.
                            if (_setupWizard.IsClient)
                                CurrentPageEnum = ePage.Client;
                            else if (_setupWizard.IsServer)
                                CurrentPageEnum = ePage.Server;
                            else
                                CurrentPageEnum = ePage.ProgramData2;
                            break;
                        }
                    case ePage.ProgramData1:
                        {
                            CurrentPageEnum = ePage.ProgramData2;
                            break;
                        }
                    case ePage.Server:
                        {
                            CurrentPageEnum = ePage.ProgramData2;
                            break;
                        }
                    case ePage.Client:
                    case ePage.ProgramData2:
                        {
                            CurrentPageEnum = ePage.Finish;
                            break;
                        }
                }
                return EnumToPage(CurrentPageEnum);
            }
        }
        /// <summary>
        /// Retraces NavigateForward: along the mode's list while Index is above 0, and from the
        /// start of a list, or in shared-data mode, back through the switch to the First page.
        /// </summary>
        public Page NavigateBack()
        {
            // Index 0 falls through to the switch. Server mode at ProgramData2 then steps back to
            // Server, and client mode at Client steps back to First.
            if (Index > 0 && _setupWizard.Mode == SetupWizardModel.eMode.Server)
            {
                Index -= 1;
                CurrentPageEnum = ServerPageNavigation[Index];
                return CurrentPage;
            }
            else if (Index > 0 && _setupWizard.Mode == SetupWizardModel.eMode.Client)
            {
                Index -= 1;
                CurrentPageEnum = ClientPageNavigation[Index];
                return CurrentPage;
            }
            else
            {
                // Pages with no case here, First and ServerNetBroadcast, stay where they are.
                switch (CurrentPageEnum)
                {
                    case ePage.Finish:
                        {
                            CurrentPageEnum = ePage.ProgramData2;
                            break;
                        }
                    case ePage.ProgramData2:
                        {
                            // When IsServer is false, as it was when First led forward to
                            // ProgramData2, the step returns to First.
                            if (_setupWizard.IsServer)
                                CurrentPageEnum = ePage.Server;
                            else
                                CurrentPageEnum = ePage.First;
                            break;
                        }
                    case ePage.Client:
                    case ePage.Server:
                    case ePage.ProgramData1:
                        {
                            CurrentPageEnum = ePage.First;
                            break;
                        }
                }
                return EnumToPage(CurrentPageEnum);
            }
        }
    }
}
