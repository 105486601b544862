/*
 * Runs work on the thread pool while keeping the user informed from the UI thread.
 * RunUpdatingThread marks a file status as generating a PDF and reports it, then marks it
 * completed or failed from the work's result and reports again. RunWithProgressBar shows a
 * progress window over the main window until the work ends.
 */
using IRwin.Models;
using IRwin.Models.IrwinCommunication;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using IRwin.Tools;

namespace IRwin.Tools
{
    internal static class WorkUtil
    {
        public static void RunUpdatingThread(Func<bool> work, FileStatusInfo fileStatus,
                                               IProgress<DownloadFilesProgressInfo> progress)
        {
            fileStatus.StartGeneratingPDF();
            progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus));
            // Invoke returns once the async lambda reaches its first await, so this method does
            // not wait for the work; the code after the await resumes on the dispatcher thread.
            Application.Current.Dispatcher?.Invoke(async () => {
                if (await Task.Run(work))
                {
                    fileStatus.Completed();
                    progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus));
                }
                else
                {
					IrwinLogger.Get().Error("Failed to generate PDF for: " + fileStatus.FileDetails.FileName);
                    fileStatus.Fail();
                    progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus));
                }
            });
        }

        private static bool RunAndOpenDefaultApplication(Func<string> work)
        {
            var filepath = work.Invoke();
            // A null path counts as failure; a path is passed to Process.Start only when the
            // setting asks for it.
            if (filepath != null && SettingsModel.Default.OpenGeneratedFilesInDefaultApplication)
                Process.Start(filepath);
            return filepath != null;
        }

        public static void RunUpdatingThread(Func<string> work, FileStatusInfo fileStatus,
                        IProgress<DownloadFilesProgressInfo> progress)
            => RunUpdatingThread(() => RunAndOpenDefaultApplication(work), fileStatus, progress);

        /// <summary>
        /// RunWithProgressBar is async void, so Invoke returns once the window is shown and the
        /// work has started.
        /// </summary>
        public static void RunWithStaThread(Func<bool> work, string title) => 
            Application.Current.Dispatcher?.Invoke(() => RunWithProgressBar(work, title));

        public static async void RunWithProgressBar(Func<bool> work, string title)
        {

	        ValidationUtil.RequireNonNull(work);
	        ValidationUtil.RequireNonNull(title);

            var loadingWindow = new Window
            {
                Height = 100,
                Width = 300,
                Title = title,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            var panel = new Grid { Margin = new Thickness(20) };
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 300, Height = 100 });
            loadingWindow.Content = panel;

            loadingWindow.Show();

            // The work's result is ignored; the window closes whether it returns true or false.
            await Task.Run(work);

            loadingWindow.Close();
        }
    }
}
