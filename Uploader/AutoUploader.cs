/*
 * Wraps a native updater library through P/Invoke and turns its JSON replies into model objects.
 * Each public method sets the project identifier and version code on the library, then makes one
 * request whose output goes into a preallocated string passed by reference along with its
 * capacity. CheckVersionCode compares the remote version with the local one. UpdatedFiles lists
 * the files to fetch as UploadFile entries. DownloadFile requests one of them and stores the reply
 * as a ResponseFile on the model. Exceptions are swallowed, so callers see false or the list built
 * so far.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Uploader
{
    /// <summary>
    /// One entry of the update list parsed from the JSON array returned by ListUpdatedFileRequest.
    /// </summary>
    public class UploadFile
    {
        #region Properties

        public string DirectoryIdentifier { get; set; }
        public string FileIdentifier { get; set; }
        public string FileSeal { get; set; }
        public long FileSize { get; set; }

        #endregion
    }

    /// <summary>
    /// Request entry serialized into the JSON array sent to DownloadUpdatedFileRequest.
    /// </summary>
    public class RequestFile
    {
        #region Properties

        public string DirectoryIdentifier { get; set; }
        public string FileIdentifier { get; set; }

        #endregion
    }

    /// <summary>
    /// Per-file reply of DownloadUpdatedFileRequest. TemporaryFile is the path the main window
    /// later copies from, and a StatusCode of 200 is what DownloadFile treats as success.
    /// </summary>
    public class ResponseFile
    {
        #region Properties

        public string DirectoryIdentifier { get; set; }
        public string FileIdentifier { get; set; }
        public string TemporaryFile { get; set; }
        public int StatusCode { get; set; }

        #endregion
    }

    public class AutoUploader
    {
        #region Variables

        private const string ELVORA_AutoUpdater = "ELVORA.AutoUpdater.dll";

        #endregion

        #region Static Methods

        /// <summary>
        /// Native entry points take UTF-16 strings with an explicit character count. The output
        /// ones receive a preallocated string and its capacity by reference.
        /// </summary>
        [DllImport(ELVORA_AutoUpdater, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int SetProjectIdentifier(string inString, int inStringLength);

        [DllImport(ELVORA_AutoUpdater, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int SetProjectVersionCode(string inString, int inStringLength);

        [DllImport(ELVORA_AutoUpdater, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int ListUpdatedFileRequest(ref string outResponseEntriesJSON, ref int ioResponseEntriesJSONLength);

        [DllImport(ELVORA_AutoUpdater, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int DownloadUpdatedFileRequest(string inRequestEntriesJSON, int inRequestEntriesJSONLength, ref string outResponseEntriesJSON, ref int ioResponseEntriesJSONLength);

        [DllImport(ELVORA_AutoUpdater, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int UpdateServerListRequest(ref string outResponseEntriesJSON, ref int outResponseEntriesJSONLength);

        [DllImport(ELVORA_AutoUpdater, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int GetCurrentVersionRequest(ref string outVersionCode, ref int ioVersionCodeLength);

        /// <summary>
        /// Returns true only when the remote version is newer. Both codes are split on dots and
        /// compared part by part as integers, with a missing part counted as 0. For example, "1.2"
        /// against "1.10" differs at the second part and 10 &gt; 2, so the result is true. "1.2"
        /// against "1.2.0" never differs, so the result is false. A non-numeric part or a status
        /// other than 200 also gives false.
        /// </summary>
        public static bool CheckVersionCode(string l_pProjectIdentifier, string l_pProjectVersionCode)
        {
            bool res = false;

            try
            {
                // 1024 NUL characters are preallocated as the output buffer, and the same number
                // is passed in as its capacity.
                int outputIoVersionCodeLength = 1024;
                string outputVersionCode = new string('\0', outputIoVersionCodeLength);

                // Every method repeats both settings before its request, so no call relies on
                // another having set them.
                SetProjectIdentifier(l_pProjectIdentifier, l_pProjectIdentifier.Length);
                SetProjectVersionCode(l_pProjectVersionCode, l_pProjectVersionCode.Length);

                int statusCode = GetCurrentVersionRequest(ref outputVersionCode, ref outputIoVersionCodeLength);
                if (statusCode == 200)
                {
                    string[] localParts = l_pProjectVersionCode.Split('.');
                    string[] internetParts = outputVersionCode.Split('.');

                    for (int i = 0; i < Math.Max(localParts.Length, internetParts.Length); i++)
                    {
                        int localVCode = i < localParts.Length ? Convert.ToInt32(localParts[i]) : 0;
                        int internetVCode = i < internetParts.Length ? Convert.ToInt32(internetParts[i]) : 0;

                        if (internetVCode != localVCode)
                        {
                            res = internetVCode > localVCode;
                            break;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            return res;
        }

        /// <summary>
        /// Returns an empty list when the status is not 200, the returned length is not positive or
        /// the array is empty. If parsing throws midway, the entries added so far are returned.
        /// </summary>
        public static List<UploadFile> UpdatedFiles(string l_pProjectIdentifier, string l_pProjectVersionCode)
        {
            var list = new List<UploadFile>();

            try
            {
                // This buffer is larger than the 1024 characters used for the other requests.
                int outputIoResponseEntriesJSONLength = 16384;
                string outputResponseEntriesJSON = new string('\0', outputIoResponseEntriesJSONLength);

                SetProjectIdentifier(l_pProjectIdentifier, l_pProjectIdentifier.Length);
                SetProjectVersionCode(l_pProjectVersionCode, l_pProjectVersionCode.Length);

                int statusCode = ListUpdatedFileRequest(ref outputResponseEntriesJSON, ref outputIoResponseEntriesJSONLength);

                if (statusCode == 200 && outputIoResponseEntriesJSONLength > 0)
                {
                    JArray array = JArray.Parse(outputResponseEntriesJSON);

                    if (array.Count > 0)
                    {
                        for (int x = 0; x < array.Count; x++)
                        {
                            var file = new UploadFile();
                            Methods.convertJObjectToModelClass<UploadFile>(ref file, array[x].ToObject<JObject>());
                            list.Add(file);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            return list;
        }

        /// <summary>
        /// Downloads the single file named by model.File and stores the first reply entry in
        /// model.DownloadFile even when its StatusCode is not 200. Returns true only for 200.
        /// </summary>
        public static bool DownloadFile(string l_pProjectIdentifier, string l_pProjectVersionCode, Models.Model model)
        {
            bool result = false;

            try
            {
                var requests = new List<RequestFile>
                {
                    new RequestFile
                    {
                    DirectoryIdentifier = model.File.DirectoryIdentifier,
                    FileIdentifier = model.File.FileIdentifier
                    }
                };

                // The request is a JSON array holding exactly one entry.
                string inRequestEntriesJSON = JsonConvert.SerializeObject(requests);

                int outputIoResponseEntriesJSONLength = 1024;
                string outputResponseEntriesJSON = new string('\0', outputIoResponseEntriesJSONLength);

                SetProjectIdentifier(l_pProjectIdentifier, l_pProjectIdentifier.Length);
                SetProjectVersionCode(l_pProjectVersionCode, l_pProjectVersionCode.Length);

                int statusCode = DownloadUpdatedFileRequest(inRequestEntriesJSON, inRequestEntriesJSON.Length, ref outputResponseEntriesJSON, ref outputIoResponseEntriesJSONLength);

                // Any positive native status is accepted here, and success is judged by the
                // per-file StatusCode below.
                if (statusCode > 0)
                {
                    JArray array = JArray.Parse(outputResponseEntriesJSON);
                    if (array.Count > 0)
                    {
                        ResponseFile responseFile = new ResponseFile();
                        Methods.convertJObjectToModelClass<ResponseFile>(ref responseFile, array[0].ToObject<JObject>());
                        model.DownloadFile = responseFile;

                        if (responseFile.StatusCode == 200)
                        {
                            result = true;
                        }
                    }
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                // ignored
            }

            return result;
        }

        #endregion
    }
}
