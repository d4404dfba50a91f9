/*
 * Shows a full-screen alarm over the lock screen for an alert passed in the launching intent, and
 * keeps the CPU awake with a timed partial wake lock while it is open. The alert arrives as the
 * "alert" serializable extra, whose string form is deserialized into an AlertDto that fills the
 * icon, title and message. Dragging the slider past 70 of 100 dismisses the alarm: it cancels the
 * matching notification, releases the wake lock, stops the flashlight blink, restores audio
 * through NotificationVolumeOverride and hands the alert to MainActivity through MessagingCenter.
 * Tapping the background toggles a hidden or shown state whose second step runs 300 ms later on a
 * Handler, and SetupBackground must run before either step because both use fullscreenBackground.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.AppCompat.App;
using AndroidX.ConstraintLayout.Widget;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using TelraNia.Models;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;

namespace TelraNia.Droid
{
    /// <summary>
    /// SingleTop sends a new launch to the existing instance when it is already on top, and the
    /// listed configuration changes do not recreate the activity.
    /// </summary>
    [Activity(Label = "JalreNix", Icon = "@drawable/icon", Theme = "@style/FullscreenTheme", MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class FullscreenAlarmActivity : AppCompatActivity
    {
        private const string Tag = "***FullscreenAlarmActivity***";
		/// <summary>
		/// Built without a looper argument, so it posts to the thread that constructs the activity;
		/// the same callbacks are posted and removed so a pending opposite step can be cancelled.
		/// </summary>
		private readonly Handler mHideHandler = new Handler();
		private ConstraintLayout fullscreenBackground;

		/// <summary>
		/// Held from OnCreate until the slider unlocks, or until its timeout runs out.
		/// </summary>
		private PowerManager.WakeLock wakeLock;

		private const int UI_ANIMATION_DELAY = 300;
		private const string LOCK = "LOCK";

		/// <summary>
		/// The slider runs from 0 to UNLOCK_MAX; only progress above UNLOCK_THRESHOLD unlocks, so
		/// releasing at 70 snaps back to 0 while reaching 71 completes.
		/// </summary>
		private const int UNLOCK_MAX = 100;
        private const int UNLOCK_THRESHOLD = 70;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			try
			{
                base.OnCreate(savedInstanceState);

                // Starts true, so the first background tap takes the Hide path.
                mVisible = true;

				RequestWindowFeature(WindowFeatures.NoTitle);
                var powerManager = (PowerManager)GetSystemService(PowerService);
				if (powerManager != null)
				{
					wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, LOCK);
					// The timeout is in milliseconds, so the lock frees itself after 10 minutes
					// even if the alarm is never dismissed.
					wakeLock.Acquire(600000);
				}

                // These flags let the window appear above the keyguard and switch the screen on.
                this.Window.AddFlags(WindowManagerFlags.DismissKeyguard | WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn);

				SetContentView(Resource.Layout.fullscreen_alarm);

                ImageView mImageView = (ImageView)FindViewById(Resource.Id.alert_icon);


				TextView mTitleTextView = (TextView)FindViewById(Resource.Id.alert_title);
				TextView mMessageTextView = (TextView)FindViewById(Resource.Id.alert_message);

                // If the extra is absent, the call on it throws, and the catch below reports and
                // rethrows.
                Java.IO.ISerializable serializableExtra = this.Intent.GetSerializableExtra("alert");
                Log.Debug(Tag, $"Extra string:{serializableExtra.GetType()} {serializableExtra}");
                
                // The extra's string form must be the JSON of an AlertDto; JSON that yields null
                // leaves the layout's default text and icon.
                global::TelraNia.Models.AlertDto alert = JsonConvert.DeserializeObject<AlertDto>(serializableExtra.ToString());

                Log.Debug(Tag, $"alert: {alert?.AlertId} {alert?.Message}");

                if (alert != null)
				{
					// Only the type "sos" picks the sos drawable; any other value, null included,
					// picks dispatch.
					int icon = (alert.AlertType == "sos") ? Resource.Drawable.sos : Resource.Drawable.dispatch;
					Drawable drawable = ContextCompat.GetDrawable(this, icon);
                    mImageView.SetImageDrawable(drawable);
                    mTitleTextView.Text = alert.Title;
					mMessageTextView.Text = alert.Message;
				}
				if (ActionBar != null)
				{
                    ActionBar.Hide();
				}
				SetupBackground();
				SetupUnlocker(alert);
            }
            catch (Exception ex){
                // Reported to App Center and logged, then rethrown so creation still fails rather
                // than showing a half-built screen.
                Crashes.TrackError(ex);
                Log.Debug(Tag, $"Exception: {ex.Message} {ex.StackTrace}");
                throw;
            }
		}

        private void SetupBackground()
		{
            fullscreenBackground = (ConstraintLayout)FindViewById(Resource.Id.fullscreen_background);
			
			int red = ContextCompat.GetColor(this, Resource.Color.alertColor);
			// GetColor returns a packed colour int, which is wrapped in a Color for the
			// background.
			fullscreenBackground.SetBackgroundColor(new Android.Graphics.Color(red));

			fullscreenBackground.Click += delegate
			{
				Toggle();
			};
            SetSystemUiVisibility();
		}

		void SetSystemUiVisibility()
		{
			// ImmersiveSticky lets a swipe reveal the bars briefly, after which they hide again.
			fullscreenBackground.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LowProfile | SystemUiFlags.Fullscreen | SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.ImmersiveSticky | SystemUiFlags.HideNavigation);
		}

		/// <summary>
		/// finished and thumbDown are locals captured by all three slider handlers, so they hold
		/// the unlock state for this one slider.
		/// </summary>
		private void SetupUnlocker(AlertDto alert)
		{
			SeekBar mSlider = (SeekBar)FindViewById(Resource.Id.slider);
			bool finished = false;
			Drawable defaultThumb = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.scrubber_control_selector_inbound, Theme);
			Drawable touchThumb = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.scrubber_control_selector_outbound, Theme);
			mSlider.SetThumb(defaultThumb);
			mSlider.Max = UNLOCK_MAX;
			bool thumbDown = false;
			mSlider.StartTrackingTouch += (object sender, SeekBar.StartTrackingTouchEventArgs e) =>
			{
				mSlider.SetThumb(touchThumb);
				thumbDown = true;
			};
			mSlider.StopTrackingTouch += (object sender, SeekBar.StopTrackingTouchEventArgs e) =>
			{
				mSlider.SetThumb(defaultThumb);
				thumbDown = false;
				// A release above the threshold is left alone because ProgressChanged has already
				// driven the slider to 100.
				if (mSlider.Progress <= UNLOCK_THRESHOLD)
				{
					SetSliderProgress(mSlider, 0);
				}
			};
			mSlider.ProgressChanged += (object sender, SeekBar.ProgressChangedEventArgs e) =>
		   {
			   // FromUser ignores the changes made by SetSliderProgress, and finished makes the
			   // unlock work run once.
			   if (!finished && e.FromUser)
			   {
				   if (mSlider.Progress > UNLOCK_THRESHOLD)
				   {
					   SetSliderProgress(mSlider, UNLOCK_MAX);

						string alerterNotification = this.Intent.GetStringExtra("AlerterNotification");
						int notificationId = this.Intent.GetIntExtra("notificationId", -1);
						// The notification is cancelled by its tag and id only when both extras
						// are present and the tag matches.
						if (notificationId != -1 && alerterNotification != null && alerterNotification.Equals("AlerterNotification"))
						{
							var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
							if (notificationManager != null) {
                                Console.WriteLine(Tag + " Cancel notifications");
								notificationManager.Cancel(alerterNotification, notificationId);
							}
						}

						finished = true;
						lock (LOCK)
						{
							// Release on a lock that is no longer held, for example after its
							// timeout, throws, so IsHeld is checked first; a failed release clears
							// the field.
							if (wakeLock != null && wakeLock.IsHeld)
							{
                                try
                                {
									wakeLock.Release();
								}
								catch (Exception)
								{
									wakeLock = null;
								}
							}
						}

						NativeFlashlight.Stop();

						NotificationVolumeOverride.Reset(this);

						GoToTimeline(alert);
					}
                    else
					{
						// Changes that arrive while no touch is tracked snap back to 0; during a
						// drag the thumb stays where the finger is.
						if (!thumbDown)
						{
							SetSliderProgress(mSlider, 0);
						}
					}
				}
		   };
		}

		static void SetSliderProgress(SeekBar slider, int progress)
		{
			// The animated SetProgress overload exists from API 24; older versions jump straight
			// to the value.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
			{
				slider.SetProgress(progress, true);
			}
			else
			{
				slider.Progress = progress;
			}
		}

		/// <summary>
		/// Runs UI_ANIMATION_DELAY ms after Hide to reapply the immersive flags.
		/// </summary>
		private void HidePart2Runnable()
		{
			SetSystemUiVisibility();
		}

		private void GoToTimeline(AlertDto alert)
		{
			Intent i;
			i = new Intent(this, typeof(MainActivity));
			StartActivity(i);
			// Subscribers must listen for "NotificationTapped" with a string sender and an
			// AlertDto argument, which is null when the extra did not deserialize.
			MessagingCenter.Send("", "NotificationTapped", alert);
			Finish();
		}

		private void ShowPart2Runnable()
		{
			if (ActionBar != null)
			{
				ActionBar.Show();
			}
		}

		private bool mVisible;

		private void Toggle()
		{
			if (mVisible)
			{
				Hide();
			}
			else
			{
				Show();
			}
		}

		private void Hide()
		{
			if (ActionBar != null)
			{
				ActionBar.Hide();
			}
			mVisible = false;
			// Removing the pending show step stops a quick hide-after-show from bringing the
			// action bar back.
			mHideHandler.RemoveCallbacks(ShowPart2Runnable);
			mHideHandler.PostDelayed(HidePart2Runnable, UI_ANIMATION_DELAY);
		}

		private void Show()
		{
			SetSystemUiVisibility();
			mVisible = true;
			// Removing the pending hide step stops it from undoing this show.
			mHideHandler.RemoveCallbacks(HidePart2Runnable);
			mHideHandler.PostDelayed(ShowPart2Runnable, UI_ANIMATION_DELAY);
		}
    }
}
