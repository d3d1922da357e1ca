/*
 * Runs the update on screen. When the window loads, the file list is fetched on a worker thread
 * and turned into models bound as the DataContext, then WMessageBox asks for confirmation. On yes,
 * DownloadAll downloads every file, then copies each temporary file under the current directory.
 * It moves each Status through 2, 3, 4 and 5, or sets it to 1 on an exception. DownloadFinish then
 * closes the window or shows button1, and closing may launch SwapUploader.exe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Uploader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {
        #region Variables

        /// <summary>
        /// Set when Uploader.exe itself was in the update and read by Window_Closing.
        /// </summary>
        private bool newUploader = false;
        /// <summary>
        /// Stays null until getUploadFiles finds at least one file, and DownloadAll and IsError
        /// iterate it.
        /// </summary>
        private List<Models.Model> models = null;

        #endregion

        #region Constructor

        public MainWindow()
        {
            InitializeComponent();

            Loaded += (sender, e) => getUploadFiles();

            Methods.goToRightBottom(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// ShowDialog blocks until a WMessageBox button sets DialogResult. Only true starts the
        /// download; false or closing the box closes this window.
        /// </summary>
        private async void warning()
        {
            var box = new WMessageBox();
            box.ShowDialog();

            if(box.DialogResult.HasValue && box.DialogResult.Value)
            {
                DownloadAll();
            }
            else
            {
                Close();
            }
        }

        private async void getUploadFiles()
        {
            label1.Content = "Lütfen bekleyin...";

            if (App.App_Identifier.Length > 0 && App.App_VersionCode.Length > 0)
            {
                // Runs on a worker thread so the native request does not block the UI.
                List<UploadFile> updateFiles = await Task.Run(() => AutoUploader.UpdatedFiles(App.App_Identifier, App.App_VersionCode));

                if (updateFiles.Count > 0)
                {
                    models = new List<Models.Model>();

                    foreach(var upFile in updateFiles)
                    {
                        Models.Model model = new Models.Model()
                        {
                            File = upFile,
                            Status = 0
                        };

                        models.Add(model);
                    }

                    await Task.Delay(3500);

                    this.DataContext = models;
                    loading.Visibility = Visibility.Collapsed;
                    listView.Visibility = Visibility.Visible;
                    warning();
                }
                else
                {
                    Close();
                }
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Files are handled one at a time, each awaited. Download and copy are separate passes, so
        /// nothing is copied until every download has been tried.
        /// </summary>
        private async void DownloadAll()
        {
            label1.Content = "Dosyalar indiriliyor...";
            foreach (var model in models)
            {
                try
                {
                    model.Status = 2;
                    await Task.Delay(250);
                    // When DownloadFile returns false without throwing, Status stays 2 and the
                    // copy pass below still processes that model.
                    bool status = await Task.Run(() => AutoUploader.DownloadFile(App.App_Identifier, App.App_VersionCode, model));

                    if (status)
                    {
                        model.Status = 3;
                        await Task.Delay(500);
                    }
                }
                catch
                {
                    model.Status = 1;
                }
            }

            label1.Content = "Dosyalar yükleniyor...";
            foreach (var model in models)
            {
                try
                {
                    model.Status = 4;
                    await Task.Delay(350);

                    // An empty DirectoryIdentifier places the file directly in the current
                    // directory. Otherwise the directory is created first and the file goes under
                    // it.
                    if (model.DownloadFile.DirectoryIdentifier.Length > 0)
                    {
                        string directory = resolveDestination(model.DownloadFile.DirectoryIdentifier);
                        // Joins the reply's directory with the list entry's file identifier, e.g.
                        // "bin" and "a.dll" give "bin\a.dll" under the current directory.
                        string destination = resolveDestination(string.Format("{0}\\{1}", model.DownloadFile.DirectoryIdentifier, model.File.FileIdentifier));

                        if(!Directory.Exists(directory))
                            Directory.CreateDirectory(directory);

                        File.Copy(model.DownloadFile.TemporaryFile, destination, true);
                    }
                    else
                    {
                        // Uploader.exe is written as UploaderNew.exe rather than under its own
                        // name, and newUploader makes Window_Closing launch the swap.
                        if (model.File.FileIdentifier.Equals("Uploader.exe"))
                        {
                            File.Copy(model.DownloadFile.TemporaryFile, "UploaderNew.exe", true);
                            newUploader = true;
                        }
                        else
                        {
                            File.Copy(model.DownloadFile.TemporaryFile, resolveDestination(model.File.FileIdentifier), true);
                        }
                    }

                    await Task.Delay(500);
                    model.Status = 5;
                }
                catch
                {
                    model.Status = 1;
                }
            }

            DownloadFinish();
        }

        /// <summary>
        /// Any model with Status 1 leaves the window open with button1 shown. Otherwise the window
        /// closes by itself after two pauses.
        /// </summary>
        private async void DownloadFinish()
        {
            if (IsError())
            {
                label1.Content = "Güncelleme işleminde hata oldu.";
                await Task.Delay(3500);

                label1.Visibility = Visibility.Collapsed;
                button1.Visibility = Visibility.Visible;
            }
            else
            {
                label1.Content = "Tebrikler! Güncelleme işlemi tamamlandı.";
                await Task.Delay(3500);
                label1.Content = "Güncelleyici kapanıyor...";
                await Task.Delay(3000);

                Close();
            }
        }

        /// <summary>
        /// Resolves a relative path against the current directory and rejects results outside it.
        /// With base "C:\App\", "..\x.dll" becomes "C:\x.dll", which does not start with the base,
        /// so an exception is thrown that DownloadAll turns into Status 1. The added trailing
        /// separator stops "C:\App2\x" from matching "C:\App".
        /// </summary>
        private static string resolveDestination(string relativePath)
        {
            string baseFolder = Path.GetFullPath(Directory.GetCurrentDirectory());
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFolder += Path.DirectorySeparatorChar;

            string fullPath = Path.GetFullPath(Path.Combine(baseFolder, relativePath));
            if (!fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("Hedef yol uygulama klasörünün dışında: " + relativePath);

            return fullPath;
        }

        private bool IsError()
        {
            bool res = false;

            foreach(var model in models)
            {
                if(model.Status == 1)
                {
                    res = true;
                    break;
                }
            }

            return res;
        }

        #endregion

        #region Events

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The swap helper starts only if a new updater was staged and all three executables exist
        /// in the current directory. The "runas" verb requests elevation, and any failure to start
        /// is ignored.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if(newUploader)
            {
                if(File.Exists("Uploader.exe"))
                {
                    if (File.Exists("UploaderNew.exe"))
                    {
                        if (File.Exists("SwapUploader.exe"))
                        {
                            ProcessStartInfo psi = new ProcessStartInfo("SwapUploader.exe");
                            psi.Verb = "runas";
                            try
                            {
                                Process.Start(psi);
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
