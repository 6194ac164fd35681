/*
 * Holds the bindable fields of an invoice request form, each of which raises change notification
 * through SetValue, plus a QR image, a success-notice flag and a PDF address. SubmitCommand runs
 * Submit, which hides the success notice, checks that seven required fields are non-empty and
 * shows a warning toast when any of them is missing. DownloadPdfCommand hands DownloadPdfUrl to
 * the shell. All toasts go through ToastShow and appear centred on the application's main window.
 */
using DeepSeekDeploy.Controls.Toast;
using GalaSoft.MvvmLight.Command;
using Torlavex.UI.Mvvm;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace DeepSeekDeploy.Controls.ViewModels.MenuViewModel
{
    public class InvoicingWindowViewModel : UIVm
    {
        private string _OrderNumber;

        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNumber
        {
            get => _OrderNumber;
            set => SetValue(ref _OrderNumber, value);
        }

        private string _InvoiceHeadUp;

        /// <summary>
        /// 发票抬头
        /// </summary>
        public string InvoiceHeadUp
        {
            get => _InvoiceHeadUp;
            set => SetValue(ref _InvoiceHeadUp, value);
        }

        private string _TaxNumber;

        /// <summary>
        /// 单位税号
        /// </summary>
        public string TaxNumber
        {
            get => _TaxNumber;
            set => SetValue(ref _TaxNumber, value);
        }

        private string _Address;

        /// <summary>
        /// 注册地址
        /// </summary>
        public string Address
        {
            get => _Address;
            set => SetValue(ref _Address, value);
        }

        private string _Phone;

        /// <summary>
        /// 注册电话
        /// </summary>
        public string Phone
        {
            get => _Phone;
            set => SetValue(ref _Phone, value);
        }

        private string _BankName;

        /// <summary>
        /// 开户银行
        /// </summary>
        public string BankName
        {
            get => _BankName;
            set => SetValue(ref _BankName, value);
        }

        private string _BankAccount;

        /// <summary>
        /// 银行账户
        /// </summary>
        public string BankAccount
        {
            get => _BankAccount;
            set => SetValue(ref _BankAccount, value);
        }

        private string _UserEmail;

        /// <summary>
        /// 邮箱地址
        /// </summary>
        public string UserEmail
        {
            get => _UserEmail;
            set => SetValue(ref _UserEmail, value);
        }

        private string _Remark;

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get => _Remark;
            set => SetValue(ref _Remark, value);
        }

        /// <summary>
        /// 二维码
        /// </summary>
        private ImageSource _qrCode;
        public ImageSource QrCode
        {
            get => _qrCode;
            set => SetValue(ref _qrCode, value);
        }

        private bool _isOpenSucceedInfo = false;

        /// <summary>
        /// 成功创建提示
        /// </summary>
        public bool IsOpenSucceedInfo
        {
            get => _isOpenSucceedInfo;
            set => SetValue(ref _isOpenSucceedInfo, value);
        }
        /// <summary>
        /// PdfUrl
        /// </summary>
        private string _downloadPdfUrl ;

        /// <summary>
        /// PDF下载地址
        /// </summary>
        public string DownloadPdfUrl
        {
            get => _downloadPdfUrl;
            // Unlike the other properties, this setter assigns the field directly, so setting it
            // raises no change notification and bound views are not refreshed.
            set => _downloadPdfUrl = value;



        }
        /// <summary>
        /// 提交
        /// </summary>
        public RelayCommand SubmitCommand => new RelayCommand(Submit);

        /// <summary>
        /// Like SubmitCommand, this expression-bodied property creates a new RelayCommand on every
        /// read, so each binding lookup gets its own instance.
        /// </summary>
        public RelayCommand DownloadPdfCommand => new RelayCommand(DownloadPdf);

        #region button命令
        /// <summary>
        /// With UseShellExecute set to true, the shell opens DownloadPdfUrl with whatever program
        /// is registered for it, rather than starting it as an executable.
        /// </summary>
        private void DownloadPdf()
        {
            // 跳转出去pdf
            Process.Start(new ProcessStartInfo { FileName = DownloadPdfUrl, UseShellExecute = true });
        }
        /// <summary>
        /// 提交
        /// </summary>
        private async void Submit()
        {
            // The success notice is hidden at the start of every submission, before validation, so
            // a failed check leaves it closed.
            IsOpenSucceedInfo = false;
            try
            {
                // Only seven fields are required; UserEmail and Remark may be left empty.
                // IsNullOrEmpty counts whitespace as content, so a TaxNumber of " " passes this
                // check.
                if (string.IsNullOrEmpty(OrderNumber) || string.IsNullOrEmpty(InvoiceHeadUp) || string.IsNullOrEmpty(TaxNumber) || string.IsNullOrEmpty(Address) || string.IsNullOrEmpty(Phone) || string.IsNullOrEmpty(BankAccount) || string.IsNullOrEmpty(BankName))
                {
                    ToastShow("请检查必填项！", Enums.ToastIcons.Warning);
                    return;
                }
               
            }
            catch (Exception)
            {
                // Catching here keeps an exception from escaping the async void method, where
                // nothing could await it, and reports it with an error toast instead.
                ToastShow("异常,请联系客服咨询", Enums.ToastIcons.Error);
            }
        }
        #endregion


        /// <summary>
        /// The icon defaults to Error and is passed both as an argument and as the Icon option.
        /// Every toast uses the same fixed style: a #18181A background with white text, a Time of 3
        /// * 1000 (3000), an icon size of 30 and a font size of 14.
        /// </summary>
        private void ToastShow(string tipContent, Enums.ToastIcons toastIcons = Enums.ToastIcons.Error)
        {
            ToastView.Show(Application.Current.MainWindow, tipContent, toastIcons, new ToastOptions()
            {
                Icon = toastIcons,
                Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#18181A"),
                Location = Enums.ToastLocation.OwnerCenter,
                Time = 3 * 1000,
                IconSize = 30,
                FontSize = 14,
                Foreground = System.Windows.Media.Brushes.White
            });
        }
    }
}
