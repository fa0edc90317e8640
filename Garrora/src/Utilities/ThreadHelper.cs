/*
 * Lets code on any thread set properties or call public methods on a Windows Forms control by
 * name. The Invoke methods check InvokeRequired and, when called from another thread, marshal a
 * call to themselves through a private delegate with the same arguments, so the reflection work
 * runs on the control's UI thread. SetValue, GetValue, GetProperty and GetObject walk dotted
 * property paths with TypeDescriptor, and Invoke passes dotted names to SetValue. Most failures
 * are written to the console and swallowed, and null is returned where a result was expected.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Garrora.Utilities
{
    public static class ThreadHelper
    {
        /////////////////////////////////////////////////////////////////////////////
        // Thread Safe Setting
        /////////////////////////////////////////////////////////////////////////////

        public static void SetValue(object obj, string property, object value)
        {
            // "Font.Size" splits into Font and Size: every part but the last is walked, and the
            // last is set on the object reached. A name with no dot gives last 0, so obj itself is
            // the target.
            string[] parts = property.Split('.');
            int last = parts.Length - 1;
            try
            {
                for (int i = 0; i < last; i++)
                {
                    obj = TypeDescriptor.GetProperties(obj)[parts[i]].GetValue(obj);
                }
                // An unknown name makes the descriptor lookup return null and the call throw
                // NullReferenceException, which the catch writes to the console, so the set is
                // silently skipped.
                TypeDescriptor.GetProperties(obj)[parts[last]].SetValue(obj, value);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Walks the path like SetValue but reads the final property. It returns null on any
        /// failure, which cannot be told apart from a property whose value is null.
        /// </summary>
        public static object GetValue(object obj, string property)
        {
            string[] parts = property.Split('.');
            object o = null;
            int last = parts.Length - 1;
            try
            {
                for (int i = 0; i < last; i++)
                {
                    obj = TypeDescriptor.GetProperties(obj)[parts[i]].GetValue(obj);
                }
                o = TypeDescriptor.GetProperties(obj)[parts[last]].GetValue(obj);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return o;
        }

        /// <summary>
        /// Returns the descriptor for the final segment but not the object that owns it; GetObject
        /// with the same path returns that owner for use with the descriptor's GetValue or
        /// SetValue.
        /// </summary>
        public static PropertyDescriptor GetProperty(object obj, string property)
        {
            string[] parts = property.Split('.');
            PropertyDescriptor pd = null;
            int last = parts.Length - 1;
            try
            {
                for (int i = 0; i < last; i++)
                {
                    obj = TypeDescriptor.GetProperties(obj)[parts[i]].GetValue(obj);
                }
                pd = TypeDescriptor.GetProperties(obj)[parts[last]];
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return pd;
        }

        /// <summary>
        /// Returns the owner of the final segment without reading the segment itself: "Font.Size"
        /// gives the Font object, and a name with no dot returns obj unchanged.
        /// </summary>
        public static object GetObject(object obj, string property)
        {
            string[] parts = property.Split('.');
            object o = null;
            int last = parts.Length - 1;
            try
            {
                for (int i = 0; i < last; i++)
                {
                    obj = TypeDescriptor.GetProperties(obj)[parts[i]].GetValue(obj);
                }
                o = obj;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return o;
        }

        /////////////////////////////////////////////////////////////////////////////
        // Delegate for handling inter-thread calls for Set
        /////////////////////////////////////////////////////////////////////////////
        private delegate void InvokeHandler(Control control, string property, object value, bool useBeginInvoke);

        /////////////////////////////////////////////////////////////////////////////
        // Invoke Value
        /////////////////////////////////////////////////////////////////////////////
        public static void Invoke(Control control, string property, object value, bool useBeginInvoke = false)
        {
            // From another thread, this re-enters the method on the control's UI thread.
            // BeginInvoke queues the call and returns at once, while Invoke waits for it to
            // finish. Exceptions from the marshalled call, such as a control whose handle does not
            // exist yet, are written to the console.
            if (control.InvokeRequired)
            {
                try
                {
                    if (useBeginInvoke)
                    {
                        control.BeginInvoke(new InvokeHandler(Invoke), new object[] { control, property, value, useBeginInvoke });
                    }
                    else
                    {
                        control.Invoke(new InvokeHandler(Invoke), new object[] { control, property, value, useBeginInvoke });
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                // A dot after the first character sends the name to the TypeDescriptor path walk.
                // A name that starts with a dot goes to plain reflection, which finds no property
                // and does nothing.
                if (property.IndexOf(".") > 0)
                {
                    SetValue(control, property, value);
                    return;
                }
                // An unknown name is ignored, and a setter that throws is swallowed as
                // TargetInvocationException. A value of the wrong type raises ArgumentException,
                // which is not caught.
                PropertyInfo p = control.GetType().GetProperty(property);
                if (p != null)
                {
                    try
                    {
                        p.SetValue(control, value, null);
                    }
                    catch (TargetInvocationException)
                    {
                    }
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////////
        // Delegate for handling inter-thread calls for methods
        /////////////////////////////////////////////////////////////////////////////
        private delegate void InvokeMethodHandler(Control control, string Method);

        private delegate object InvokeMethodWithReturnHandler(Control control, string Method);

        public static void InvokeMethod(Control control, string Method)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new InvokeMethodHandler(InvokeMethod), new object[] { control, Method });
            }
            else
            {
                var theMembers = control.GetType().GetMethods().ToList<MethodInfo>();

                // GetMethod would throw AmbiguousMatchException for an overloaded name, so when
                // two or more public methods share the name, the code instead calls, with no
                // arguments, the first public method of any name that carries the
                // Data.X.XNavigatorRefreshMethod attribute. If none carries it, nothing is called.
                if (theMembers.FindAll(o => o.Name == Method).Count > 1)
                {
                    foreach (var theMember in theMembers)
                    {
                        var xNavigatorRefreshMethod = theMember.GetCustomAttributes(typeof(Data.X.XNavigatorRefreshMethod), true);
                        if (xNavigatorRefreshMethod.Length > 0)
                        {
                            theMember.Invoke(control, null);
                            break;
                        }
                    }
                }
                else
                {
                    // No match makes the call a no-op. The method gets no arguments, so one that
                    // needs parameters throws TargetParameterCountException.
                    MethodInfo p = control.GetType().GetMethod(Method);
                    if (p != null)
                    {
                        p.Invoke(control, null);
                    }
                }
            }
        }

        public static object InvokeMethodWithReturn(Control control, string Method)
        {
            if (control.InvokeRequired)
            {
                // Invoke blocks and hands back the method's result from the UI thread; exceptions
                // thrown by the method are not caught here and reach the caller.
                return control.Invoke(new InvokeMethodWithReturnHandler(InvokeMethodWithReturn), new object[] { control, Method });
            }
            else
            {
                MethodInfo p = control.GetType().GetMethod(Method);
                if (p != null)
                {
                    // A void method yields null, the same as a name that was not found.
                    return p.Invoke(control, null);
                }
            }
            return null;
        }

        /////////////////////////////////////////////////////////////////////////////
        // Delegate for handling inter-thread calls for Set Parameterised Methods
        /////////////////////////////////////////////////////////////////////////////
        private delegate void InvokeParameterisedMethodHandler(Control control, string Method, object[] paramObjects);

        private delegate object InvokeParameterisedMethodWithReturnHandler(Control control, string Method, object[] paramObjects);

        public static void InvokeParameterisedMethod(Control control, string Method, object[] paramObjects)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new InvokeParameterisedMethodHandler(InvokeParameterisedMethod), new object[] { control, Method, paramObjects });
            }
            else
            {
                // Looked up by name only, so an overloaded name throws AmbiguousMatchException;
                // paramObjects must match the parameters in count and type.
                MethodInfo p = control.GetType().GetMethod(Method);
                if (p != null)
                {
                    try
                    {
                        p.Invoke(control, paramObjects);
                    }
                    catch (TargetInvocationException e)
                    {
                        // An exception inside the called method is written to the console without
                        // a newline, and the caller is not told.
                        Console.Write(e.ToString());
                    }
                }
            }
        }

        public static object InvokeParameterisedMethodWithReturn(Control control, string Method, object[] paramObjects)
        {
            if (control.InvokeRequired)
            {
                return control.Invoke(new InvokeParameterisedMethodWithReturnHandler(InvokeParameterisedMethodWithReturn), new object[] { control, Method, paramObjects });
            }
            else
            {
                MethodInfo p = control.GetType().GetMethod(Method);
                if (p != null)
                {
                    try
                    {
                        return p.Invoke(control, paramObjects);
                    }
                    catch (TargetInvocationException e)
                    {
                        Console.Write(e.ToString());
                    }
                }
            }
            // Null when the method was not found, returned nothing, or threw.
            return null;
        }
    }
}
