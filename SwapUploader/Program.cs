using System.Diagnostics;
using NotifyForUplader;

namespace SwapUploader
{
    public class Program
    {
        // Started by the Uploader as it closes, in its folder: once the Uploader has ended,
        // UploaderNew.exe takes the place of Uploader.exe.
        public static void Main()
        {
            foreach (Process uploader in Process.GetProcessesByName("Uploader"))
            {
                uploader.WaitForExit();
            }

            Notify.swapexe();
        }
    }
}
