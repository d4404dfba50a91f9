/*
 * Blinks the camera torch of the first listed camera on a System.Threading.Timer until a timeout
 * passes or Stop is called. StartBlink ends any running blink, restarts the shared stopwatch and
 * schedules a callback every interval that flips the torch. When isBlinking is cleared or the
 * stopwatch passes the timeout, the next tick resets the stopwatch, disposes that timer and turns
 * the torch off. All state is static, so one blink runs at a time.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Android.App;
using Android.Hardware.Camera2;

namespace TelraNia.Droid
{
	public static class NativeFlashlight
	{
		private const string Tag = "***NativeFlashlight***";

		/// <summary>
		/// Keeps the latest timer so the next StartBlink can dispose it.
		/// </summary>
		private static Timer timer;

		static bool isBlinking = false;

		static readonly Stopwatch sw = new Stopwatch();

		public static void StartBlink(TimeSpan interval, TimeSpan timeout)
		{
			if (isBlinking)
			{
				Stop();
			}
			timer?.Dispose();

			isBlinking = true;
			if(sw.IsRunning){
				sw.Stop();
				sw.Reset();
			}
			sw.Start();
			bool on = false;
			Timer current = null;
			// Created stopped so current is assigned before the callback can run; Change then
			// fires it at once and every interval, e.g. with 500 ms the torch goes on at 0 ms and
			// off at 500 ms.
			current = new Timer((stateInfo) =>
			{
				if (isBlinking && sw.Elapsed.CompareTo(timeout) <= 0)
				{
					try
					{
						if (on)
						{
							TurnOff();
						}
						else
						{
							TurnOn();
						}
						// The flag flips only when the torch call succeeded; a failure disposes
						// this timer and ends the blinking.
						on = !on;
					}
					catch (Exception)
					{
						current.Dispose();
					}
				}
				else
				{
					sw.Stop();
					sw.Reset();
					current.Dispose();
					try
					{
						TurnOff();
					}
					catch (Exception)
					{
					}
				}
                
            }, null, Timeout.Infinite, Timeout.Infinite);
			timer = current;
			current.Change(0, (int)interval.TotalMilliseconds);
		}

		public static void Stop()
		{
			// The running timer sees the cleared flag on its next tick and disposes itself; the
			// torch is switched off now, and any error is swallowed.
			isBlinking = false;
			try
			{
				TurnOff();
			}
			catch (Exception)
			{
			}
		}

		static void TurnOn()
		{
			CameraManager cameraManager = (CameraManager)Application.Context.GetSystemService(Android.Content.Context.CameraService);
			string cameraId = cameraManager.GetCameraIdList()[0];
            cameraManager.SetTorchMode(cameraId, true);
		}

		static void TurnOff()
		{
			CameraManager cameraManager = (CameraManager)Application.Context.GetSystemService(Android.Content.Context.CameraService);
			// Unlike TurnOn, an empty camera list is skipped here rather than throwing.
			if(cameraManager.GetCameraIdList().Length != 0){
				string cameraId = cameraManager.GetCameraIdList()[0];
				cameraManager.SetTorchMode(cameraId, false);
            }
		}
	}
}
