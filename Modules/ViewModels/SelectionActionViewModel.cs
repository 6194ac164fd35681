/*
 * Drives the floating toolbar shown over a text selection. Its ask command hides the toolbar,
 * brings the chat window forward or creates it, and copies the selection into whichever input the
 * chat page is currently showing. A null or empty selection does nothing.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Modules.Views;
using DeepSeekDeploy.Controls.Models;
using System.Linq;
using System.Windows;

namespace Modules.ViewModels;

/// <summary>
/// 选区工具栏的 ViewModel
/// </summary>
public class SelectionActionViewModel : ViewModelBase
{
    /// <summary>
    /// AI 询问命令
    /// </summary>
    public RelayCommand AiAskCommand { get; set; }

    /// <summary>
    /// 当前选中的文本
    /// </summary>
    public string SelectedText { get; set; }

    /// <summary>
    /// Starts as "0". The constructor replaces it with the packaged logo URI.
    /// </summary>
    private string _appImagePath = "0";
    public string AppImagePath
    {
        get => _appImagePath;
        set
        {
            _appImagePath = value;
            RaisePropertyChanged(nameof(AppImagePath));
        }
    }

    public SelectionActionViewModel()
    {
        AiAskCommand = new RelayCommand(ExecuteAiAsk);
        AppImagePath = "pack://application:,,,/Modules;component/Images/Icon/logo72px.png";
    }

    private void ExecuteAiAsk()
    {
        // Returns before any window change, so the toolbar stays visible when nothing is selected.
        if (string.IsNullOrEmpty(SelectedText))
            return;

        // The toolbar is found by its type name string, so renaming the view class would break
        // this lookup.
        var toolbarWindow = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.GetType().Name == "SelectionActionView");
        toolbarWindow?.Hide();

        var chatWindow = Application.Current.Windows.OfType<OfficeAiMainView>().FirstOrDefault();
        // Creates a chat window when none is open. Otherwise a minimized window is restored first,
        // because a minimized window would not come forward on Activate.
        if (chatWindow == null)
        {
            chatWindow = new OfficeAiMainView();
            chatWindow.Show();
        }
        else
        {
            if (chatWindow.WindowState == WindowState.Minimized)
                chatWindow.WindowState = WindowState.Normal;
            chatWindow.Show(); // closing the chat window only hides it
            chatWindow.Activate();
        }

        var mainViewModel = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<OfficeAiMainViewModel>();
        // The selection goes into the input shown: the start page's before the first message,
        // the dialogue's after it.
        var rightViewModel = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<AppRightViewModel>();
        // Both targets are resolved from SimpleIoc, so they are the same instances the chat window
        // binds to.
        if (rightViewModel.IsShowDialogue) GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<SendUserMessageViewModel>().SendMessage = SelectedText;
        else rightViewModel.SendMessage = SelectedText;
    }
}
