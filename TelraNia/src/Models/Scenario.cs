/*
 * Scenario with ownership ids, name, description, alert content and type, a sort index, a position
 * flag and attachments. It carries no JSON attributes, unlike the nested AlertData.
 */
using System;
using System.Collections.Generic;
using TelraNia.Models.Enums;
using TelraNia.ViewModels;

namespace TelraNia.Models
{
    public class Scenario
    {
        public long Id { get; set; }

        public DateTimeOffset? Created { get; set; }

        public long FolderId { get; set; }

        public long CustomerId { get; set; }

        public long UserId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public AlertData AlertData { get; set; }

        public AlertType AlertType { get; set; }

        public int SortIndex { get; set; }
        public bool IncludePosition { get; set; }

        public List<AttachmentDto> Attachments { get; set; }

        /// <summary>
        /// False when Attachments is null or empty, and true from one item on. For example, null
        /// gives false, an empty list gives false and one attachment gives true.
        /// </summary>
        public bool HasAttachments
        {
            get
            {
                return this.Attachments != null && this.Attachments.Count > 0;
            }
        }
    }
}
