// Stand-in for the vendor framework's account service. There is no account server here: the user
// is never logged in, is not VIP, and login is refused.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Torlavex.Models.App;

namespace Torlavex.AppBase
{
    public class AccountManager
    {
        public AccountManager()
        {
            LoginCommand = new LoginCommandImpl(this);
        }

        public TorlavexUser User { get; set; } = new TorlavexUser();

        public bool IsLogin { get; set; }

        public event EventHandler UserChanged;

        /// <summary>Parameter: the owner window.</summary>
        public ICommand LoginCommand { get; }

        /// <summary>Login is refused: answers false and the user stays as it is.</summary>
        public Task<bool> LoginAsync(Window owner = null)
        {
            return Task.FromResult(false);
        }

        public Task LogoutAsync()
        {
            IsLogin = false;
            User = new TorlavexUser();
            UserChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        private sealed class LoginCommandImpl : ICommand
        {
            private readonly AccountManager _account;

            public LoginCommandImpl(AccountManager account)
            {
                _account = account;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => true;

            public async void Execute(object parameter)
            {
                await _account.LoginAsync(parameter as Window);
            }
        }
    }
}
