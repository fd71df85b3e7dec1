using CefSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Mist
{
    /// <summary>
    /// Handles the browser's downloads. Files are saved into the user content directory, each
    /// download gets one progress popup, and zip files are installed as content libraries.
    /// </summary>
    [Dependency(typeof(Browser))]
    public class ContentBrowser : DoodadComponent, IDownloadHandler
    {
        Dictionary<int, Popup> Popups = new Dictionary<int, Popup>();
        Browser Browser;

        public override void Initialize()
        {
            base.Initialize();
            Browser = Owner.Get<Browser>();
            // Needs Browser.Chrome here, so the Browser must already have been initialized.
            Browser.Chrome.DownloadHandler = this;
        }

        /// <summary>
        /// Every call creates a new, randomly named directory under the temp path. Nothing here
        /// deletes it.
        /// </summary>
        public string GetTemporaryDirectory()
        {
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        /// <summary>
        /// Replaces the library called name with the files in loadFromTempDirectory. The library is
        /// unregistered before its directory is touched and registered again only after the copy.
        /// </summary>
        public void LoadNewLibrary(string name, string loadFromTempDirectory)
        {
            Assets assets = Browser.EngineReference.Get<Assets>();
            // Move the asset to where we want it
            string newContentDirectory = Path.Combine(AssetDirectories.UserContentDirectory, name);
            DirectoryInfo contentDirectoryInfo = new DirectoryInfo(newContentDirectory);

            // Remove this content from any previously existing mod:
            assets.RemoveContentLibrary(contentDirectoryInfo);

            // Backup the old project
            SafeFileStream.BackupDir(newContentDirectory);

            // Cleanup the existing directory
            try
            {
                // Delete failures are ignored, e.g. when the directory does not exist on a first
                // install. Creating and copying then go ahead over whatever is left.
                Directory.Delete(newContentDirectory, true);
            }
            catch { }

            // Create the directory
            Directory.CreateDirectory(newContentDirectory);

            // Copy all files to the new content directory
            CopyDir.Copy(loadFromTempDirectory, newContentDirectory);

            // Then add this new directory to assets, so it knows to ignore it
            assets.AddContentLibrary(contentDirectoryInfo, name);
        }

        public void OnBeforeDownload(CefSharp.IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            string url = Uri.UnescapeDataString(downloadItem.Url);
            if (String.IsNullOrWhiteSpace(downloadItem.SuggestedFileName) == true)
                downloadItem.SuggestedFileName = Path.GetFileName(url);

            // Keeps the saved file directly inside UserContentDirectory. Invalid name characters
            // become '_' (e.g. "a/b.zip" becomes "a_b.zip"), and a bare "." or ".." becomes "_".
            downloadItem.SuggestedFileName = GetDownloadFileName(downloadItem.SuggestedFileName);
            downloadItem.FullPath = Path.Combine(AssetDirectories.UserContentDirectory, downloadItem.SuggestedFileName);

            // Hack into the api to stop it from showing its nasty dialog which is annoying
            callback.Continue(downloadItem.FullPath, String.IsNullOrWhiteSpace(downloadItem.SuggestedFileName));

            // Notify the user of download progress
            Browser.EngineReference.ThreadedEvents.QueueThreadedDelegate(() =>
            {
                if (Popups.TryGetValue(downloadItem.Id, out var popup) == false)
                {
                    popup = Popup.Create(Activity, "Downloading " + downloadItem.SuggestedFileName, true);
                    Popups.Add(downloadItem.Id, popup);
                }
            });
        }

        // Reduces a suggested name to a plain file name inside the content directory
        private static string GetDownloadFileName(string fileName)
        {
            if (fileName == null)
                return fileName;
            foreach (char c in Path.GetInvalidFileNameChars())
                fileName = fileName.Replace(c, '_');
            if (fileName.Trim() == "." || fileName.Trim() == "..")
                fileName = "_";
            return fileName;
        }

        /// <summary>
        /// Called repeatedly on a CEF thread while the download progresses.
        /// </summary>
        public void OnDownloadUpdated(CefSharp.IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            // Unzip it in place, also this would be better in the gpu.Queue so we don't lock the ui
            // if it does take too long
            ThreadedDelegateExecutor executor = Browser.EngineReference.ThreadedEvents;
            bool modInstalled = false;
            if (downloadItem.IsComplete == true)
            {
                string downloadedFile = downloadItem.FullPath;
                // Only zips saved directly into UserContentDirectory are installed. A zip saved
                // elsewhere through the dialog is left alone.
                if (downloadItem.MimeType == "application/zip" || downloadedFile.EndsWith(".zip") == true)
                {
                    string directory = Path.GetDirectoryName(downloadedFile);
                    if (directory == AssetDirectories.UserContentDirectory)
                    {
                        // Unzip this thing to the temporary directory
                        string name = Path.GetFileNameWithoutExtension(downloadedFile);
                        string tempDirectory = Path.Combine(GetTemporaryDirectory(), name);
                        // Extraction runs on the CEF thread here; only registering the libraries
                        // is queued.
                        ZipFile.ExtractToDirectory(downloadedFile, tempDirectory);
                        modInstalled = true;

                        // Top-level files mean the whole zip is one library, named after the zip.
                        // A zip holding only folders installs each folder separately, e.g.
                        // "pack.zip" with "a/" and "b/" gives libraries "a" and "b".
                        bool containsFiles = Directory.EnumerateFiles(tempDirectory).ToList().Count > 0;

                        // I realize this is cefsharp specific, but the handler can reside in Browser instead
                        executor.QueueThreadedDelegate(() =>
                        {
                            Assets assets = Browser.EngineReference.Get<Assets>();
                            if(containsFiles)
                            {
                                LoadNewLibrary(name, tempDirectory);
                            }
                            else
                            {
                                // We have subfolders, so those need to be individually added
                                DirectoryInfo directoryInfo = new DirectoryInfo(tempDirectory);
                                IEnumerable<DirectoryInfo> dirs = directoryInfo.EnumerateDirectories();
                                foreach (var subDir in dirs)
                                {
                                    LoadNewLibrary(subDir.Name, subDir.FullName);
                                    
                                }
                            }
                        });
                    }
                }
            }
            executor.QueueThreadedDelegate(() =>
            {
                if (IsAlive == false)
                    return;

                // Update the progress if the popup exists
                if (Popups.ContainsKey(downloadItem.Id) == true)
                {
                    Popup popup = Popups[downloadItem.Id];
                    // -1 (size unknown) is shown as a full bar. Otherwise 0–100 maps to 0–1, e.g.
                    // 45 becomes 0.45.
                    if (downloadItem.PercentComplete == -1 || downloadItem.IsComplete == true)
                    {
                        popup.Progress = 1.0f;
                        if (modInstalled == true)
                            popup.Text = "Mod Installed";
                        else
                            popup.Text = "Download Complete";
                    }
                    else
                    {
                        popup.Progress = downloadItem.PercentComplete / 100.0f;
                    }
                }
            });
        }
    }
}
