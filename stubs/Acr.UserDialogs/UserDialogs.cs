// Stand-in for Acr.UserDialogs: the dialogs the app shows. The host that plays the device sets Instance to show them
// and answer; until then an alert is written to the console and answered with its OK action.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(AlertConfig config);

        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null);

        Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null);

        IProgressDialog Progress(ProgressDialogConfig config);
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }

        int PercentComplete { get; set; }

        bool IsShowing { get; }

        void Show();

        void Hide();
    }

    public class AlertConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public Action OnAction { get; set; }
    }

    public class DatePromptConfig
    {
        public string Title { get; set; }

        public bool IsCancellable { get; set; } = true;

        public DateTime? SelectedDate { get; set; }
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }

        public DateTime SelectedDate { get; }
    }

    public class TimePromptConfig
    {
        public string Title { get; set; }

        public bool IsCancellable { get; set; } = true;

        public TimeSpan? SelectedTime { get; set; }
    }

    public class TimePromptResult
    {
        public TimePromptResult(bool ok, TimeSpan selectedTime)
        {
            Ok = ok;
            SelectedTime = selectedTime;
        }

        public bool Ok { get; }

        public TimeSpan SelectedTime { get; }
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }

        public bool IsDeterministic { get; set; }

        public string CancelText { get; set; }

        public Action OnCancel { get; set; }

        public bool AutoShow { get; set; } = true;
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleDialogs();

        /// <summary>
        /// Answers each dialog as its OK button would, and writes it to the console.
        /// </summary>
        private sealed class ConsoleDialogs : IUserDialogs
        {
            /// <summary>
            /// Writes the alert to the console and runs OnAction at once, before returning. The
            /// real library shows the dialog and runs OnAction only when the user taps OK.
            /// </summary>
            public IDisposable Alert(AlertConfig config)
            {
                Console.WriteLine($"[alert] {config.Title}: {config.Message} [{config.OkText}]");
                config.OnAction?.Invoke();
                return new Progress(new ProgressDialogConfig());
            }

            /// <summary>
            /// Returns Ok with the preset date, or today, straight away and ignores the cancel
            /// token; the real prompt waits for the user's choice.
            /// </summary>
            public Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null) =>
                Task.FromResult(new DatePromptResult(true, config.SelectedDate ?? DateTime.Today));

            public Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null) =>
                Task.FromResult(new TimePromptResult(true, config.SelectedTime ?? DateTime.Now.TimeOfDay));

            public IProgressDialog Progress(ProgressDialogConfig config) => new Progress(config);
        }

        private sealed class Progress : IProgressDialog
        {
            public Progress(ProgressDialogConfig config)
            {
                Title = config.Title;
                IsShowing = config.AutoShow;
            }

            public string Title { get; set; }

            public int PercentComplete { get; set; }

            public bool IsShowing { get; private set; }

            public void Show() => IsShowing = true;

            public void Hide() => IsShowing = false;

            public void Dispose() => IsShowing = false;
        }
    }
}
