/*
 * Tracks one update file: what to fetch, the download's result, and a numeric progress status.
 */
namespace Uploader.Models
{
    public class Model
    {
        #region Properties

        public UploadFile File { get; set; }
        public ResponseFile DownloadFile { get; set; }

        // 0 waiting, 1 error, 2 downloading, 3 downloaded, 4 installing, 5 installed
        public int Status { get; set; }

        #endregion
    }
}
