/*
 * Makes an alert audible by setting the ringer to normal, raising ring and notification volume to
 * their maximum and opening the interruption filter to All, saving the user's values in static
 * fields so Reset can restore them. oldRingerMode doubles as the saved flag: it is non-null only
 * between TurnItUpTo11 and Reset. Reset does nothing without saved values, and both methods log
 * and swallow their exceptions instead of throwing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace TelraNia.Droid
{
	public static class NotificationVolumeOverride
	{
		private const string Tag = "***NotificationVolumeOverride***";

		const Stream StreamType = Stream.Ring;
		const Stream NotificationStreamType = Stream.Notification;


		/// <summary>
		/// Null means no settings are saved.
		/// </summary>
		static RingerMode? oldRingerMode;
		static int oldVolume;
		static int oldNotificationVolume;
        /// <summary>
        /// Defaults to All, which Reset applies when no filter was saved, for example when the
        /// notification manager was unavailable.
        /// </summary>
        static InterruptionFilter oldInterruptionFilter = InterruptionFilter.All; 
		
		/// <summary>
		/// A second call before Reset keeps the values saved by the first call, so Reset puts back
		/// the user's own settings.
		/// </summary>
		public static void TurnItUpTo11(Context context)
		{
			try
			{
				// Read before any change, so a repeated call does not save the already raised
				// values.
				bool alreadySaved = oldRingerMode != null;
				var audio = (AudioManager)context.GetSystemService(Context.AudioService);
				if (audio != null)
				{
					if (!alreadySaved)
					{
						oldRingerMode = audio.RingerMode;
						oldVolume = audio.GetStreamVolume(StreamType);
						oldNotificationVolume = audio.GetStreamVolume(NotificationStreamType);
					}
					audio.RingerMode = RingerMode.Normal;
					// Each stream is set to its own maximum, and PlaySound plays a sound as
					// feedback.
					audio.SetStreamVolume(StreamType, audio.GetStreamMaxVolume(StreamType), VolumeNotificationFlags.PlaySound);
					audio.SetStreamVolume(NotificationStreamType, audio.GetStreamMaxVolume(NotificationStreamType), VolumeNotificationFlags.PlaySound);
				}

                var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
				if (notificationManager == null) 
				{
					return;
				}

				if (!alreadySaved)
					oldInterruptionFilter = notificationManager.CurrentInterruptionFilter;
				SetNotificationPolicy(notificationManager, InterruptionFilter.All);
                
			}
			catch (Exception ex)
			{
				Log.Debug(Tag, $"Could not turn notification volume up to 11: {ex.Message} {ex.StackTrace}");
			}
		}

		public static void Reset(Context context)
		{
			try
			{
				// A Reset with nothing saved, or a second Reset, leaves the settings untouched.
				if (oldRingerMode == null) return;

				var audio = (AudioManager)context.GetSystemService(Context.AudioService);
				if (audio != null)
				{
					audio.RingerMode = (RingerMode)oldRingerMode;
					audio.SetStreamVolume(StreamType, oldVolume, VolumeNotificationFlags.PlaySound);
					audio.SetStreamVolume(NotificationStreamType, oldNotificationVolume, VolumeNotificationFlags.PlaySound);
				}
				// Cleared after the audio restore, so the next TurnItUpTo11 saves fresh values.
				oldRingerMode = null;

				var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
				
				// A null manager reaches SetNotificationPolicy, which returns early below API 23
				// and otherwise logs the failure in its own catch.
				SetNotificationPolicy(notificationManager, oldInterruptionFilter);
			}
			catch (Exception ex)
			{
				Log.Debug(Tag, $"Could not reset notification volume: {ex.Message} {ex.StackTrace}");
			}
		}

		/// <summary>
		/// Changes the filter only when the app holds notification policy access, and logs any
		/// failure to the console without rethrowing it.
		/// </summary>
		static void SetNotificationPolicy (NotificationManager notificationManager, InterruptionFilter policy) 
		{
			// This only works on 23 and higher it seems
			if ((int)Android.OS.Build.VERSION.SdkInt < 23) return;

			try
			{
				// If we do not have policy access this can fail and crash even though we have verfied access
				if (notificationManager.IsNotificationPolicyAccessGranted)
        			notificationManager.SetInterruptionFilter(policy);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(Tag + " notificatonManager.SetInterruptionFilter failed: " + ex.Message);
			}
		}
	}
}
