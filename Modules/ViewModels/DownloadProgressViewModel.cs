/*
 * Simulates download and deploy progress in a dialog window. Once the window loads, LoadedAsync
 * picks a duration from the user's test role and runs UpdateProgressAsync twice, first for the
 * download step and then for deploy. Each run steps one bar from 0 to 100 over that many seconds.
 * Total progress is the average of both bars, held at 95, and the dialog closes with a true result
 * once deploy reaches 95. Close and Cancel close it with false, and isClosed keeps the window from
 * being closed twice.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeepSeekDeploy.Analysis;
using Modules.Enums;
using Torlavex.AppBase;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Modules.ViewModels
{
    public partial class DownloadProgressViewModel : ObservableObject
    {
        /// <summary>
        /// Drives both how often the speed text changes and the speed it shows.
        /// </summary>
        private Random random;
        private Window downloadProgressView;
        /// <summary>
        /// Set by Close(bool) or by the window's Closed event; once true, Close(bool) does nothing.
        /// </summary>
        private bool isClosed;

        [ObservableProperty]
        private int totalProgress = 0;

        [ObservableProperty]
        private int downloadProgress = 0;

        [ObservableProperty]
        private int deployProgress = 0;

        [ObservableProperty]
        private int installProgress = 0;

        [ObservableProperty]
        private DownloadStep downloadStep = DownloadStep.None;

        [ObservableProperty]
        private string downloadSpeed;

        public DownloadProgressViewModel()
        {
            random = new Random();
        }

        [RelayCommand]
        private void Close()
        {
            Close(false);
        }

        [RelayCommand]
        private void Cancel()
        {
            Close(false);
        }

        [RelayCommand]
        private async Task LoadedAsync(Window window)
        {
            AnalysisReportHelper.Report_OpenDownloadDialog();
            // Close needs this window, so it must be stored before any progress runs. A close from
            // the title bar counts as closed too.
            downloadProgressView = window;
            window.Closed += (s, e) => isClosed = true;

            // Each role only changes the seconds per phase: a 19, b 4, c 14, d 29. Any other role
            // runs no progress, so the dialog stays open until the user closes it.
            if (AppManager.Current.ABTest.IsRole("DownloadTimeTest_0618","a"))
            {
                await Task.Delay(1000);
                await UpdateProgressAsync(19, DownloadStep.Download);
                await Task.Delay(1000);
                await UpdateProgressAsync(19, DownloadStep.Deploy);

            }
            else if (AppManager.Current.ABTest.IsRole("DownloadTimeTest_0618", "b"))
            {
                await Task.Delay(1000);
                await UpdateProgressAsync(4, DownloadStep.Download);
                await Task.Delay(1000);
                await UpdateProgressAsync(4, DownloadStep.Deploy);
            }
            else if (AppManager.Current.ABTest.IsRole("DownloadTimeTest_0618", "c"))
            {
                await Task.Delay(1000);
                await UpdateProgressAsync(14, DownloadStep.Download);
                await Task.Delay(1000);
                await UpdateProgressAsync(14, DownloadStep.Deploy);
            }
            else if (AppManager.Current.ABTest.IsRole("DownloadTimeTest_0618", "d"))
            {
                await Task.Delay(1000);
                await UpdateProgressAsync(29, DownloadStep.Download);
                await Task.Delay(1000);
                await UpdateProgressAsync(29, DownloadStep.Deploy);
            }

        }

        private async Task UpdateProgressAsync(int durationSeconds, DownloadStep downloadStep)
        {
            int totalSteps = 100;
            // With 19 seconds this is 19000 / 100 = 190 ms per step, so the 101 steps take about
            // 19.2 seconds; integer division drops any remainder.
            int delayMs = durationSeconds * 1000 / totalSteps;
            DownloadStep = downloadStep;
            for (int i = 0; i <= totalSteps; i++)
            {

                switch (downloadStep)
                {
                    case DownloadStep.Download:
                        DownloadProgress = i;
                        break;
                    case DownloadStep.Deploy:
                        DeployProgress = i;
                        break;
                }
                // The divisor is redrawn from 3 to 5 on each step, and i = 0 always matches, so
                // the speed text is set at the start of each phase; the shown speed is 10 to 20.
                if (i % random.Next(3, 6) == 0)
                    DownloadSpeed = $"{random.Next(10, 21)}MB/S";

                // During download DeployProgress is still 0, so the total stops at 50; at deploy
                // step 95 it is (100 + 95) / 2 = 97, cut to 95.
                TotalProgress = (DownloadProgress + DeployProgress) / 2;

                if (TotalProgress >= 95)
                {
                    TotalProgress = 95;
                }
                if (DeployProgress >= 95)
                {
                    // Fires at deploy step 95; the remaining steps still run, but each later call
                    // returns at once because isClosed is set.
                    Close(true);
                }

                await Task.Delay(delayMs);
            }


        }

        private void Close(bool result)
        {
            if (isClosed)
                return;
            isClosed = true;
            // True tells the code that showed the window that deploy reached 95; both commands
            // pass false.
            downloadProgressView.DialogResult = result;
            downloadProgressView.Close();
        }

    }
}
