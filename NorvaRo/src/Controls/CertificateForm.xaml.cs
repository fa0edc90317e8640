/*
 * Stores an action together with a readable description of it. Both values are set once by the
 * constructor, because their setters are private, and the class only holds them without running
 * the action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Timers;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.ControlLibrary;
using System.Windows.Threading;
using Garrora.CertificateBuilder.Core.Controls;

namespace NorvaRo.Controls
{
    /// <summary>
    /// Pairs an action with a readable description.
    /// </summary>
    public class KeyMapping
    {

        public Action Action { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// Both arguments are stored as given, with no null check, so either property may end up
        /// null.
        /// </summary>
        public KeyMapping(Action action, string Descritption)
        {
            this.Action = action;
            this.Description = Descritption;
        }
    }
}
