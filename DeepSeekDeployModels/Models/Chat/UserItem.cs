using System.Collections.ObjectModel;

namespace DeepSeekDeployModels.Models.Chat
{
    /// <summary>
    /// What the user sent: the text, and the paths of the files attached to it.
    /// </summary>
    public class UserItem
    {
        public string Content { get; set; }

        public ObservableCollection<string> Files { get; set; } = new ObservableCollection<string>();
    }
}
