/*
 * Shows a tray balloon offering an update when a newer version is reported, and launches an
 * elevated updater on request. Show calls CheckVersionCode and, only on true, builds a visible
 * tray icon with a balloon and a menu. The balloon and the update item both run StartUploader,
 * which swaps in a pending UploaderNew.exe, starts Uploader.exe with the identifier and new
 * version, and hides the icon.
 */
using System;

using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.IO;

namespace NotifyForUplader
{
    public class Notify
    {
        #region Auto Uploader
        /// <summary>
        /// Filled by CheckVersionCode during Show and later passed to Uploader.exe; it stays empty
        /// unless the request returns 200.
        /// </summary>
        private string App_New_VersionCode = string.Empty;
        #endregion


        #region Notify

        /// <summary>
        /// Stays null until Show finds a newer version, which is why Exit checks it.
        /// </summary>
        NotifyIcon notify = null;

        public Notify(string App_Identifier, string App_VersionCode)
        {
            this.App_Identifier = App_Identifier;
            this.App_VersionCode = App_VersionCode;
        }

        public Notify(string App_Identifier, string App_VersionCode, string Title, string Text, string Icon, int Time) : this(App_Identifier, App_VersionCode)
        {
            this.Title = Title;
            this.Text = Text;
            this.Icon = Icon;
            this.Time = Time;
        }

        public void Show()
        {
            if (AutoUploader.CheckVersionCode(App_Identifier, App_VersionCode, ref App_New_VersionCode))
            {
                notify = new NotifyIcon();
                notify.Visible = true;
                try
                {
                    // Icon holds a file path; if loading it fails, the icon associated with
                    // Uploader.exe is used when that file exists.
                    notify.Icon = new Icon(Icon);
                }
                catch
                {
                    if (File.Exists("Uploader.exe"))
                        notify.Icon = Methods.IconFromFilePath("Uploader.exe");
                }
                notify.BalloonTipText = Text;
                notify.BalloonTipTitle = Title;
                notify.BalloonTipIcon = ToolTipIcon.Info;
                notify.BalloonTipClicked += Notify_BalloonTipClicked;

                MenuItem menuItemUpdate = new MenuItem("Güncelle", Update);
                MenuItem menuItemLine = new MenuItem("-");
                MenuItem menuItemExit = new MenuItem("Çıkış", Exit);

                ContextMenu menu = new ContextMenu(new[] { menuItemUpdate, menuItemLine, menuItemExit });
                notify.ContextMenu = menu;

                // Time is the balloon timeout in milliseconds.
                notify.ShowBalloonTip(Time);
            }
        }

        private void Exit(object sender, EventArgs e)
        {
            if (notify != null)
            {
                notify.Visible = false;
            }
        }

        private void Update(object sender, EventArgs e)
        {
            StartUploader();
        }

        private void Notify_BalloonTipClicked(object sender, EventArgs e)
        {
            StartUploader();
        }

        private void StartUploader()
        {
            try
            {
                swapexe();
            }
            catch { }
            // Relative names here and in swapexe resolve against the process's current directory.
            if (File.Exists("Uploader.exe"))
            {
                // The runas verb requests elevation; a declined prompt throws and is swallowed,
                // and the icon is still hidden afterwards.
                ProcessStartInfo info = new ProcessStartInfo("Uploader.exe", string.Format("{0} {1}", App_Identifier, App_New_VersionCode))
                {
                    Verb = "runas"
                };
                try
                {
                    Process.Start(info);
                }
                catch { }
            }
            notify.Visible = false;
        }
        /// <summary>
        /// Replaces Uploader.exe with UploaderNew.exe only when both exist, moving the old file
        /// aside first so it can be restored.
        /// </summary>
        public static void swapexe()
        {
            string l_pAppFileName = "Uploader.exe";
            string l_pSelfUpdateFileName = "UploaderNew.exe";
            if (File.Exists(l_pAppFileName) && File.Exists(l_pSelfUpdateFileName))
            {
                try
                {
                    if (File.Exists("UploaderOld.exe"))
                        File.Delete("UploaderOld.exe");

                    File.Move(l_pAppFileName, "UploaderOld.exe");
                    File.Move(l_pSelfUpdateFileName, l_pAppFileName);
                    if (File.Exists("UploaderOld.exe"))
                        File.Delete("UploaderOld.exe");
                }
                catch
                {
                    // Runs if the second move fails after the first succeeded, putting the old
                    // executable back so Uploader.exe exists again.
                    if (!File.Exists(l_pAppFileName) && File.Exists("UploaderOld.exe"))
                        File.Move("UploaderOld.exe", l_pAppFileName);
                }
            }
        }

        #endregion


        #region Properties

        public string App_Identifier { get; set; }
        public string App_VersionCode { get; set; }

        public string Title { get; set; }
        public string Text { get; set; }
        public string Icon { get; set; }
        public int Time { get; set; }
        #endregion
    }
}
