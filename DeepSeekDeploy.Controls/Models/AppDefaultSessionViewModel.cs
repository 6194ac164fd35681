/*
 * Empty view model with no state or commands, only a parameterless constructor.
 */
using GalaSoft.MvvmLight;

namespace DeepSeekDeploy.Controls.Models
{
    public class AppDefaultSessionViewModel:ViewModelBase
    {
        public AppDefaultSessionViewModel() { }
    }
}
