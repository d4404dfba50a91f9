/*
 * Backs an onboarding screen. The constructor builds three fixed slides, each with an image, a
 * non-looping animation file and a translated title and text, and creates the Start command. Start
 * runs PerformStart, which navigates to StartViewModel. Init clears IsBeta whenever the page is
 * initialised. Each property setter raises a change notification only when the value actually
 * changes.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using TelraNia.Helpers;
using TelraNia.Models;
using Xamarin.CommunityToolkit.ObjectModel;

namespace TelraNia.ViewModels
{
    public class BoardingViewModel : BaseViewModel
    {
        private ObservableCollection<BoardingItem> _boardingItems;
        private ICommand _start;
        private bool _isBeta;

        public ObservableCollection<BoardingItem> BoardingItems
        {
            get { return _boardingItems; }
            set
            {
                // The static Equals compares collections by reference, so setting the same
                // instance again raises nothing. Adding or removing items is announced by the
                // collection's own events, not by this setter.
                if (Equals(_boardingItems, value))
                {
                    return;
                }

                _boardingItems = value;
                RaisePropertyChanged(nameof(BoardingItems));
            }
        }

        public ICommand Start
        {
            get { return _start; }
            set
            {
                // Assigning the same command instance again is ignored and raises no notification.
                if (Equals(_start, value))
                {
                    return;
                }

                _start = value;
                RaisePropertyChanged(nameof(Start));
            }
        }

        public bool IsBeta
        {
            get { return _isBeta; }
            set
            {
                // A plain value comparison: for example, setting false while it is already false
                // raises no PropertyChanged event.
                if (_isBeta == value)
                {
                    return;
                }

                _isBeta = value;
                RaisePropertyChanged(nameof(IsBeta));
            }
        }

        public BoardingViewModel(IUserDialogs userDialogs) : base(userDialogs)
        {
            // The command wraps PerformStart and runs it asynchronously each time it executes.
            Start = new AsyncCommand(PerformStart);

            BoardingItems = new ObservableCollection<BoardingItem>
            {
                new BoardingItem
                {
                    // Slides appear in list order. Translate is called once here, so titles and
                    // texts keep the language in effect when the view model was built.
                    Id = "boarding1",
                    Image = "boardingimage_city.png",
                    Text = TranslationManager.Translate("BoardingScreen1Text"),
                    AnimationFile = "boarding1.json",
                    LoopAnimation = false,
                    Title = TranslationManager.Translate("BoardingScreen1Title")
                },
                new BoardingItem
                {
                    Id = "boarding2",
                    Image = "boardingimage_services.png",
                    Text = TranslationManager.Translate("BoardingScreen2Text"),
                    AnimationFile = "boarding2.json",
                    LoopAnimation = false,
                    Title = TranslationManager.Translate("BoardingScreen2Title")
                },
                new BoardingItem
                {
                    Id = "boarding3",
                    Image = "boardingimage_location.png",
                    Text = TranslationManager.Translate("BoardingScreen3Text"),
                    AnimationFile = "boarding3.json",
                    LoopAnimation = false,
                    Title = TranslationManager.Translate("BoardingScreen3Title")
                }
            };
        }

        public override void Init(object initData)
        {
            // The base runs first. IsBeta is then forced to false on every Init, whatever initData
            // holds.
            base.Init(initData);
            IsBeta = false;
        }

        private async Task PerformStart()
        {
            // The navigation task is awaited, so the command completes only after the push
            // finishes.
            await CoreMethods.PushPageModel<StartViewModel>(true);
        }
    }
}
