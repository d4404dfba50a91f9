/*
 * List cell built from compiled XAML that holds an image URL and raises a change notice only when
 * that URL changes.
 */
using FFImageLoading.Transformations;
using Xamarin.Forms.PancakeView;
using TelraNia.Helpers.CacheFactories;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views.Templates {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TeamMemberItemView : ViewCell {

    string _imageUrl;
    public string ImageUrl {
      get => _imageUrl;
      set {
        // Ordinal, null-safe comparison, so re-assigning the same URL or null again sends no
        // notice.
        if (string.Equals(_imageUrl, value)) return;
        _imageUrl = value;
        OnPropertyChanged();
      }
    }

    public TeamMemberItemView() {
      InitializeComponent();
    }
  }
}
