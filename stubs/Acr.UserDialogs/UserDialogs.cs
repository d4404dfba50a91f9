// Stand-in for Acr.UserDialogs' UserDialogs.Instance. There is no screen: every dialog, sheet,
// toast and loading indicator asked for is kept in Shown, where a test or the host can read it,
// and each question takes the next answer from Answers (enqueued by a test or the host); with
// none queued the user is taken to have chosen cancel/no.
//   Confirm: a bool, or the text of the button.  Prompt: the text typed (a string), false to
//   cancel, or a PromptResult.  Action sheet: the text of the option to choose.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        static readonly object Gate = new object();
        static readonly List<Record> ShownList = new List<Record>();

        public static IUserDialogs Instance { get; set; } = new Dialogs();

        /// <summary>Answers for the next questions, in order.</summary>
        public static ConcurrentQueue<object> Answers { get; } = new ConcurrentQueue<object>();

        /// <summary>Everything shown so far, oldest first.</summary>
        public static IReadOnlyList<Record> Shown
        {
            get { lock (Gate) return ShownList.ToList(); }
        }

        public sealed class Record : IDisposable
        {
            internal Record(string kind, string title, string message, object config)
            {
                Kind = kind;
                Title = title;
                Message = message;
                Config = config;
                IsOpen = true;
            }

            /// <summary>Alert, Confirm, Prompt, ActionSheet, Toast or Loading.</summary>
            public string Kind { get; }
            public string Title { get; }
            public string Message { get; }
            public object Config { get; }
            /// <summary>The button, option or text the dialog was answered with.</summary>
            public string Answer { get; internal set; }
            /// <summary>A loading indicator or toast that has not been hidden yet.</summary>
            public bool IsOpen { get; internal set; }

            public void Dispose() => IsOpen = false;
        }

        static Record Show(string kind, string title, string message, object config)
        {
            var record = new Record(kind, title, message, config);
            lock (Gate)
                ShownList.Add(record);
            Console.WriteLine($"[UserDialogs] {kind}: {title} {message}".TrimEnd());
            return record;
        }

        static bool NextAnswer(out object answer) => Answers.TryDequeue(out answer);

        sealed class Dialogs : IUserDialogs
        {
            public IDisposable Alert(string message, string title = null, string okText = null)
                => Alert(new AlertConfig { Message = message, Title = title, OkText = okText ?? "OK" });

            public IDisposable Alert(AlertConfig config)
            {
                var record = Show("Alert", config.Title, config.Message, config);
                record.Answer = config.OkText;
                record.IsOpen = false;
                return record;
            }

            public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
                => AlertAsync(new AlertConfig { Message = message, Title = title, OkText = okText ?? "OK" }, cancelToken);

            public Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
            {
                Alert(config);
                return Task.CompletedTask;
            }

            public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
            {
                var record = Show("Confirm", config.Title, config.Message, config);
                var ok = false;
                if (NextAnswer(out var answer))
                    ok = answer is bool b ? b : string.Equals(answer as string, config.OkText);
                record.Answer = ok ? config.OkText : config.CancelText;
                record.IsOpen = false;
                return Task.FromResult(ok);
            }

            public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
            {
                var record = Show("Prompt", config.Title, config.Message, config);
                var result = new PromptResult(false, string.Empty);
                if (NextAnswer(out var answer))
                {
                    if (answer is PromptResult given)
                        result = given;
                    else if (answer is string text)
                        result = new PromptResult(true, text);
                }
                record.Answer = result.Ok ? result.Text : config.CancelText;
                record.IsOpen = false;
                return Task.FromResult(result);
            }

            public IDisposable ActionSheet(ActionSheetConfig config)
            {
                var record = Show("ActionSheet", config.Title, config.Message, config);
                record.IsOpen = false;
                Action chosen = config.CancelAction;
                record.Answer = config.CancelText;
                if (NextAnswer(out var answer) && answer is string text && text != config.CancelText)
                {
                    var option = config.Options.FirstOrDefault(o => o.Key == text);
                    if (option.Key != null)
                    {
                        chosen = option.Value;
                        record.Answer = option.Key;
                    }
                }
                chosen?.Invoke();
                return record;
            }

            public IDisposable Loading(string title = null) => Show("Loading", title, null, null);

            public void ShowLoading(string title = null) => Loading(title);

            public void HideLoading()
            {
                lock (Gate)
                    foreach (var record in ShownList.Where(r => r.Kind == "Loading" && r.IsOpen))
                        record.IsOpen = false;
            }

            public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
            {
                var config = new ToastConfig(title);
                if (dismissTimer.HasValue)
                    config.Duration = dismissTimer.Value;
                return Toast(config);
            }

            public IDisposable Toast(ToastConfig cfg)
            {
                var record = Show("Toast", cfg.Message, null, cfg);
                Task.Delay(cfg.Duration).ContinueWith(_ => record.IsOpen = false);
                return record;
            }
        }
    }
}
