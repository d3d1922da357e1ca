/*
 * Wraps three exports of a native auto-update library and uses them to decide whether a newer
 * version exists. CheckVersionCode first registers the project identifier and current version with
 * the library, then requests the latest version into a preallocated buffer, and finally compares
 * the two dotted version strings segment by segment. The two setters are called before the
 * request, which takes no identifier or version of its own.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NotifyForUplader
{
    public class AutoUploader
    {
        /// <summary>
        /// Resolved by the platform's DLL search at the first call to any import below; a load
        /// failure throws, which CheckVersionCode catches.
        /// </summary>
        private const string OMLET_AutoUpdater = @"OMLET.AutoUpdater.dll";

        [DllImport(OMLET_AutoUpdater, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetProjectIdentifier([MarshalAs(UnmanagedType.LPWStr)] string inString, int inStringLength);

        [DllImport(OMLET_AutoUpdater, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetProjectVersionCode([MarshalAs(UnmanagedType.LPWStr)] string inString, int inStringLength);

        [DllImport(OMLET_AutoUpdater, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCurrentVersionRequest([MarshalAs(UnmanagedType.LPWStr)] ref string outVersionCode, ref int ioVersionCodeLength);
        
        /// <summary>
        /// Returns true only when the library's version is strictly higher; any exception, such as
        /// a non-numeric segment, yields false. App_New_Version is set whenever the request returns
        /// 200, even when the result is false.
        /// </summary>
        public static bool CheckVersionCode(string l_pProjectIdentifier, string l_pProjectVersionCode, ref string App_New_Version)
        {
            bool l_bReturn = false;
            try
            {
                // The buffer is 1024 NUL characters, and its capacity is passed along with it.
                int l_ioVersionCodeLength = 1024;
                string l_pVersionCode = new String('\0', l_ioVersionCodeLength);
                SetProjectIdentifier(l_pProjectIdentifier, l_pProjectIdentifier.Length);
                SetProjectVersionCode(l_pProjectVersionCode, l_pProjectVersionCode.Length);
                int l_eRV = GetCurrentVersionRequest(ref l_pVersionCode, ref l_ioVersionCodeLength);
                if (l_eRV == 200)
                {
                    string[] l_aProjectVersionCode = l_pProjectVersionCode.Split('.');

                    App_New_Version = l_pVersionCode;
                    string[] l_aVersionCode = l_pVersionCode.Split('.');
                    // Missing segments count as zero, so 1.2 and 1.2.0 compare equal, and the
                    // first differing segment decides. For example, with current 1.2.9 and remote
                    // 1.3, index 1 gives 3 > 2, so the result is true.
                    for (int i = 0; i < Math.Max(l_aProjectVersionCode.Length, l_aVersionCode.Length); i++)
                    {
                        int l_iProjectVersionCode = i < l_aProjectVersionCode.Length ? Convert.ToInt32(l_aProjectVersionCode[i]) : 0;
                        int l_iVersionCode = i < l_aVersionCode.Length ? Convert.ToInt32(l_aVersionCode[i]) : 0;
                        if (l_iVersionCode != l_iProjectVersionCode)
                        {
                            l_bReturn = l_iVersionCode > l_iProjectVersionCode;
                            break;
                        }
                    }
                }
            }
            catch { }
            return l_bReturn;
        }

    }
}
