/*
 * Writes a fixed greeting line to the console from one static method, using none of the licensing
 * types or state.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Management;    // Needs a reference to 'System.Management.dll'


namespace Core.Licensing
{
    public class Greeter
    {
        public static void test1()
        {
            Console.WriteLine("Hello world");
        }
    }
}
