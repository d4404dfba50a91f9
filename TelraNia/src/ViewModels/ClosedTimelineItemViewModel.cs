/*
 * Wraps one timeline entry of a closed alert for display, exposing its fields as read-only
 * properties and turning its attachments into AttachmentViewModel items. The constructor first
 * swaps the raw mission-closed marker for translated text and then builds the attachment list.
 * Image and video previews are made on background tasks and swapped in on the main thread after
 * the list is already filled.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Enums;
using TelraNia.Resources;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    public class ClosedTimelineItemViewModel
    {
        private IUserDialogs _userDialogs;
        private TimelineItem TimelineItem;
        public string AlertType;
        private readonly IVideoThumbnailService _videoThumbnailService;

        public ClosedTimelineItemViewModel(IUserDialogs userDialogs, TimelineItem timeline, string alertType)
        {
            _userDialogs = userDialogs;
            AlertType = alertType;
            TimelineItem = timeline;
            _videoThumbnailService = DependencyService.Get<IVideoThumbnailService>();

            // Only mission alarms that carry this exact marker text get the translated closing
            // comment, and Message reads from the same item, so it shows the translation.
            if (alertType == "missionAlarm" && timeline.Message == "MissionAlarmClosed")
            {
                timeline.Message = TranslationManager.Translate("MissionClosedComment");
            }
            // With no attachments, ProcessAttachments is never called and ProcessedAttachments
            // stays null.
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
        /// Year, month and day digits with the time dropped, so items of the same day share a key
        /// and string order matches day order.
        /// </summary>
        public string CreatedSort => TimelineItem.Created.ToString("yyyyMMdd", AppResources.Culture);
        public string Message => TimelineItem.Message;
        public string UserName => TimelineItem.UserName;
        public List<AttachmentDto> Attachments => TimelineItem.Attachments;
        /// <summary>
        /// Lower-cases first, so "Comment" and "COMMENT" both count.
        /// </summary>
        public bool IsComment => TimelineItem.MessageType.ToLower().Equals("comment");
        public bool HasAttachments => TimelineItem.Attachments?.Count > 0;
        public string SenderImageUrl => TimelineItem.UserProfilePhoto;

        public ObservableCollection<AttachmentViewModel> ProcessedAttachments { get; set; }
        private void ProcessAttachments()
        {
            ProcessedAttachments = new ObservableCollection<AttachmentViewModel>();
            // Entries without a presigned URL are skipped, so the collection can be shorter than
            // Attachments.
            foreach (var attachmentDto in TimelineItem.Attachments.Where(a => !string.IsNullOrEmpty(a.PresignedUrl)))
            {
                var attachment = new Attachment { Url = attachmentDto.PresignedUrl, Name = attachmentDto.Name, Size = attachmentDto.Size };
                var attachmentViewModel = new AttachmentViewModel(attachment);

                // Each view model is added below right away with a plain Attachment. For images
                // and videos, a copy that carries ImagePreview replaces it later, so list order
                // follows Attachments and not the order in which previews finish.
                if (attachment.Category == AttachmentCategory.Image)
                {
                    Task.Run(() =>
                    {
                        ImageSource imagePreview = ImageSource.FromUri(attachment.Uri);
                        Attachment attachmentWithImagePreview = new Attachment { Url = attachmentDto.PresignedUrl, Name = attachmentDto.Name, Size = attachmentDto.Size, ImagePreview = imagePreview };
                        Device.BeginInvokeOnMainThread(() => attachmentViewModel.Attachment = attachmentWithImagePreview);
                    });
                }
                else if (attachment.Category == AttachmentCategory.Video)
                {
                    Task.Run(() =>
                    {
                        // Video previews come from the thumbnail service, which is given the
                        // attachment URL, rather than from loading the URL as an image.
                        ImageSource imagePreview = _videoThumbnailService.GenerateThumbImage(attachment.Url);
                        Attachment attachmentWithImagePreview = new Attachment { Url = attachmentDto.PresignedUrl, Name = attachmentDto.Name, Size = attachmentDto.Size, ImagePreview = imagePreview };
                        Device.BeginInvokeOnMainThread(() => attachmentViewModel.Attachment = attachmentWithImagePreview);
                    });
                }
                ProcessedAttachments.Add(attachmentViewModel);
            }
        }

    }
}
