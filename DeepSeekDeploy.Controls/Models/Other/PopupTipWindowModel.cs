/*
 * View model for a confirm/cancel prompt. The view passes its Window through LoadedCommand.
 * ConfirmCommand and CancelCommand then set that window's DialogResult to true or false and close
 * it. ShowText holds the prompt, and IsShowConfirm is a flag that notifies the view whenever it is
 * set.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace DeepSeekDeploy.Controls.Models.Other
{
    public class PopupTipWindowModel : ViewModelBase
    {
        public PopupTipWindowModel()
        {
            LoadedCommand = new RelayCommand<System.Windows.Window>(LoadedMethod);
            CancelCommand = new RelayCommand(CancelMethod);
            ConfirmCommand = new RelayCommand(ConfirmMethod);
        }

        public ICommand LoadedCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }

        private bool _IsConfirm = true;
        public bool IsShowConfirm
        {
            get => _IsConfirm;
            set
            {
                _IsConfirm = value;
                RaisePropertyChanged("IsShowConfirm");
            }
        }

        private System.Windows.Window window { get; set; }


        private string _ShowText = "是否全部删除";

        public string ShowText
        {
            get => _ShowText;
            set
            {
                // Null or empty values are ignored, so the previous prompt text stays.
                if (!string.IsNullOrEmpty(value))
                {
                    _ShowText = value;
                    RaisePropertyChanged("ShowText");

                }
            }
        }

        private void ConfirmMethod()
        {
            // Requires LoadedMethod to have stored the window first, since window is dereferenced
            // here before the null-conditional Close.
            window.DialogResult = true;
            window?.Close();
        }
        private void CancelMethod()
        {
            window.DialogResult = false;
            window?.Close();
        }
        public void LoadedMethod(System.Windows.Window _window)
        {
            window = _window;
        }
    }


}
