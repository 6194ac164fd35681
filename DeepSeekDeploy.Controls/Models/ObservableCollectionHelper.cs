/*
 * Empties an ObservableCollection and refills it, in order, from another sequence. It does nothing
 * when either argument is null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DeepSeekDeploy.Controls.Models
{
    public static class ObservableCollectionHelper
    {
        public static void ReplaceItems<T>(this ObservableCollection<T> target, IEnumerable<T> newItems)
        {
            if (target == null || newItems == null) return;

            // Clear and then each Add raise their own change notifications, so bound views see a
            // reset followed by one add per item.
            target.Clear();
            foreach (var item in newItems)
            {
                target.Add(item);
            }
        }
    }
}
