using System;
using System.Threading.Tasks;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Runs commands that may take long (e.g. opening a document) away from the user interface.</summary>
    public sealed class CommandUtility
    {
        private CommandUtility()
        {
        }

        public static CommandUtility Instance { get; } = new CommandUtility();

        /// <summary>Runs <paramref name="action"/> on a worker thread; a failure is reported as a warning.</summary>
        public void BeginAction(Action action) =>
            Task.Run(action).ContinueWith(task => ((IErrorReporter)SfpAnalytics.Instance).ReportWarning(string.Empty, task.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
    }
}
