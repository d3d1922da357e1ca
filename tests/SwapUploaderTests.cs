/*
 * Runs the swap program in a scratch folder that holds placeholder Uploader.exe and
 * UploaderNew.exe files. It then checks that the new content replaced the old and that the new
 * name is gone.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    [Collection(UpdateServer.Name)]
    public class SwapUploaderTests
    {
        [Fact]
        public void Main_puts_the_new_Uploader_in_place()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string current = Environment.CurrentDirectory;
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Uploader.exe"), "old");
            File.WriteAllText(Path.Combine(folder, "UploaderNew.exe"), "new");
            try
            {
                // Main resolves both names against the current folder, so the test switches into
                // the scratch folder and restores the old one even if Main throws.
                Environment.CurrentDirectory = folder;
                SwapUploader.Program.Main();
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }

            Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "Uploader.exe")));
            Assert.False(File.Exists(Path.Combine(folder, "UploaderNew.exe")));
            Directory.Delete(folder, true);
        }
    }
}
