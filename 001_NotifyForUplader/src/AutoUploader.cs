using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NotifyForUplader
{
    public class AutoUploader
    {
        private const string OMLET_AutoUpdater = @"OMLET.AutoUpdater.dll";

        [DllImport(OMLET_AutoUpdater, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetProjectIdentifier([MarshalAs(UnmanagedType.LPWStr)] string inString, int inStringLength);

        [DllImport(OMLET_AutoUpdater, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetProjectVersionCode([MarshalAs(UnmanagedType.LPWStr)] string inString, int inStringLength);

        [DllImport(OMLET_AutoUpdater, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCurrentVersionRequest([MarshalAs(UnmanagedType.LPWStr)] ref string outVersionCode, ref int ioVersionCodeLength);
        
        public static bool CheckVersionCode(string l_pProjectIdentifier, string l_pProjectVersionCode, ref string App_New_Version)
        {
            bool l_bReturn = false;
            try
            {
                int l_ioVersionCodeLength = 1024;
                string l_pVersionCode = new String('\0', l_ioVersionCodeLength);
                SetProjectIdentifier(l_pProjectIdentifier, l_pProjectIdentifier.Length);
                SetProjectVersionCode(l_pProjectVersionCode, l_pProjectVersionCode.Length);
                int l_eRV = GetCurrentVersionRequest(ref l_pVersionCode, ref l_ioVersionCodeLength);
                if (l_eRV == 200)
                {
                    int l_iProjectVersionCode = Convert.ToInt32(l_pProjectVersionCode.Replace(".", ""));

                    App_New_Version = l_pVersionCode;
                    int l_iVersionCode = Convert.ToInt32(l_pVersionCode.Replace(".", ""));
                    if (l_iVersionCode > l_iProjectVersionCode)
                    {
                        l_bReturn = true;
                    }
                }
            }
            catch { }
            return l_bReturn;
        }

    }
}
