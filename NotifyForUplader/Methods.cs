/*
 * Provides two helpers: one returns the running assembly's version as text, the other loads a
 * file's associated icon and returns null instead of throwing.
 */
using System;
using System.Reflection;
using System.Drawing;

namespace NotifyForUplader
{
    public class Methods
    {
        public static string AssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static Icon IconFromFilePath(string filePath)
        {
            Icon l_rReturn = null;
            try
            {
                l_rReturn = System.Drawing.Icon.ExtractAssociatedIcon(filePath);
            }
            catch { }
            return l_rReturn;
        }
    }
}
