/*
 * Handles file drops onto the document list and the horizontal scrolling of the repository list
 * with its up and down arrow buttons. On load, it registers a UACFileDroper on the main window
 * found by name and hooks the view model's AddRagAction and AnewBindAction; both re-register the
 * droper, and AddRagMethod also scrolls to the right end. Before AddFileData runs, a drop must
 * pass the VIP check, the IsShowRag, RepositoriesCount and DocsCount flags, the docList bounds
 * test and the file checks. Scroll changes and becoming visible queue a check of whether the first
 * and last items are fully visible, and that check sets the arrows.
 */
using DeepSeekDeploy.Controls.Models.Rag;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DeepSeekDeploy.Controls.Models;
using DeepSeekDeploy.Resources.Controls;
using DeepSeekDeploy.Resources.Helper;

namespace DeepSeekDeploy.Controls.Views.Rag
{
    /// <summary>
    /// RepositoryListView.xaml 的交互逻辑
    /// </summary>
    public partial class RepositoryListView : UserControl
    {
        /// <summary>
        /// View model taken from DataContext on load. The visibility handler, the drop handler and
        /// the arrow logic all read it.
        /// </summary>
        RepositoryListViewModel Vm;
        private Window window;
        public UACFileDroper uACFileDroper = new UACFileDroper();
        /// <summary>
        /// Found inside repList on first need and then cached. ScrollChanged is hooked when it is
        /// first found.
        /// </summary>
        private ScrollViewer scrollViewer = null;
        public RepositoryListView()
        {
            InitializeComponent();
            this.Loaded += RepositoryListView_Loaded;
            this.IsVisibleChanged += OnIsVisibleChanged;
        }
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                Vm.RefreshRepositories(); // UserControl 被隐藏时调用
            }
            // This tests the Visibility property, not IsVisible. The check is posted at
            // ContextIdle so layout has run first; before that, ContainerFromItem can return null
            // and items count as not visible.
            if (this.Visibility == Visibility.Visible)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CheckFirstAndLastItemsVisibility(repList);
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
        }
        private void RepositoryListView_Loaded(object sender, RoutedEventArgs e)
        {
            if (WindowHelper.TryGetWindowByName(AppNameHelper.OfficeAiMainViewName, out window))
            {
                uACFileDroper.Register(window);

                uACFileDroper.Drop -= UACFileDroper_Drop;
                uACFileDroper.Drop += UACFileDroper_Drop;
            }


            Vm = this.DataContext as RepositoryListViewModel;
            // The remove-then-add pairs keep repeated loads from attaching these handlers twice.
            Vm.AddRagAction -= AddRagMethod;
            Vm.AddRagAction += AddRagMethod;

            Vm.AnewBindAction -= AnewBindList;
            Vm.AnewBindAction += AnewBindList;

            // With no repositories, both arrows start hidden.
            if (Vm.Repositories.Count <= 0)
            {
                up.Visibility = Visibility.Collapsed;
                down.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Unregisters and re-registers the droper on the stored window. Nothing happens if no
        /// window was found on load.
        /// </summary>
        public void AnewBindList()
        {
            if (window != null)
            {
                uACFileDroper.Unregister(window);
                uACFileDroper.Register(window);
            }
        }

        private async void UACFileDroper_Drop(object sender, UACDropEventArgs e)
        {
            try
            {
                OfficeAiMainViewModel offVM = SimpleIoc.Default.GetInstance<OfficeAiMainViewModel>();
                // For a non-VIP account the drop is never processed. If the VIP prompt returns
                // true, the other-model dialog is opened with true; otherwise the handler just
                // returns.
                if (!Torlavex.AppBase.AppManager.Current.Account.User.IsVip)
                {
                    //提示vip
                    var res = DeepSeekDeploy.Event.Events.OpenRagVipAction.Invoke("知识库");
                    if (!res)
                    {
                        return;
                    }
                    DeepSeekDeploy.Event.Events.OpenOtherModelDialogAction?.Invoke(true);
                    return;
                }

                // All of the nested conditions must hold; if any is false, the drop is ignored
                // silently.
                if (offVM.IsShowRag)
                {
                    if (Vm.RepositoriesCount)
                    {
                        if (IsPointInRagListBox(e.Point))
                        {
                            // A file is added only while DocsCount is false.
                            if (!Vm.DocsCount)
                            {
                                if (e.Files.Length > 1)
                                {
                                    await PopupTipHelper.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, $"暂不支持一次性添加多个文件");
                                    return;
                                }
                                if (Directory.Exists(e.Files[0]))
                                {
                                    await PopupTipHelper.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, $"不支持添加文件夹");
                                    return;
                                }

                                // Uses the same dot-and-ignore-case extension rule as the
                                // add-knowledge form.
                                var filteredFilePaths = e.Files.Where(path => AddKnowledgeViewModel._allowedExtensions.Contains(System.IO.Path.GetExtension(path), StringComparer.OrdinalIgnoreCase)).ToList();

                                if (filteredFilePaths.Count <= 0)
                                {
                                    await PopupTipHelper.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, $"不支持添加【{new FileInfo(e.Files[0]).Extension }】格式文件");
                                    return;
                                }
                                
                                // Awaited, so its exceptions reach the catch below.
                                await Vm.AddFileData(e.Files[0]);
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                await PopupTipHelper.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "添加文档失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Same coordinate test as in the add-knowledge form, but against docList's bounds.
        /// </summary>
        private bool IsPointInRagListBox(Point e)
        {
            if (docList == null) return false;

            Point windowPoint = Application.Current.MainWindow.PointToScreen(e);
            Point listPoint = this.docList.PointFromScreen(windowPoint);
            Rect bounds = new Rect(0, 0, this.docList.ActualWidth, this.docList.ActualHeight);

            return bounds.Contains(listPoint);
        }

        /// <summary>
        /// Depth-first search: returns depObj itself if it is a ScrollViewer, otherwise the first
        /// one found in child order, or null if there is none.
        /// </summary>
        public static ScrollViewer GetScrollViewer(DependencyObject depObj)
        {
            if (depObj is ScrollViewer)
                return depObj as ScrollViewer;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                var result = GetScrollViewer(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Deferred so the check runs after layout for the new offset has finished.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // 在ScrollChanged事件中检查可见性
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                CheckFirstAndLastItemsVisibility(repList);
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }


        /// <summary>
        /// The first call finds the viewer, caches it and hooks ScrollChanged. Every call then
        /// scrolls to the right end and re-binds the drop target.
        /// </summary>
        private void AddRagMethod()
        {
            if (scrollViewer == null)
            {
                scrollViewer = GetScrollViewer(repList);
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
                    scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;

                    scrollViewer.ScrollToRightEnd();
                }
            }
            else
            {
                scrollViewer.ScrollToRightEnd();
            }



            // The drop target is rebound the same way as in AnewBindList.
            if (window != null)
            {
                uACFileDroper.Unregister(window);
                uACFileDroper.Register(window);
            }
        }

        /// <summary>
        /// An item counts as visible only when both corners of its container, mapped into list-box
        /// coordinates, lie inside the list box. An item with no container counts as not visible.
        /// Example: a container spanning x 250–350 in a 300-wide list has its bottom-right corner
        /// outside, so the result is false.
        /// </summary>
        public bool IsItemFullyVisible(ListBox listBox, object item)
        {
            var container = listBox.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (container == null) return false;

            var containerRect = container.TransformToVisual(listBox).TransformBounds(
                new Rect(0, 0, container.ActualWidth, container.ActualHeight));

            var listBoxRect = new Rect(0, 0, listBox.ActualWidth, listBox.ActualHeight);

            return listBoxRect.Contains(containerRect.TopLeft) && listBoxRect.Contains(containerRect.BottomRight);
        }

        /// <summary>
        /// Later rules overwrite earlier ones. If the first item is visible, up is hidden and down
        /// shown; if the last is visible, the reverse. If neither is visible, both are shown. If
        /// both are visible, or there are no repositories, both are hidden. Example: with two items
        /// both fully visible, the first two rules flip the arrows and the last one hides both.
        /// </summary>
        public void CheckFirstAndLastItemsVisibility(ListBox listBox)
        {
            // An empty list returns early and leaves the arrows as they were.
            if (listBox.Items.Count == 0) return;

            // 检查第一个和最后一个Item的可见性
            var firstItem = listBox.Items[0];
            bool isFirstItemVisible = IsItemFullyVisible(listBox, firstItem);
            var lastItem = listBox.Items[listBox.Items.Count - 1];
            bool isLastItemVisible = IsItemFullyVisible(listBox, lastItem);

            if (isFirstItemVisible)
            {
                up.Visibility = Visibility.Collapsed;
                down.Visibility = Visibility.Visible;
            }

            if (isLastItemVisible)
            {
                up.Visibility = Visibility.Visible;
                down.Visibility = Visibility.Collapsed;
            }

            if (!isFirstItemVisible && !isLastItemVisible)
            {
                up.Visibility = Visibility.Visible;
                down.Visibility = Visibility.Visible;
            }

            if (isFirstItemVisible && isLastItemVisible || !(Vm.Repositories.Count > 0))
            {
                up.Visibility = Visibility.Collapsed;
                down.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 水平滚动方法
        /// </summary>
        /// <param name="scrollViewer"></param>
        /// <param name="delta"></param>
        public static void ScrollHorizontallyBy(ScrollViewer scrollViewer, double delta)
        {
            if (scrollViewer == null) return;
            // The offset is clamped to 0..ScrollableWidth. Example: offset 1 with delta −2 gives
            // −1, which is clamped to 0.
            double newOffset = scrollViewer.HorizontalOffset + delta;
            // 确保新的偏移值在合法范围内
            newOffset = Math.Max(0, Math.Min(newOffset, scrollViewer.ScrollableWidth));
            scrollViewer.ScrollToHorizontalOffset(newOffset);
        }



        /// <summary>
        /// The down button scrolls right by 2 and the up button scrolls left by 2. Each finds and
        /// caches the viewer if it is not yet cached.
        /// </summary>
        private void down_Click(object sender, RoutedEventArgs e)
        {
            if (scrollViewer == null)
            {
                scrollViewer = GetScrollViewer(repList);
                scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
                scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }
            if (scrollViewer != null)
            {
                ScrollHorizontallyBy(scrollViewer, 2);
            }
        }

        private void up_Click(object sender, RoutedEventArgs e)
        {
            if (scrollViewer == null)
            {
                scrollViewer = GetScrollViewer(repList);
                scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
                scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }
            if (scrollViewer != null)
            {
                ScrollHorizontallyBy(scrollViewer, -2);
            }
        }
    }
}
