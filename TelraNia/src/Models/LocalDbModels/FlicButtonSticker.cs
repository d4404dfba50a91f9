using SQLite;

namespace TelraNia.Models.LocalDbModels
{
    /// <summary>
    /// The sticker chosen for a Flic button, one row per button.
    /// </summary>
    public class FlicButtonSticker
    {
        [PrimaryKey]
        public string ButtonId { get; set; }

        public string StickerName { get; set; }
    }
}
