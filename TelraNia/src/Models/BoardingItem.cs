/*
 * Describes one onboarding page: its title, text, image, and an animation file that may loop.
 */
namespace TelraNia.Models
{
    public class BoardingItem
    {
        public string Id { get; set; }
        public string Image { get; set; }
        public string Text { get; set; }
        public string AnimationFile { get; set; }
        public bool LoopAnimation { get; set; }
        public string Title { get; set; }
    }
}
