using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DeepSeekDeployModels.Models
{
    /// <summary>
    /// Base of the bindable models: raises PropertyChanged.
    /// </summary>
    public class ModelInterface : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
