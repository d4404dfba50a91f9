/*
 * Wraps one TimelineItem for display in an alert timeline. It exposes the item's fields and a few
 * flags that are derived from them. When the alert type is a mission alarm and the message is the
 * closing marker, the constructor replaces the message with translated text. When the item has
 * attachments, the constructor fills ProcessedAttachments at once. Image and video entries then
 * get a preview built on a background task, which is swapped in on the main thread after the entry
 * is already in the collection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using TelraNia.Models.Enums;
using TelraNia.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    public class TimelineItemViewModel : BaseViewModel
    {
        TimelineItem TimelineItem;
        
        private ObservableCollection<AttachmentViewModel> _processedAttachments;
        private IUserDialogs _userDialogs;

        public string AlertType;
        private readonly IVideoThumbnailService _videoThumbnailService;

        public TimelineItemViewModel(IUserDialogs userDialogs, TimelineItem timeline, string alertType) : base(userDialogs)
        {
            _userDialogs = userDialogs;
            AlertType = alertType;
            TimelineItem = timeline;
            _videoThumbnailService = DependencyService.Get<IVideoThumbnailService>();
            // This writes into the TimelineItem passed in, so Message and HasMessage on this view
            // model, and any other holder of that object, see the translated text.
            if (alertType == "missionAlarm" && timeline.Message == "MissionAlarmClosed")
            {
                timeline.Message = TranslationManager.Translate("MissionClosedComment");
            }
            // For a null or empty attachment list ProcessedAttachments is never assigned and stays
            // null.
            if (timeline?.Attachments?.Count > 0)
            {
                ProcessAttachments();
            }
        }

        public long AlertId => TimelineItem.AlertId;

        public string MessageType => TimelineItem.MessageType;

        public long TimelineId => TimelineItem.TimelineId;

        public long UserId => TimelineItem.UserId;

        public DateTime Created => TimelineItem.Created;

        /// <summary>
        /// Only year, month and day are kept, as eight digits, so items from the same day share one
        /// key and ordinal string order follows date order.
        /// </summary>
        public string CreatedSort => TimelineItem.Created.ToString("yyyyMMdd", AppResources.Culture);
        public string Message => TimelineItem.Message;

        public string UserName => TimelineItem.UserName;

        public List<AttachmentDto> Attachments => TimelineItem.Attachments;

        /// <summary>
        /// Comparison is made after lowering the case, so "Comment" and "COMMENT" both count.
        /// </summary>
        public bool IsComment => TimelineItem.MessageType.ToLower().Equals("comment");

        public bool HasAttachments => TimelineItem.Attachments?.Count > 0;

        public bool HasMessage => !string.IsNullOrWhiteSpace(TimelineItem.Message);

        public bool ShowSeparator => HasAttachments && HasMessage;

        public string SenderImageUrl => TimelineItem.UserProfilePhoto;

        public ObservableCollection<AttachmentViewModel> ProcessedAttachments
        {
            get => _processedAttachments;
            set
            {
                // For a collection this is a reference comparison, so assigning the same instance
                // raises no notification.
                if (Equals(_processedAttachments, value))
                {
                    return;
                }

                _processedAttachments = value;
                RaisePropertyChanged();
            }
        }

        private void ProcessAttachments()
        {
            // Assigning through the setter notifies bindings once, and the later Add calls notify
            // through the collection itself.
            ProcessedAttachments = new ObservableCollection<AttachmentViewModel>();
            // Entries without a presigned URL are dropped, so ProcessedAttachments can hold fewer
            // items than Attachments.
            foreach (var attachmentDto in TimelineItem.Attachments.Where(a => !string.IsNullOrEmpty(a.PresignedUrl)))
            {
                var attachment = new Attachment
                {
                    Url = attachmentDto.PresignedUrl,
                    Name = attachmentDto.Name,
                    Size = attachmentDto.Size
                };
                // This view model is added to the collection straight away without a preview. The
                // background task below later replaces its Attachment with a copy that carries the
                // preview.
                var attachmentViewModel = new AttachmentViewModel(attachment);

                if (attachment.Category == AttachmentCategory.Image)
                {
                    // The copy repeats URL, name and size because the preview is set only at
                    // construction here. The assignment is marshalled to the main thread because
                    // it can update bound UI.
                    Task.Run(() =>
                    {
                        var imagePreview = ImageSource.FromUri(attachment.Uri);
                        var attachmentWithImagePreview = new Attachment
                        {
                            Url = attachmentDto.PresignedUrl,
                            Name = attachmentDto.Name,
                            Size = attachmentDto.Size,
                            ImagePreview = imagePreview
                        };

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            attachmentViewModel.Attachment = attachmentWithImagePreview;
                        });
                    });

                }
                else if (attachment.Category == AttachmentCategory.Video)
                {
                    // The thumbnail comes from the platform service resolved in the constructor
                    // and is generated from the attachment's Url off the UI thread.
                    Task.Run(() =>
                    {
                        var imagePreview = _videoThumbnailService.GenerateThumbImage(attachment.Url);
                        var attachmentWithImagePreview = new Attachment
                        {
                            Url = attachmentDto.PresignedUrl,
                            Name = attachmentDto.Name,
                            Size = attachmentDto.Size,
                            ImagePreview = imagePreview
                        };

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            attachmentViewModel.Attachment = attachmentWithImagePreview;
                        });
                    });
                }
                // Entries of any category are added, but only images and videos ever receive a
                // preview.
                ProcessedAttachments.Add(attachmentViewModel);
            }
        }
    }
}
