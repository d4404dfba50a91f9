// Stands in for Xamarin.Essentials' MainThread, Vibration, HapticFeedback and FilePicker on a phone with no
// vibration motor and no files of its own: the picker gives the files handed in by the host or a test, else cancels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        // Through Xamarin.Forms' dispatcher once the platform is set up; before that there is no main thread to wait for.
        public static void BeginInvokeOnMainThread(Action action)
        {
            Xamarin.Forms.Internals.IPlatformServices services;
            try
            {
                services = Xamarin.Forms.Device.PlatformServices;
            }
            catch (InvalidOperationException)
            {
                services = null;
            }

            if (services == null)
                action();
            else
                services.BeginInvokeOnMainThread(action);
        }
    }

    public static class Vibration
    {
        // No motor: there is nothing to stop.
        public static void Stop()
        {
        }
    }

    public enum HapticFeedbackType
    {
        Click,
        LongPress
    }

    public static class HapticFeedback
    {
        // No motor: the feedback is felt by nobody.
        public static void Perform(HapticFeedbackType type = HapticFeedbackType.Click)
        {
        }
    }

    public class PickOptions
    {
        public static PickOptions Default => new PickOptions();
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class FilePicker
    {
        static readonly Queue<string[]> Choices = new Queue<string[]>();

        // The files the user will pick at the next PickMultipleAsync (the host or a test hands them in).
        public static void HandIn(params string[] fullPaths)
        {
            lock (Choices)
                Choices.Enqueue(fullPaths);
        }

        // Null when the user cancels, which is all a user with nothing handed in can do.
        public static Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
        {
            lock (Choices)
                return Task.FromResult(Choices.Count == 0 ? null : Choices.Dequeue().Select(p => new FileResult(p)));
        }
    }
}
