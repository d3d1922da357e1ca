/*
 * Exercises the auto-updater against a temporary release folder that is built for each test. The
 * tests check that newer versions are found, that files of newer releases are listed, and that
 * single files are downloaded. Each test disposes its server inside a using block, which clears
 * the environment variable and deletes the folder.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    [Collection(UpdateServer.Name)]
    public class AutoUpdaterTests
    {
        private static UpdateServer Releases()
        {
            // Files sit under project/version/relative path, and each release overrides files of
            // older ones.
            return new UpdateServer()
                .With("App/1.0.0/app.txt", "old")
                .With("App/1.0.1/app.txt", "first")
                .With("App/1.0.1/lang/tr.txt", "merhaba")
                .With("App/1.1.0/app.txt", "newest")
                .With("App/1.1.0/readme.txt", "read me");
        }

        [Fact]
        public void CheckVersionCode_hands_out_a_newer_release()
        {
            using (Releases())
            {
                string newVersion = string.Empty;
                // 1.0.1 is older than 1.1.0, so an update is reported and the newest version is
                // written back through the ref argument.
                Assert.True(NotifyForUplader.AutoUploader.CheckVersionCode("App", "1.0.1", ref newVersion));
                Assert.Equal("1.1.0", newVersion);
            }

            // Versions are compared part by part, not as their digits joined.
            using (new UpdateServer().With("App/1.9.9/app.txt", "old").With("App/2.0/app.txt", "new"))
            {
                string newVersion = string.Empty;
                // Joined digits would compare 199 with 20 and miss this update.
                Assert.True(NotifyForUplader.AutoUploader.CheckVersionCode("App", "1.9.9", ref newVersion));
                Assert.Equal("2.0", newVersion);
            }
        }

        [Fact]
        public void CheckVersionCode_is_false_when_up_to_date_or_unknown()
        {
            using (Releases())
            {
                string newVersion = string.Empty;
                Assert.False(NotifyForUplader.AutoUploader.CheckVersionCode("App", "1.1.0", ref newVersion));
                // An unknown project also returns false rather than throwing.
                Assert.False(NotifyForUplader.AutoUploader.CheckVersionCode("Other", "1.0.0", ref newVersion));
            }
        }

        [Fact]
        public void UpdatedFiles_lists_each_file_of_newer_releases_once()
        {
            using (Releases())
            {
                var files = Uploader.AutoUploader.UpdatedFiles("App", "1.0.0")
                    .OrderBy(f => f.FileIdentifier)
                    .Select(f => f.DirectoryIdentifier + "|" + f.FileIdentifier + "|" + f.FileSize);

                // The 1.0.0 release is excluded. app.txt appears in 1.0.1 and 1.1.0 but is listed
                // once with size 6, the length of "newest", so the newest copy wins. tr.txt keeps
                // its lang subfolder as its directory identifier.
                Assert.Equal(new[] { "|app.txt|6", "|readme.txt|7", "lang|tr.txt|7" }, files);
                // No release is newer than 1.1.0, so the list is empty.
                Assert.Empty(Uploader.AutoUploader.UpdatedFiles("App", "1.1.0"));
            }
        }

        [Fact]
        public void DownloadFile_fetches_a_served_file_or_fails()
        {
            using (Releases())
            {
                var model = new Uploader.Models.Model { File = new Uploader.UploadFile { DirectoryIdentifier = "lang", FileIdentifier = "tr.txt" } };
                Assert.True(Uploader.AutoUploader.DownloadFile("App", "1.0.0", model));
                // TemporaryFile names a local copy of the fetched content.
                Assert.Equal("merhaba", File.ReadAllText(model.DownloadFile.TemporaryFile));

                // An empty directory identifier looks for tr.txt at the release root, where it was
                // never written, hence the 404.
                var missing = new Uploader.Models.Model { File = new Uploader.UploadFile { DirectoryIdentifier = "", FileIdentifier = "tr.txt" } };
                Assert.False(Uploader.AutoUploader.DownloadFile("App", "1.0.0", missing));
                Assert.Equal(404, missing.DownloadFile.StatusCode);
            }
        }
    }
}
