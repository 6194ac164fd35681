/*
 * Lets the user drop one file onto the add-file area of the new-knowledge form and hands its path
 * to the view model. When the control loads, it finds the main window by name, registers a
 * UACFileDroper on it and subscribes to that droper's Drop event. Each drop is checked in turn:
 * the drop point must fall inside addFileGrid, IsShowFileName must be true, only one path may be
 * dropped, it must not be a folder, and its extension must be allowed. Only then is SetFilePath
 * called. A failed check or an exception shows a modal PopupTipWindow owned by the application's
 * main window, and the drop ends there.
 */
using DeepSeekDeploy.Controls.Models.Other;
using DeepSeekDeploy.Controls.Models.Rag;
using DeepSeekDeploy.Controls.Views.Other;
using DeepSeekDeploy.Resources.Controls;
using DeepSeekDeploy.Resources.Helper;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.Views.Rag
{
    /// <summary>
    /// AddKnowledgeView.xaml 的交互逻辑
    /// </summary>
    public partial class AddKnowledgeView : UserControl
    {
        /// <summary>
        /// Main window found by name on load; the droper is registered on it.
        /// </summary>
        private Window window;
        public UACFileDroper uACFileDroper = new UACFileDroper();

        public AddKnowledgeView()
        {
            InitializeComponent();
        }


        private void AddKnowledgeView_Loaded(object sender, RoutedEventArgs e)
        {
            if (WindowHelper.TryGetWindowByName(AppNameHelper.OfficeAiMainViewName, out window))
            {
                uACFileDroper.Register(window);
                // Removing before adding means repeated Loaded events leave one subscription, so a
                // drop is not handled twice.
                uACFileDroper.Drop -= UACFileDroper_Drop;
                uACFileDroper.Drop += UACFileDroper_Drop;
            }
            nameTextBox.Focus();
        }

        private async void UACFileDroper_Drop(object sender, UACDropEventArgs e)
        {
            try
            {
                AddKnowledgeViewModel Vm = this.DataContext as AddKnowledgeViewModel;
                // A drop outside the grid, or while IsShowFileName is false, is ignored without
                // any message.
                if (IsPointInRagListBox(e.Point) && Vm.IsShowFileName)
                {
                    if (e.Files.Length > 1)
                    {
                        PopupTipWindowModel PopupTipWindowVM = new PopupTipWindowModel
                        {
                            IsShowConfirm = false,
                            ShowText = "暂不支持一次性添加多个文件",
                        };
                        new PopupTipWindow(PopupTipWindowVM) { Owner = Application.Current.MainWindow }.ShowDialog();
                        return;
                    }

                    // The length check above leaves at most one path here. An empty array would
                    // throw on this index and end in the catch below.
                    if (Directory.Exists(e.Files[0]))
                    {
                        PopupTipWindowModel PopupTipWindowVM = new PopupTipWindowModel
                        {
                            IsShowConfirm = false,
                            ShowText = "不支持添加文件夹",
                        };
                        new PopupTipWindow(PopupTipWindowVM) { Owner = Application.Current.MainWindow }.ShowDialog();
                        return;
                    }

                    // Path.GetExtension keeps the leading dot, so entries in _allowedExtensions
                    // match only if they carry one too. The ignore-case comparison lets upper- and
                    // lower-case forms of an allowed extension both pass.
                    var filteredFilePaths = e.Files
                        .Where(path => AddKnowledgeViewModel._allowedExtensions.Contains(System.IO.Path.GetExtension(path), StringComparer.OrdinalIgnoreCase))
                        .ToList();

                    if (filteredFilePaths.Count <= 0)
                    {
                        PopupTipWindowModel PopupTipWindowVM = new PopupTipWindowModel
                        {
                            IsShowConfirm = false,
                            ShowText = $"不支持添加【{new FileInfo(e.Files[0]).Extension }】格式文件",
                        };
                        new PopupTipWindow(PopupTipWindowVM) { Owner = Application.Current.MainWindow }.ShowDialog();
                        return;
                    }


                    Vm.SetFilePath(e.Files[0]);
                }

            }
            catch (Exception ex)
            {
                // Exceptions from the checks or from SetFilePath show their message after the
                // fixed prefix.
                new PopupTipWindow(new PopupTipWindowModel { IsShowConfirm = false, ShowText = "添加文件失败：" + ex.Message }) { Owner = Application.Current.MainWindow }.ShowDialog();
            }




        }

        /// <summary>
        /// The drop point is read as relative to Application.Current.MainWindow, turned into screen
        /// coordinates, then into addFileGrid's own coordinates, and tested against a rectangle
        /// from (0,0) to the grid's actual size. For example, on a 300×200 grid, a point mapping to
        /// (310, 50) is outside and the drop is ignored.
        /// </summary>
        private bool IsPointInRagListBox(Point e)
        {
            // Before the markup has created the grid, no drop can count as inside it.
            if (addFileGrid == null) return false;

            Point windowPoint = Application.Current.MainWindow.PointToScreen(e);
            Point listPoint = this.addFileGrid.PointFromScreen(windowPoint);
            Rect bounds = new Rect(0, 0, this.addFileGrid.ActualWidth, this.addFileGrid.ActualHeight);

            return bounds.Contains(listPoint);
        }
    }
}
