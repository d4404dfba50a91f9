/*
 * Downloads one attachment's file through a platform downloader from DependencyService and opens
 * it once saved. The command sets IsDownloading and attaches this instance's callbacks to the
 * downloader before starting. Progress events update a percent string. The completion event clears
 * the flag, then opens the file or shows a failure toast.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

using Acr.UserDialogs;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Helpers;

namespace TelraNia.ViewModels
{
    public class AttachmentPopupViewModel : BaseViewModel
    {
        public Attachment Attachment { get; }
        private bool isLoading;
        private bool isDownloading;
        private string downloadPercent;

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value) return;
                isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsDownloading
        {
            get => isDownloading;
            private set
            {
                if (isDownloading == value) return;
                isDownloading = value;
                // Also raises a change for the DownloadAttachment command property, so bindings
                // re-read it. The property is expression-bodied, so each read returns a new
                // Command.
                RaisePropertyChanged("DownloadAttachment");
                RaisePropertyChanged(nameof(IsDownloading));
            }
        }
        
        public string DownloadPercent
        {
            get => downloadPercent;
            private set
            {
                if (string.Equals(downloadPercent, value)) return;
                downloadPercent = value;
                RaisePropertyChanged(nameof(DownloadPercent));
            }
        }

        public AttachmentPopupViewModel(IUserDialogs userDialogs, Attachment attachment) : base(userDialogs)
        {
            Attachment = attachment;
        }

        public ICommand DownloadAttachment => new Command(ExecuteDownloadFileCommand);

        private void ExecuteDownloadFileCommand()
        {
            // Repeated taps while a download is in progress are ignored until OnFileDownloaded
            // clears the flag.
            if (IsDownloading) return;
            IsDownloading = true;
            DependencyService.Get<IToast>().Short(TranslationManager.Translate("Downloading"));
            var downloader = DependencyService.Get<IDownloader>();
            // DependencyService.Get returns a shared global instance by default, so these
            // assignments replace callbacks set by any earlier user. They are set before
            // DownloadFile so that early events reach this instance.
            downloader.OnFileDownloaded = OnFileDownloaded;
            downloader.OnFileDownloadProgress = OnFileDownloadProgress;
            downloader.DownloadFile(Attachment.Url);
        }

        /// <summary>
        /// Declared async void to fit the callback delegate. Exceptions from opening the file are
        /// caught here, because nothing else awaits this method.
        /// </summary>
        private async void OnFileDownloaded(DownloadEventArgs e)
        {
            IsDownloading = false;
            if (e.FileSaved)
            {
                try
                {
                    await DependencyService.Get<IFileOpener>().OpenAsync(e.FilePath);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    DependencyService.Get<IToast>().Long("Cannot open file");
                }
            }
            else
            {
                DependencyService.Get<IToast>().Long("File download failed. Try pull to refresh to update download links");
            }
        }
        
        private void OnFileDownloadProgress(DownloadProgressEventArgs e)
        {
            // Math.Round defaults to rounding halves to even: 42.6 shows "43%" and 42.5 shows
            // "42%".
            DownloadPercent = $"{Math.Round(e.Progress)}%";
        }
    }
}
