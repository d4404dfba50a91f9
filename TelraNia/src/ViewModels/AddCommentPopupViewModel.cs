/*
 * Backs a popup where the user writes a comment on an alert and attaches files, photos or videos
 * before sending it. Every picker or camera path ends in AddFileToAttachments, which records the
 * local path, size and preview in the bound Attachments collection. Sending first asks the API for
 * an upload link for each attachment. It uploads the file bytes either through a block blob client
 * or an HTTP PUT, and keeps only the successful uploads as DTOs. Those DTOs go with the trimmed
 * message in the comment request; success closes the popups and broadcasts "CommentAdded", and
 * failure shows a toast.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TelraNia.Models;
using TelraNia.Models.Enums;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using Azure.Storage.Blobs.Specialized;
using Microsoft.AppCenter.Crashes;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Resources;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    /// <summary>
    /// Holds the draft text and local attachments until SendComment posts them or CancelComment
    /// discards them.
    /// </summary>
    public class AddCommentPopupViewModel: BaseViewModel
    {
        private readonly INavigation _navigation;
        /// <summary>
        /// Supplies the AlertId used both when requesting upload links and when posting the
        /// comment.
        /// </summary>
        private readonly AlertInfo _alertInfo;
        /// <summary>
        /// One serializer instance is reused to read every upload-link response.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        /// <summary>
        /// Filled by UploadAttachments with successful uploads only. It is cleared at the start of
        /// each send and on cancel, so a retry after a failed send uploads every attachment again
        /// instead of sending duplicates.
        /// </summary>
        private readonly List<AttachmentDto> _uploadedAttachments;
        private readonly IVideoThumbnailService _videoThumbnailService;


        private string _newComment = "";
        public string NewComment
        {
            get => _newComment;
            set
            {
                // Skips the change notification when the text is unchanged, so bindings don't
                // refresh for nothing.
                if (Equals(_newComment, value)) return;
                _newComment = value;
                RaisePropertyChanged();
            }
        }

        #region Attachments 


        /// <summary>
        /// Bound to the popup's list; items enter only through AddFileToAttachments and leave
        /// through RemoveAttachment or CancelComment.
        /// </summary>
        private ObservableCollection<Attachment> _attachments = new ObservableCollection<Attachment>();
        public ObservableCollection<Attachment> Attachments
        {
            get => _attachments;
            set
            {
                if (Equals(_attachments, value))
                    return;
                _attachments = value;
                RaisePropertyChanged(nameof(RemoveAttachment));
                RaisePropertyChanged();
            }
        }



        #endregion

        /// <summary>
        /// The thumbnail service is resolved from DependencyService, so a platform implementation
        /// must be registered before a video attachment is added.
        /// </summary>
        public AddCommentPopupViewModel(IUserDialogs userDialogs,
                                          IUserSession userSession,
                                          INavigation navigation,
                                          AlertInfo alertInfo) : base(userDialogs)
        {
            _navigation = navigation;
            _alertInfo = alertInfo;
            _uploadedAttachments = new List<AttachmentDto>();
            _videoThumbnailService = DependencyService.Get<IVideoThumbnailService>();
        }


        /// <summary>
        /// Each read of the property builds a new command instance around the same send logic.
        /// </summary>
        public AsyncCommand SendComment
        {
            get => new AsyncCommand(async () =>
            {
                try
                {
                    // The loading overlay covers the uploads and the API call. It is dismissed
                    // when the using block ends, including when an exception jumps to the catch
                    // below.
                    using (UserDialogs.Loading(TranslationManager.Translate("UploadingComment")))
                    {
                        // Clearing here stops DTOs left from an earlier, interrupted send from
                        // being attached again.
                        _uploadedAttachments.Clear();
                        if (Attachments.Count > 0)
                        {
                           await UploadAttachments();
                        }



                        // Attachments whose upload failed are not in the list, so the comment is
                        // still posted with whatever uploaded, possibly with none.
                        var response = await ApiManager.AddComment(_alertInfo.AlertId,
                            new CommentRequest
                            {
                                Message = NewComment?.Trim(),
                                Attachments = _uploadedAttachments
                            });

                        if (response.IsSuccessStatusCode)
                        {
                            NewComment = "";
                            // PopAllAsync is only called when at least one popup is open.
                            if (PopupNavigation.Instance.PopupStack.Count > 0)
                            {
                                await PopupNavigation.Instance.PopAllAsync();
                            }
                           
                            // The sender is a string, so subscribers must subscribe with a string
                            // sender type and the "CommentAdded" message name to receive it.
                            MessagingCenter.Send("",
                                    "CommentAdded");
                        }
                        else
                        {
                            var toastConfig = new ToastConfig(TranslationManager.Translate("ErrorAddingComment"));
                            toastConfig.SetDuration(3000);
                            toastConfig.SetPosition(ToastPosition.Top);
                            UserDialogs.Toast(toastConfig);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any exception from uploading or posting is logged and gets the same toast as
                    // a non-success status code.
                    Crashes.TrackError(exception);

                    var toastConfig = new ToastConfig(TranslationManager.Translate("ErrorAddingComment"));
                    toastConfig.SetDuration(3000);
                    toastConfig.SetPosition(ToastPosition.Top);
                    UserDialogs.Toast(toastConfig);
                }


            });
        }

        public AsyncCommand SelectFilesToAdd
        {
            get => new AsyncCommand(async () =>
            {
                var fileResults = await FilePicker.PickMultipleAsync(PickOptions.Default);
                // A null result covers a dismissed picker.
                if (fileResults == null) return;
                // Materializing the results lets Any and the loop below share one enumeration.
                fileResults = fileResults.ToList();
                if (!fileResults.Any()) return;
                using (UserDialogs.Loading(TranslationManager.Translate("GatheringFiles")))
                {
                    foreach (var fileResult in fileResults)
                    {
                        // Each stream is disposed after its file is added; AddFileToAttachments
                        // reads what it needs synchronously before that.
                        using var stream = await fileResult.OpenReadAsync();
                        AddFileToAttachments(fileResult.FullPath, stream);
                    }
                }


            });
        }

        public Command SelectImageOrVideoToAdd
        {
            // Menu entries are added only for capabilities the device reports. Cancel is always
            // the last entry, so the sheet is never empty.
            get => new Command((() =>
            {
                var actionConfig = new ActionSheetConfig()
                    .SetTitle(AppResources.AttachPhoto);

                if (CrossMedia.Current.IsCameraAvailable)
                {
                    actionConfig.Add(AppResources.TakePhoto, async () => { await TakePicture();});
                    actionConfig.Add(AppResources.TakeVideo, async () => { await TakeVideo();});
                }

                if (CrossMedia.Current.IsPickPhotoSupported)
                    actionConfig.Add(AppResources.SelectPhoto, async () => { await SelectPhoto();});
                if (CrossMedia.Current.IsPickVideoSupported)
                    actionConfig.Add(AppResources.SelectVideo, async () => { await SelectVideo();});

                actionConfig.Add(AppResources.Cancel, () => { });

                UserDialogs.ActionSheet(actionConfig);
            }));

        }

        /// <summary>
        /// Initialize must run before the capability flags are read. A permission refusal surfaces
        /// as MediaPermissionException and is shown as an alert, while other errors are logged and
        /// toasted.
        /// </summary>
        private async Task TakePicture()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable ||
                    !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await UserDialogs.AlertAsync(TranslationManager.Translate("NoCameraAvailable"), TranslationManager.Translate("NoCamera"), TranslationManager.Translate("OKButton"));
                    return;
                }

                // Takes a rear-camera photo at medium size and compression quality 92, without
                // saving it to the album or keeping metadata.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    DefaultCamera = CameraDevice.Rear,
                    SaveToAlbum = false,
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 92,
                    SaveMetaData = false
                });

                // Null means the user left the camera without taking a photo.
                if (file == null) return;

                try
                {
                    using (UserDialogs.Loading(TranslationManager.Translate("GatheringVideo")))
                    {
                        // Size and preview come from this rotated stream, while UploadAttachments
                        // later rereads the file at file.Path from disk.
                        using (var stream = file.GetStreamWithImageRotatedForExternalStorage())
                        {
                            AddFileToAttachments(file.Path, stream);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures while building the attachment are logged only; the user sees no
                    // message.
                    Crashes.TrackError(e);

                }



            }
            catch (MediaPermissionException mediaException)
            {
                await UserDialogs.AlertAsync(mediaException.Message, TranslationManager.Translate("NoCamera"), TranslationManager.Translate("OKButton"));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // The toast is marshalled to the main thread so it is shown from the UI thread.
                Device.BeginInvokeOnMainThread(() => { UserDialogs.Toast(e.Message, TimeSpan.FromSeconds(5)); });

            }
        }




        /// <summary>
        /// Follows the same steps as TakePicture but checks IsTakeVideoSupported and records a
        /// video file.
        /// </summary>
        private async Task TakeVideo()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
                {
                    await UserDialogs.AlertAsync(TranslationManager.Translate("NoCameraAvailable"), TranslationManager.Translate("NoCamera"), TranslationManager.Translate("OKButton"));
                    return;
                }
                var file = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
                {
                    DefaultCamera = CameraDevice.Rear,
                    SaveToAlbum = false,
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 92,
                    SaveMetaData = false

                });
                if (file == null) return;

                try
                {
                    using (UserDialogs.Loading(TranslationManager.Translate("GatheringVideo")))
                    {
                        using (var stream = file.GetStreamWithImageRotatedForExternalStorage())
                        {
                            AddFileToAttachments(file.Path, stream);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Crashes.TrackError(exception);

                }


            }
            catch (MediaPermissionException mediaException)
            {
                await UserDialogs.AlertAsync(mediaException.Message, TranslationManager.Translate("NoCamera"), TranslationManager.Translate("OKButton"));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                Device.BeginInvokeOnMainThread(() => { UserDialogs.Toast(e.Message, TimeSpan.FromSeconds(5)); });

            }
        }


        /// <summary>
        /// Lets the user pick several photos at once and adds each one as its own attachment.
        /// </summary>
        private async Task SelectPhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await UserDialogs.AlertAsync(TranslationManager.Translate("PermissionNotGrantedToPhotos"), TranslationManager.Translate("PhotosNotSupported"), TranslationManager.Translate("OKButton"));
                    return;
                }
                var mediaFiles = await CrossMedia.Current.PickPhotosAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 92
                });
                // Returns when nothing was picked, whether the result is null or an empty list.
                if (mediaFiles == null || mediaFiles.Count < 1) return;

                try
                {
                    using (UserDialogs.Loading(TranslationManager.Translate("GatheringPhoto")))
                    {
                        foreach (var file in mediaFiles)
                        {
                            using (var stream = file.GetStreamWithImageRotatedForExternalStorage())
                            {
                                AddFileToAttachments(file.Path, stream);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }

            }
            catch (MediaPermissionException mediaException)
            {
                await UserDialogs.AlertAsync(mediaException.Message, TranslationManager.Translate("PhotosNotSupported"), TranslationManager.Translate("OKButton"));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }


        }



        /// <summary>
        /// Picks a single video from the gallery and adds it through the same path as the camera
        /// flows.
        /// </summary>
        private async Task SelectVideo()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsPickVideoSupported)
                {
                    await UserDialogs.AlertAsync(TranslationManager.Translate("PermissionNotGrantedToVideos"), TranslationManager.Translate("VideosNotSupported"), TranslationManager.Translate("OKButton"));
                    return;
                }

                var file = await CrossMedia.Current.PickVideoAsync();
                if (file == null) return;

                try
                {
                    using (UserDialogs.Loading(TranslationManager.Translate("GatheringVideo")))
                    {
                        using (var stream = file.GetStreamWithImageRotatedForExternalStorage())
                        {
                            AddFileToAttachments(file.Path, stream);
                        }
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);

                }

            }
            catch (MediaPermissionException mediaException)
            {
                await UserDialogs.AlertAsync(mediaException.Message, TranslationManager.Translate("PhotosNotSupported"), TranslationManager.Translate("OKButton"));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// attachment.Category is read after Url and Name are set and decides which preview, if
        /// any, is built.
        /// </summary>
        private void AddFileToAttachments(string fullPathToFile, Stream stream)
        {
            var size = stream.Length;
            var attachment = new Attachment
            {
                Url = fullPathToFile,
                Size = size,
                Name = Path.GetFileName(fullPathToFile)
            };


            switch (attachment.Category)
            {
                case AttachmentCategory.Image:
                    // The image is copied into an array so the ImageSource factory can create a
                    // fresh MemoryStream each time it runs, even after the caller has disposed the
                    // original stream.
                    byte[] bytes = new byte[stream.Length];
                    // Rewinds in case the stream was already read.
                    stream.Position = 0;
                    stream.Read(bytes, 0, (int)stream.Length);
                    attachment.ImagePreview = ImageSource.FromStream(() => new MemoryStream(bytes));
                    break;
                case AttachmentCategory.Video:
                    // Video thumbnails are generated from the file path rather than from the
                    // stream.
                    attachment.ImagePreview = _videoThumbnailService.GenerateThumbImage(fullPathToFile);
                    break;
            }

            // Other categories get no preview but are still listed and uploaded.
            Attachments.Add(attachment);
        }


        /// <summary>
        /// Runs the attachments one at a time. Each one is sent through its own upload link,
        /// requested by file extension, and only the uploads that succeed are recorded for the
        /// comment request.
        /// </summary>
        private async Task UploadAttachments()
        {
            foreach (var attachment in Attachments)
            {
                AlertAttachmentUploadLinkResponse uploadLink;
                // The response body is streamed straight into the JSON reader, and the response is
                // disposed once the link is deserialized.
                using (var res = await ApiManager.GetAlertAttachmentUploadlink(_alertInfo.AlertId, attachment.Extension))
                {
                    using (var stream = await res.Content.ReadAsStreamAsync())
                    using (var sr = new StreamReader(stream))
                    using (JsonReader reader = new JsonTextReader(sr))
                        uploadLink = _serializer.Deserialize<AlertAttachmentUploadLinkResponse>(reader);
                }

                // A missing link skips this attachment without uploading it.
                if (uploadLink == null) continue;
                var uploadRes = await UploadAttachmentAsync(uploadLink.PresignedUrl, attachment.Url, uploadLink.Key);

                if (!uploadRes) continue;
                // The DTO's Url holds the storage key from the link response, not the local path.
                _uploadedAttachments.Add(new AttachmentDto
                {
                    Name = attachment.Name,
                    Url = uploadLink.Key,
                    Size = attachment.Size,
                });
            }


        }


        /// <summary>
        /// Reads the whole file into memory; a read failure or a failed upload both give false.
        /// </summary>
        private static async Task<bool> UploadAttachmentAsync(string uploadUrl, string fullPathToFile, string fileName)
        {
            try
            {
                return await UploadAttachmentAsync(uploadUrl, File.ReadAllBytes(fullPathToFile), fileName);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Puts the data on an upload link; false for any failure.
        /// </summary>
        internal static async Task<bool> UploadAttachmentAsync(string uploadUrl, byte[] data, string fileName)
        {
            try
            {
                // URLs on the blob storage host that parse as absolute URIs are uploaded with a
                // BlockBlobClient built from the URI alone, so fileName plays no part in this
                // branch.
                if (uploadUrl.Contains("blob.core.windows.net") && Uri.TryCreate(uploadUrl, UriKind.Absolute, out var uri))
                {
                    var client = new BlockBlobClient(uri);

                    using (var stream = new MemoryStream(data))
                    {
                        await client.UploadAsync(stream);
                        return true;
                    }
                }

                // Otherwise the raw bytes are PUT with a form-data content disposition named
                // "file" carrying fileName, and an octet-stream content type.
                using var fileStreamContent = new ByteArrayContent(data);
                fileStreamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = "file",
                    FileName = fileName
                };
                fileStreamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                // A new HttpClient is created for each upload and disposed when the method
                // returns.
                using var client1 = new HttpClient();
                var res = await client1.PutAsync(uploadUrl, fileStreamContent);
                // Success means a 2xx status; anything else, or any exception, gives false.
                return  res.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }

        }

        #region Commands


        /// <summary>
        /// Clears the text and both attachment lists before closing, so no draft state is left on
        /// the view model.
        /// </summary>
        public AsyncCommand CancelComment
        {
            get => new AsyncCommand(async () =>
            {
                NewComment = "";
                _uploadedAttachments.Clear();
                Attachments.Clear();
                await _navigation.PopAllPopupAsync();
            });
        }



        /// <summary>
        /// The command parameter is the Attachment to remove; any other or null parameter is
        /// ignored.
        /// </summary>
        public Command RemoveAttachment => new Command((item) =>
        {
            var attachment = item as Attachment;
            if (attachment != null) Attachments.Remove(attachment);

        });


        #endregion
    }
}
