/*
 * Keeps at most one open instance per registered window type. A type is registered with an empty
 * slot. ShowOrCreate builds the window by reflection on first use and stores it with its close
 * callback; on later calls it just shows and activates the existing window. When that window
 * closes, its handler runs the callback and empties the slot, so the type can be created again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace WelviMex
{
    public class AuxillaryWindowManager
    {
        /// <summary>
        /// A null value means the type is registered but has no open window; ShowOrCreate ignores
        /// types that were never registered.
        /// </summary>
        Dictionary<Type, WindowPackage> Registeredwindows = new Dictionary<Type, WindowPackage>();

        public class WindowPackage
        {
            public Window Window { get; set; }
            public Action CloaseAction { get; set; }

            public object[] ConstructionParameters { get; set; } = null;

            public void ShowWindow()
            {
                if (Window != null)
                {
                    Window.Show();
                    Window.Activate();
                }
            }

        }

        public void RegisterWindow(Type window)
        {
            if (!Registeredwindows.ContainsKey(window))
            {
                Registeredwindows.Add(window, null);
            }
        }

        public void ShowOrCreate(Type windowType, Action CloseAction, params object[] constructionParams)
        {
            if (Registeredwindows.ContainsKey(windowType))
            {


                var returned = Registeredwindows[windowType];
                if (returned == null)
                {
                    returned = new WindowPackage() { CloaseAction = CloseAction };

                    // Through params, a call like ShowOrCreate(type, action) yields an empty
                    // array, not null, so the parameterless branch runs only when null is passed
                    // explicitly; Activator.CreateInstance throws if no constructor matches the
                    // arguments.
                    if (constructionParams != null)
                    {
                        returned.Window = (Window)Activator.CreateInstance(windowType, constructionParams);
                    }
                    else
                    {
                        returned.Window = (Window)Activator.CreateInstance(windowType);
                    }
                    // The Closed handler clears the entry, so the next call creates a fresh
                    // window.
                    returned.Window.Closed += Window_Closed;
                }

                returned.ShowWindow();
                Registeredwindows[windowType] = returned;

            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (sender is Window win)
            {
                if (Registeredwindows.ContainsKey(win.GetType()))
                {
                    var packageToRemove = Registeredwindows[win.GetType()];
                    packageToRemove.CloaseAction?.Invoke();
                    packageToRemove.Window = null;
                    Registeredwindows[win.GetType()] = null;

                }
            }
        }
    }
}
