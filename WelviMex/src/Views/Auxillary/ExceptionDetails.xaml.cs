/*
 * Shows a WPF dialog for a caught exception and decides whether it should be shown, hidden or
 * logged. A constructor fills the headline and the details text from the exception. The caller
 * then sets the two state flags and calls LogError. LogError collapses Continue for those flags,
 * gathers debug text and lets FriendlyMessage swap known exception types for user-friendly text
 * and button layouts. It then sets HideError and writes the exception to the audit logs unless it
 * is informational. The button handlers record the user's choice in Result and close the window.
 */
using Garrora.Data;
using Const = Core.Const;
using System;
using System.Windows;
using Core.Exceptions;
using WelviMex.Views.Other_Views.Beta;
using Garrora.CertificateBuilder.Core.Network;


namespace WelviMex.Views.Auxillary
{
    /// <summary>
    /// UI for unhandled (caught) exceptions
    /// </summary>
    public partial class ExceptionDetails
    {
        /// <summary>
        /// Severity chosen by FriendlyMessage: Warning and Information switch the buttons to a
        /// single "Ok", and Fatal is the only level HideForm never hides.
        /// </summary>
        public enum eMessageType
        {
            /// <summary>
            /// Fatal Error
            /// </summary>
            Fatal = 0,
            /// <summary>
            /// Error
            /// </summary>
            Error = 1,
            /// <summary>
            /// Warning
            /// </summary>
            Warning = 2,
            /// <summary>
            /// Information
            /// </summary>
            Information = 3
        }

        /// <summary>
        /// Only the button handlers change Result, so closing the window any other way leaves
        /// NotSpecified.
        /// </summary>
        public enum eResult
        {
            NotSpecified = 0,
            Abort = 1,
            Ignore = 2
        }

        /// <summary>
        /// Indicates whether form was closed by the user clicking the exit button.  WARNING - can only be checked on return from showdialog.
        /// </summary>
        public eResult Result = eResult.NotSpecified;
        /// <summary>
        /// Read only inside LogError, so it must be set before LogError is called to take effect.
        /// </summary>
        public bool CurrentDomainUnhandledException = false;
        public bool CorruptedStateException = false;
        private bool LogErrorCalled = false;
        private Exception _ex;
        public bool HideError;
        /// <summary>
        /// Built up by LogError from the owner company's name and telephone and the current time.
        /// </summary>
        private string extraDebug = "";

        /// <summary>
        /// Filled in by FriendlyMessage and then applied to the dialog by LogError.
        /// </summary>
        private struct errorInfo
        {
            public string title;
            public string message;
            public eMessageType messageType;
            public bool allowContinue;
            public bool showDetailsButton;
            public bool showEmailButton;
        }

        /// <summary>
        /// Uses the exception's message as the headline and its stack trace as the details.
        /// </summary>
        public ExceptionDetails(Exception ex)
        {
            _ex = ex;
            InitializeComponent();
            lbMessage.Text = ex.Message;
            lbMessage.ToolTip = ex.Message;
            tbException.Text = ex.StackTrace;
        }

        /// <summary>
        /// Uses the caller's message as the headline; the details hold the exception message, then
        /// a CRLF, then the stack trace.
        /// </summary>
        public ExceptionDetails(string message, Exception ex)
        {
            _ex = ex;
            InitializeComponent();
            lbMessage.Text = message;
            lbMessage.ToolTip = message;
            tbException.Text = ex.Message + "\r\n" + ex.StackTrace;
        }


