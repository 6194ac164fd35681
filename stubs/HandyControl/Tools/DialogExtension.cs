// Stand-in for HandyControl's dialog extensions: the view model of a dialog's content hands back
// its Result when it calls CloseAction.
using System;
using System.Threading.Tasks;
using System.Windows;
using HandyControl.Controls;

namespace HandyControl.Tools.Extension
{
    public interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }

    public static class DialogExtension
    {
        /// <summary>Runs configure on the content's DataContext when it is a TContext.</summary>
        public static Dialog Initialize<TContext>(this Dialog dialog, Action<TContext> configure)
        {
            if (dialog.Content is FrameworkElement element && element.DataContext is TContext context)
            {
                configure(context);
            }
            return dialog;
        }

        /// <summary>
        /// Completes when the dialog closes, with the Result of the content's DataContext (an
        /// IDialogResultable of TResult, whose CloseAction closes the dialog), else default.
        /// </summary>
        public static Task<TResult> GetResultAsync<TResult>(this Dialog dialog)
        {
            var tcs = new TaskCompletionSource<TResult>();
            var resultable = (dialog.Content as FrameworkElement)?.DataContext as IDialogResultable<TResult>;
            if (resultable != null)
            {
                resultable.CloseAction = dialog.Close;
            }
            dialog.Closed += (s, e) => tcs.TrySetResult(resultable != null ? resultable.Result : default);
            if (dialog.IsClosed)
            {
                tcs.TrySetResult(resultable != null ? resultable.Result : default);
            }
            return tcs.Task;
        }
    }
}
