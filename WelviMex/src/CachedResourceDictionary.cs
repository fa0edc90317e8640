/*
 * A ResourceDictionary subclass that adds nothing beyond an empty public constructor.
 */
using System.CodeDom.Compiler;
using System.Resources;
using System.Windows;

namespace WelviMex
{
    public class CachedResourceDictionary : ResourceDictionary
    {
        public CachedResourceDictionary()
        {
        }
    }
}
