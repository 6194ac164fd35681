/*
 * Chooses the item template for conversation lists: a Conversation gets TrueTemplate while its
 * IsUpdateItemName flag is set and FalseTemplate otherwise, and any other item falls back to the
 * base selector.
 */
using DeepSeekDeploy.DataDB.Models;
using System.Windows;
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.TemplateSelector
{
    public class CListSelectorDataTemplate : DataTemplateSelector
    {
        public DataTemplate? TrueTemplate { get; set; }
        public DataTemplate? FalseTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Conversation conversation)
            {
                if (conversation.IsUpdateItemName)
                    return this.TrueTemplate;
                return this.FalseTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