        public void LogError()
        {
            LogErrorCalled = true;

            // Unhandled or corrupted-state exceptions get no Continue button, though a friendly
            // message below sets its visibility again.
            if (CurrentDomainUnhandledException || CorruptedStateException)
            {
                btnContinue.Visibility = Visibility.Collapsed;
            }

            // gather debug info
            try
            {
                // Any failure while reading company details is swallowed, so debug gathering
                // cannot stop the error dialog.
                TOwnerCompany c = new TOwnerCompany();

                extraDebug = extraDebug + "Company: " + c.CompanyName + "\r\n";
                extraDebug = extraDebug + "Telephone: " + c.MainAddress.Telephone;
                extraDebug = extraDebug + "Timestamp:" + DateTime.Now.ToString();

            }
            catch
            {

            }

            // try and convert exception into something more friendly for end user
            errorInfo ei = new errorInfo();

            // FriendlyMessage writes the defaults (Error, continue allowed) into ei even when it
            // returns false, so the hide and audit steps below still see Error for unrecognised
            // exceptions.
            if (FriendlyMessage(_ex, ref ei))
            {
                // display friendly message
                if (ei.allowContinue)
                {
                    btnContinue.Visibility = Visibility.Visible;
                }
                else
                {
                    btnContinue.Visibility = Visibility.Collapsed;
                }
                // Fatal and Error keep the default two-button layout.
                if (ei.messageType == eMessageType.Warning)
                {
                    ConfigureAsWarningMessage();
                }
                else if (ei.messageType == eMessageType.Information)
                {
                    ConfigureAsInfoMessage();
                }
                if (!string.IsNullOrEmpty(ei.message))
                {
                    tbException.Text = ei.message;
                }
                if (!string.IsNullOrEmpty(ei.title))
                {
                    lbMessage.Text = ei.title;
                    lbMessage.ToolTip = ei.title;
                }
            }


            // A hidden HideableException skips HideForm, so it does not count toward the session's
            // exception limit.
            if (_ex != null && _ex is HideableException && ((HideableException)_ex).Hidden)
            {
                HideError = true;
            }
            else
            {
                // HideForm returns false for Fatal, so a fatal error is always shown.
                HideError = HideForm(ei.messageType);
            }

            // write exception to audit log

            if (ei.messageType != eMessageType.Information)
            {
                // A failure in the local audit write is swallowed, but RemoteWrite sits outside
                // the try, so its exceptions reach the caller. Information messages, such as
                // missing rights, are not audited.
                try
                {
                    TAudit.Write(Garrora.TConst.eAuditLevel.Error, Garrora.TConst.AuditType.General, _ex.ToString());

                }
                catch
                {

                }

                TAudit.RemoteWrite(_ex);
            }



        }


