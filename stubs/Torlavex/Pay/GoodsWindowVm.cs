// Stand-in for the vendor framework's base view model of goods (purchase) windows: goods, pay
// types and the order QR code, loaded once the window is set.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Torlavex.Models.App;
using Torlavex.UI.Mvvm;

namespace Torlavex.AppBase.Pay
{
    public class GoodsWindowVm : UIVm
    {
        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();
        private Window _window;
        private bool _loadStarted;
        private bool _isGoodsLoading, _isQrcodeLoading, _qrcodeError, _isQrcodePayMode = true;
        private ImageSource _qrcodeImage;
        private GoodsInfo _selectedGoods;
        private PayTypeInfo _selectedPayTypeInfo;

        public virtual string WindowName => "";

        /// <summary>Where the window was opened from.</summary>
        public string Source { get; set; }

        /// <summary>Setting the window the first time loads pay types and goods.</summary>
        public Window Window
        {
            get => _window;
            set
            {
                _window = value;
                if (value != null && !_loadStarted)
                {
                    _loadStarted = true;
                    _ = LoadAsync();
                }
            }
        }

        public bool IsGoodsLoading { get => _isGoodsLoading; set => SetValue(ref _isGoodsLoading, value); }
        public bool IsQrcodeLoading { get => _isQrcodeLoading; set => SetValue(ref _isQrcodeLoading, value); }
        public bool QrcodeError { get => _qrcodeError; set => SetValue(ref _qrcodeError, value); }
        public bool IsQrcodePayMode { get => _isQrcodePayMode; set => SetValue(ref _isQrcodePayMode, value); }
        public ImageSource QrcodeImage { get => _qrcodeImage; set => SetValue(ref _qrcodeImage, value); }
        public GoodsInfo SelectedGoods { get => _selectedGoods; set => SetValue(ref _selectedGoods, value); }
        public ObservableCollection<PayTypeInfo> PayTypeCollection { get; } = new ObservableCollection<PayTypeInfo>();
        public PayTypeInfo SelectedPayTypeInfo { get => _selectedPayTypeInfo; set => SetValue(ref _selectedPayTypeInfo, value); }

        /// <summary>Selects the goods and makes its order QR code.</summary>
        protected void SelectGoods(GoodsInfo goods)
        {
            SelectedGoods = goods;
            _ = LoadQrcodeAsync();
        }

        private async Task LoadAsync()
        {
            await LoadPayTypesAsync();
            await LoadGoodsAsync();
        }

        protected virtual Task LoadGoodsAsync() => Task.CompletedTask;

        protected virtual Task LoadPayTypesAsync() => Task.CompletedTask;

        protected virtual Task LoadQrcodeAsync() => Task.CompletedTask;

        /// <summary>One command per calling property, made on first use.</summary>
        protected ICommand EnsureCommand(Action execute, Func<bool> canExecute = null, [CallerMemberName] string name = null)
        {
            if (!_commands.TryGetValue(name, out var command))
            {
                command = new Command(_ => execute(), _ => canExecute?.Invoke() ?? true);
                _commands[name] = command;
            }
            return command;
        }

        protected ICommand EnsureCommand<T>(Action<T> execute, Func<T, bool> canExecute = null, [CallerMemberName] string name = null)
        {
            if (!_commands.TryGetValue(name, out var command))
            {
                command = new Command(p => execute(p is T t ? t : default), p => canExecute?.Invoke(p is T t ? t : default) ?? true);
                _commands[name] = command;
            }
            return command;
        }

        private sealed class Command : ICommand
        {
            private readonly Action<object> _execute;
            private readonly Func<object, bool> _canExecute;

            public Command(Action<object> execute, Func<object, bool> canExecute)
            {
                _execute = execute;
                _canExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }

            public bool CanExecute(object parameter) => _canExecute(parameter);

            public void Execute(object parameter) => _execute(parameter);
        }
    }
}
