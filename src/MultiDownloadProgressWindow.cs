/*
 * Downloads a list of files one after another through the inherited WebClient, starting each next
 * download from the completion callback of the previous one. DownloadFilesAsync copies the URI and
 * path lists. OnDownloadCompleted then takes the next pair until the list is empty, or until a
 * download fails or is cancelled. At that point it passes the completion to the base class, raises
 * DownloadAllFilesCompleted and resets the state so a new batch can start. Request headers
 * captured before the first file are put back before each later one.
 */
using AstraSW.UI.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Net;
using BuildingDesign.Properties;

namespace BuildingDesign
{
    public class MultiDownloadProgressWindow : DownloadProgressWindow
    {
        public MultiDownloadProgressWindow()
        {
            ContentTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "UpdateDownloadProgressPopupTemplate")) as DataTemplate;
        }

        public event AsyncCompletedEventHandler DownloadAllFilesCompleted;
        public void DownloadFilesAsync(IEnumerable<Uri> remoteUris, IEnumerable<string> localPaths)
        {
            // A non-null _remoteUris marks a running batch; it is set back to null only when the
            // batch ends in OnDownloadCompleted.
            if (_remoteUris != null)
                throw new InvalidOperationException("Download is already in progress");

            if (remoteUris.Count() != localPaths.Count())
                throw new ArgumentException("Remote uris and local paths must contain the amount of data.");
            _remoteUris = new List<Uri>(remoteUris);
            _localPaths = new List<string>(localPaths);
            _count = _remoteUris.Count;
            // With zero files, completion is posted through the Dispatcher, so
            // DownloadAllFilesCompleted fires after this call returns and the state is still
            // reset.
            if (_count > 0)
                DownloadNextFile();
            else
                Dispatcher.BeginInvoke(new Action(() => OnDownloadCompleted(WebClient, new AsyncCompletedEventArgs(null, false, null))));
        }

        protected override void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // On error or cancellation the remaining files are dropped and the batch ends with
            // that error or cancel state.
            bool downloadingNextFile = _remoteUris.Count > 0 && e.Error == null && !e.Cancelled;
            if (downloadingNextFile)
                DownloadNextFile();
            else
            {
                base.OnDownloadCompleted(sender, e);
                if (DownloadAllFilesCompleted != null)
                    DownloadAllFilesCompleted(this, e);
                // Clearing these lets DownloadFilesAsync be called again.
                _remoteUris = null;
                _localPaths = null;
                _count = 0;
            }
        }

        private void DownloadNextFile()
        {
            Uri uri = _remoteUris.First();
            _remoteUris.RemoveAt(0);
            string localPath = _localPaths.First();
            _localPaths.RemoveAt(0);
            // The first file snapshots the WebClient headers; each later file replaces the current
            // headers with that snapshot, so every file is requested with the headers that were
            // set before the batch.
            if (_headers == null)
                BackupHeaders();
            else
                RestoreHeaders();
            // The pair was already removed, so with 3 files the first call passes 3-2=1 and 3 to
            // the format.
            WebClient.DownloadFileAsync(uri, localPath, string.Format(BuildingDesign.Properties.Resources.DownloadingFiles, _count - _remoteUris.Count, _count));
        }

        private WebHeaderCollection _headers;
        private IList<Uri> _remoteUris;
        private IList<string> _localPaths;
        private int _count;

        private void BackupHeaders()
        {
            _headers = new WebHeaderCollection();
            foreach (string key in WebClient.Headers.AllKeys)
            {
                _headers.Add(key, WebClient.Headers[key]);
            }
        }

        private void RestoreHeaders()
        {
            WebClient.Headers.Clear();
            foreach (string key in _headers.AllKeys)
            {
                WebClient.Headers.Add(key, _headers[key]);
            }
        }
    }
}