        /// <summary>
        /// Matches exact runtime types, so subclasses of the listed exceptions are not recognised.
        /// The checks are separate ifs, so a later match overwrites an earlier one, and the
        /// out-of-memory case is checked last.
        /// </summary>
        private bool FriendlyMessage(Exception ex, ref errorInfo ei)
        {
            bool gotFriendlyMessage = false;

            ei.messageType = eMessageType.Error;
            ei.allowContinue = true;
            ei.showDetailsButton = true;
            ei.showEmailButton = true;



            // if no rights to access function, don't display call stack
            if (ex.GetType() == typeof(NoRights))
            {
                NoRights nr = (NoRights)ex;
                ei.title = "No permissions";
                if (String.IsNullOrEmpty(nr.Message))
                {
                    ei.message = "Sorry, you do not have permission to do that.  Please contact your administrator.";
                }
                else
                {
                    ei.message = nr.Message;
                }
                ei.messageType = eMessageType.Information;
                gotFriendlyMessage = true;
            }

            // if you have to use SQL Server
            if (ex.GetType() == typeof(DbException) && ((DbException)ex).Error == Core.Db.Errors.ForSQLServerOnly)
            {

                ei.title = "Too complex for Access";
                ei.message = "Garrora Certification is currently running using an Access database, and the operation you have selected is too complex for use in Access.\n\nUpgrading your Garrora database to SQL Server will allow you to run this option.";
                ei.messageType = eMessageType.Information;
                gotFriendlyMessage = true;
            }

            // if lock error
            if (ex.GetType() == typeof(GarroraLockException))
            {

                ei.message = "A lock error has occured.  You have tried to save something which has been modified by someone else in the meanwhile";
                ei.title = "Lock error";
                ei.messageType = eMessageType.Warning;
                gotFriendlyMessage = true;
            }

            bool isOutOfMemoryException = false;
            isOutOfMemoryException = (ex.GetType() == typeof(OutOfMemoryException));
            if (!isOutOfMemoryException)
            {
                // An ArgumentException saying "Parameter is not valid." whose stack trace starts
                // in System.Drawing.Graphics is treated as out of memory too.
                if (ex.GetType() == typeof(ArgumentException) && ex.Message.Contains("Parameter is not valid.") && ex.StackTrace.StartsWith("   at System.Drawing.Graphics"))
                {
                    isOutOfMemoryException = true;
                }
            }

            // if out of memory
            if (isOutOfMemoryException)
            {

                ei.messageType = eMessageType.Fatal;
                ei.message = "Garrora Certification has run out of memory on this computer.  Please restart.";
                ei.title = "Out of Memory Error";
                // Turning off allowContinue makes LogError collapse Continue, leaving only Exit.
                ei.allowContinue = false;
                gotFriendlyMessage = true;
            }


            return gotFriendlyMessage;
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps Exit's layout space, so the remaining button does not
        /// shift.
        /// </summary>
        private void ConfigureAsWarningMessage()
        {
            btnContinue.Content = "Ok";
            btnExit.Visibility = Visibility.Hidden;

        }

        private void ConfigureAsInfoMessage()
        {
            this.Title = "Information";
            btnContinue.Content = "Ok";
            btnExit.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// Non-fatal calls raise the session exception count by one, even when
        /// HIDE_ALL_EXCEPTION_ERRORS already hides them. With ONLY_SHOW_X_NO_OF_EXCEPTIONS at 3,
        /// counts 1 to 3 are shown and count 4 onward are hidden. A negative limit turns off the
        /// count check.
        /// </summary>
        public bool HideForm(eMessageType messageType)
        {
            bool hide = false;

            if (messageType != eMessageType.Fatal)
            {
                hide = Const.HIDE_ALL_EXCEPTION_ERRORS;

                Const.EXCEPTION_COUNT_FOR_CURRENT_SESSION += 1;

                if (Const.ONLY_SHOW_X_NO_OF_EXCEPTIONS >= 0 && Const.EXCEPTION_COUNT_FOR_CURRENT_SESSION > Const.ONLY_SHOW_X_NO_OF_EXCEPTIONS)
                {
                    hide = true;
                }
            }
            else
            {
                hide = false;
            }


            return hide;
        }

        #region Event Handlers

        /// <summary>
        /// Copies the headline, a blank line, then the details text, which matches the text the
        /// feedback form receives.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // copy to clip board
            Clipboard.SetDataObject(lbMessage.Text + System.Environment.NewLine + System.Environment.NewLine + tbException.Text);
            MessageBox.Show("Exception details copied to clipboard", "Copy to Clipboard", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Abort tells the caller the user chose to exit.
            Result = eResult.Abort;
            this.Close();
        }

        private void btnContinue_Click(Object sender, RoutedEventArgs e)
        {
            // Ignore tells the caller the user chose to carry on.
            Result = eResult.Ignore;
            this.Close();
        }

        private void btnShowDetails_Click(object sender, RoutedEventArgs e)
        {
            // Shows the call stack panel and enlarges the window to 500 so it fits.
            btnShowDetails.Visibility = Visibility.Hidden;
            spCallstack.Visibility = Visibility.Visible;
            this.Height = 500;
        }

        private void btnBetaFeedback_Click(object sender, RoutedEventArgs e)
        {
            // load feedback form
            BetaFeedback bf = new BetaFeedback(new BetaFeedbackModel()
            {
                Description = lbMessage.Text + System.Environment.NewLine + System.Environment.NewLine + tbException.Text,
                Summary = "Exception in Cert Software"
            });
            // The feedback form is opened without blocking, so this dialog can close straight away
            // and report Ignore.
            bf.Show();
            Result = eResult.Ignore;
            this.Close();
        }

        #endregion


    }
}
