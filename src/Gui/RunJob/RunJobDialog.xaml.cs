using System;
using System.Threading.Tasks;
using System.Windows;
using De.Selveria.ZRobocopy.Robo;
using De.Selveria.ZRobocopy.Robo.Jobs;

namespace De.Selveria.ZRobocopy.Gui.RunJob
{
    /// <summary>
    /// Runs a job once it is open and shows its output
    /// </summary>
    public partial class RunJobDialog
    {
        private readonly ZRobocopyRoot _zRobocopy;
        private readonly string _jobName;

        public RunJobDialog(ZRobocopyRoot zRobocopy, string jobName)
        {
            InitializeComponent();
            _zRobocopy = zRobocopy;
            _jobName = jobName;
            Title = "Run Job " + jobName;
        }

        /// <summary>
        /// Run the job off the UI thread, then show the result of each run
        /// </summary>
        private async void RunJobDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // OnLog is called from worker threads while the run lasts; AppendLine queues each line
            // to the dispatcher.
            var args = new RunJobArgs { JobName = _jobName, OnLog = AppendLine };
            // The run blocks, so it goes to the thread pool. ConfigureAwait(true) brings the loop
            // below back to the UI thread.
            var entries = await Task.Run(() => _zRobocopy.RunJob(args)).ConfigureAwait(true);
            foreach (var entry in entries)
            {
                AppendLine(entry.RobocopyExitCode.ExitCodeText);
            }
        }

        /// <summary>
        /// Append a line to the output, from any thread
        /// </summary>
        private void AppendLine(string line)
        {
            // BeginInvoke does not wait, so the output handlers are never held up by the UI.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                TbOutput.AppendText(line + Environment.NewLine);
                TbOutput.ScrollToEnd();
            }));
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
