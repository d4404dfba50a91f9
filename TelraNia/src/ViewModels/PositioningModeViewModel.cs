/*
 * Lets the user pause positioning (no-pos mode) for a chosen interval and shows a live countdown
 * of the time left. The pause is kept in the session user's NoPosStopTimeStamp, with
 * DateTime.MinValue meaning off. Choosing an interval turns its value into a stop time through
 * GetStopTime and writes the user back to the cache. A one-second timer re-reads that timestamp on
 * each tick, so a new choice or StopNoPosMode reaches a running countdown without restarting it.
 * _countdownGeneration ties each timer to one start, so a later start or ViewIsDisappearing stops
 * older timers at their next tick.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Acr.UserDialogs;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Resources;
using FreshMvvm;
using Humanizer;
using Humanizer.Localisation;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class PositioningModeViewModel : BaseViewModel
    {
        private readonly IUserSession _userSession;
        private readonly CultureInfo _culture;
        /// <summary>
        /// Incremented by every countdown start and every disappearance; a timer keeps running only
        /// while the value it captured at its start is still current.
        /// </summary>
        private int _countdownGeneration;

        private bool _noPosModeEnabled;
        public bool NoPosModeEnabled
        {
            get { return _noPosModeEnabled; }
            set
            {
                if (_noPosModeEnabled == value) return;

                _noPosModeEnabled = value;
                RaisePropertyChanged("NoPosModeEnabled");
            }
        }

        private List<TimeInterval> _noPosModeIntervals;
        public List<TimeInterval> NoPosModeIntervals
        {
            get { return _noPosModeIntervals; }
            set
            {
                if (Equals(_noPosModeIntervals, value)) return;
                _noPosModeIntervals = value;
                RaisePropertyChanged("NoPosModeIntervals");
            }
        }

        private TimeInterval selectedNoPosModeInterval;
        /// <summary>
        /// A non-null choice enables the mode, recomputes the stop time from now, saves the user
        /// and starts a countdown if none is running. Setting null only updates the property, so
        /// turning the mode off happens in StopNoPosMode or in the timer.
        /// </summary>
        public TimeInterval SelectedNoPostModeInterval
        {
            get { return selectedNoPosModeInterval; }
            set
            {
                if (Equals(selectedNoPosModeInterval, value)) return;
                selectedNoPosModeInterval = value;
                RaisePropertyChanged("SelectedNoPostModeInterval");

                if (selectedNoPosModeInterval != null)
                {
                    NoPosModeEnabled = true;

                    // The current stop time is passed along so that a value GetStopTime has no
                    // case for leaves it unchanged.
                    _userSession.User.NoPosStopTimeStamp = GetStopTime(selectedNoPosModeInterval.Value, _userSession.User.NoPosStopTimeStamp);

                    _userSession.InsertUserIntoCache();

                    // A countdown that is already running picks up the new stop time on its next
                    // tick, so no second timer is started.
                    if (!PrivacyModeCountdownIsRunning)
                    {
                        StartPrivacyModeCountdown();
                    }
                }
            }
        }

        private bool privacyModeCountdownIsRunning;
        public bool PrivacyModeCountdownIsRunning
        {
            get { return privacyModeCountdownIsRunning; }
            set
            {
                if (privacyModeCountdownIsRunning == value) return;
                privacyModeCountdownIsRunning = value;
                RaisePropertyChanged("PrivacyModeCountdownIsRunning");
            }
        }

        private string remainingNoPosTimeString;
        public string RemainingNoPosTimeString
        {
            get { return remainingNoPosTimeString; }
            set
            {
                if (String.Equals(remainingNoPosTimeString, value)) return;

                remainingNoPosTimeString = value;
                RaisePropertyChanged("RemainingNoPosTimeString");
            }
        }

        private CultureInfo humanizerCulture;
        public CultureInfo HumanizerCulture
        {
            get { return humanizerCulture; }
            set
            {
                if (Equals(humanizerCulture, value))
                    return;

                humanizerCulture = value;
                RaisePropertyChanged(nameof(this.HumanizerCulture));
            }
        }

        readonly Newtonsoft.Json.JsonSerializer _serializer = new Newtonsoft.Json.JsonSerializer();

        public PositioningModeViewModel(IUserSession userSession, IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
            _culture = new CultureInfo("en-US");
        }

        public override async void Init(object initData)
        {
            base.Init(initData);

            // Humanizer text follows the two-letter language of the resources culture; for
            // example, de-DE gives de.
            HumanizerCulture = new CultureInfo(AppResources.Culture.TwoLetterISOLanguageName);

            PopulatNoPosModeIntervals();

            // Any stop time later than MinValue counts as enabled.
            NoPosModeEnabled = _userSession.User.NoPosStopTimeStamp > DateTime.MinValue;

            if (NoPosModeEnabled)
            {
                if (_userSession.User.NoPosStopTimeStamp <= DateTime.MinValue)
                {
                    if (this.SelectedNoPostModeInterval == null)
                    {
                        var picker = this.CurrentPage.FindByName<Picker>("NoPosModePicker");
                        if (picker != null)
                        {
                            picker.Focus();
                        }
                        return;
                    }

                    _userSession.User.NoPosStopTimeStamp = DateTime.Now.AddHours(selectedNoPosModeInterval.Value);
                    _userSession.InsertUserIntoCache();
                }

                if (!PrivacyModeCountdownIsRunning)
                {
                    StartPrivacyModeCountdown();
                }
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Restarts the countdown that ViewIsDisappearing ended, when the page shows again
            // while the mode is on.
            if (NoPosModeEnabled && !PrivacyModeCountdownIsRunning)
            {
                StartPrivacyModeCountdown();
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            // Ends the running countdown and clears the flag so the next appearance, Init or
            // selection starts a countdown again.
            _countdownGeneration++;
            PrivacyModeCountdownIsRunning = false;
        }

        /// <summary>
        /// The stop time for an interval value; an unknown value keeps the current stop time.
        /// </summary>
        internal static DateTime GetStopTime(int intervalValue, DateTime current)
        {
            switch (intervalValue)
            {
                case 1:
                    return DateTime.Now.AddMinutes(30);
                case 2:
                    return DateTime.Now.AddHours(1);
                case 3:
                    return DateTime.Now.AddHours(4);
                case 4:
                    // Midnight at the start of tomorrow, which is the end of today.
                    return DateTime.Now.AddDays(1).Date;
                case 5:
                    // On a Wednesday (3): (1 - 3 + 7) % 7 = 5 days; on a Sunday (0) it is 1. On a
                    // Monday the result 0 becomes 7, so the pause runs until the following Monday
                    // instead of ending at once.
                    int daysTillNextMonday = ((int)DayOfWeek.Monday - (int)DateTime.Now.DayOfWeek + 7) % 7;
                    if (daysTillNextMonday == 0)
                        daysTillNextMonday = 7;
                    return DateTime.Today.AddDays(daysTillNextMonday).Date;
                case 6:
                    // A stop time a hundred years ahead; the countdown shows it as the
                    // UntilFurtherNotice text because it is more than seven days away.
                    return DateTime.Today.AddYears(100);
                default:
                    return current;
            }
        }

        private void PopulatNoPosModeIntervals()
        {
            NoPosModeIntervals = CreateIntervals();
        }

        /// <summary>
        /// The six pause choices; GetStopTime turns their values into stop times.
        /// </summary>
        internal static List<TimeInterval> CreateIntervals()
        {
            // The Value numbers must match the cases in GetStopTime, which keeps the current stop
            // time for any other value.
            var intervals = new List<TimeInterval>();
            intervals.Add(new TimeInterval()
            {
                Value = 1,
                LocalizedValue = TranslationManager.Translate("30Minutes")
            });
            intervals.Add(new TimeInterval()
            {
                Value = 2,
                LocalizedValue = TranslationManager.Translate("1Hour")
            });
            intervals.Add(new TimeInterval()
            {
                Value = 3,
                LocalizedValue = TranslationManager.Translate("4Hours")
            });
            intervals.Add(new TimeInterval()
            {
                Value = 4,
                LocalizedValue = TranslationManager.Translate("Today")
            });
            intervals.Add(new TimeInterval()
            {
                Value = 5,
                LocalizedValue = TranslationManager.Translate("ThisWeek")
            });
            intervals.Add(new TimeInterval()
            {
                Value = 6,
                LocalizedValue = TranslationManager.Translate("UntilFurtherNotice")
            });

            return intervals;
        }

        private void StartPrivacyModeCountdown()
        {
            Console.WriteLine($"{Tag} Starting PrivacyModeCountdown");

            // Computed once here, and the first tick checks this value before recomputing, so a
            // stop time already in the past ends the timer on that tick.
            TimeSpan remainingNoPosTime = _userSession.User.NoPosStopTimeStamp - DateTime.Now;

            PrivacyModeCountdownIsRunning = true;
            int generation = ++_countdownGeneration;

            // The callback runs every second for as long as it returns true.
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // A newer start or a disappearance has changed the generation, so this timer
                // stops.
                if (generation != _countdownGeneration)
                {
                    return false;
                }

                if (remainingNoPosTime.TotalMilliseconds <= 0)
                {
                    PrivacyModeCountdownIsRunning = false;
                    return false;
                }

                remainingNoPosTime = _userSession.User.NoPosStopTimeStamp - DateTime.Now;
                if (remainingNoPosTime.TotalMilliseconds > 0)
                {
                    // Anything more than seven days away, such as the hundred-year choice, is
                    // shown as the lower-cased UntilFurtherNotice text.
                    if(remainingNoPosTime > TimeSpan.FromDays(7))
                    {
                        RemainingNoPosTimeString = TranslationManager.Translate("UntilFurtherNotice").ToLower();
                    }
                    else
                    {
                        // Shows the two largest units between days and seconds: in English, 1 h 29
                        // min 59 s becomes "1 hour, 29 minutes" and 5 days 3 hours becomes "5
                        // days, 3 hours".
                        RemainingNoPosTimeString = remainingNoPosTime.Humanize(2, HumanizerCulture, TimeUnit.Day, TimeUnit.Second);
                    }
                }
                else
                {
                    // The pause has run out, so the mode is turned off. remainingNoPosTime now
                    // holds this non-positive value, so the next tick clears the running flag and
                    // stops the timer.
                    NoPosModeEnabled = false;
                    SelectedNoPostModeInterval = null;
                }

                return true;
            });
        }

        public Command StopNoPosMode
        {
            get
            {
                // Resets the stop time to MinValue, the value Init reads as off, and saves the
                // user. A running countdown then sees a past time: one tick clears the mode and
                // the selection, and the following tick stops the timer.
                return new Command(async () =>
                {
                    NoPosModeEnabled = false;
                    _userSession.User.NoPosStopTimeStamp = DateTime.MinValue;
                    _userSession.InsertUserIntoCache();
                    SelectedNoPostModeInterval = null;
                });
            }
        }
    }
}
