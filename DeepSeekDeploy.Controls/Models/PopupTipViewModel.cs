/*
 * Backs a yes/no tip dialog. The confirm and cancel commands set Result, the dialog answer exposed
 * through IDialogResultable<bool>, and then call CloseAction, which the dialog host supplies.
 * ShowText, ConfirmContent and IsShowConfirm set the message, the confirm-button label and whether
 * that button is visible, and each starts from its field default.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using HandyControl.Tools.Extension;

namespace DeepSeekDeploy.Controls.Models
{
    public class PopupTipViewModel : ViewModelBase, IDialogResultable<bool>
    {
        public bool Result { get; set; }
        public Action CloseAction { get; set; }
        public ICommand LoadedCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }
        public bool IsShowConfirm { get => _IsConfirm; set { _IsConfirm = value; RaisePropertyChanged("IsShowConfirm"); } }

        public string ShowText
        {
            get => _ShowText;
            set
            {
                // Null or empty text is ignored, so the default text stays in place.
                if (!string.IsNullOrEmpty(value))
                {
                    _ShowText = value;
                    RaisePropertyChanged("ShowText");
                }
            }
        }
        public string ConfirmContent
        {
            get => confirmContent;
            set
            {
                // Null or empty labels are ignored here too, so the default label is kept.
                if (!string.IsNullOrEmpty(value))
                {
                    confirmContent = value;
                    RaisePropertyChanged("ConfirmContent");
                }
            }
        }

        private bool _IsConfirm = true;
        private string _ShowText = "是否全部删除";
        private string confirmContent = "确定";

        public PopupTipViewModel()
        {
            LoadedCommand = new RelayCommand(LoadedMethod);
            CancelCommand = new RelayCommand(CancelMethod);
            ConfirmCommand = new RelayCommand(ConfirmMethod);
        }

        private void ConfirmMethod()
        {
            // Result is set before CloseAction runs so the host reads the final answer. With no
            // CloseAction assigned, the commands only change Result.
            Result = true;
            this.CloseAction?.Invoke();
        }
        private void CancelMethod()
        {
            Result = false;
            this.CloseAction?.Invoke();
        }

        public void LoadedMethod()
        {

        }
    }
}
