/*
 * Outline item collection that keeps each item's Parent and Level in step with where it sits in
 * the tree. Inserting or replacing sets the item's parent to the collection's owner and recomputes
 * the depth of it and all its descendants; removing or clearing detaches items to Level 0 and
 * relevels their subtrees. A null owner marks the top-level collection, whose items get Level 0.
 * ToList and GetLastItem see the tree flattened in pre-order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 大纲项集合类。
    /// </summary>
    public class OutlineItemCollection : Collection<OutlineItem>
    {
        /// <summary>
        /// 获取大纲项集合对应的上级大纲项。
        /// </summary>
        public OutlineItem ParentItem { get; private set; }

        /// <summary>
        /// 创建一个新的大纲项集合类的实例。
        /// </summary>
        /// <param name="item">集合对应的上级大纲项。</param>
        public OutlineItemCollection(OutlineItem item)
        {
            ParentItem = item;
        }

        /// <summary>
        /// The replaced item is detached to Level 0 with its subtree relevelled, and the new item
        /// is attached here.
        /// </summary>
        protected override void SetItem(int index, OutlineItem item)
        {
            var old = base[index];
            base.SetItem(index, item);
            old.Parent = null;
            old.Level = 0;
            CalcChildrenLevel(old);
            item.Parent = this.ParentItem;
            CalcLevel(item);
            CalcChildrenLevel(item);
        }

        protected override void ClearItems()
        {
            // Snapshot taken before clearing, since the base call empties the list that would
            // otherwise be walked.
            var old = this.ToArray();
            base.ClearItems();
            foreach (var item in old)
            {
                item.Parent = null;
                item.Level = 0;
                CalcChildrenLevel(item);
            }
        }

        protected override void InsertItem(int index, OutlineItem item)
        {
            base.InsertItem(index, item);
            // Parent must be set before CalcLevel, which counts ancestors through it.
            item.Parent = this.ParentItem;
            CalcLevel(item);
            CalcChildrenLevel(item);
        }

        protected override void RemoveItem(int index)
        {
            var old = base[index];
            base.RemoveItem(index);
            old.Parent = null;
            old.Level = 0;
            CalcChildrenLevel(old);
        }

        /// <summary>
        /// Level is the number of ancestors: 0 for items of the top-level collection, 1 for their
        /// children, and so on.
        /// </summary>
        private void CalcLevel(OutlineItem item)
        {
            var level = 0;
            for (var p = item.Parent; p != null; p = p.Parent)
            {
                level++;
            }

            item.Level = level;
        }

        /// <summary>
        /// Children are set relative to their parent, so a moved subtree keeps its inner shape: a
        /// detached item at 0 gives its children 1 and grandchildren 2.
        /// </summary>
        private void CalcChildrenLevel(OutlineItem item)
        {
            foreach (var m in item.Children)
            {
                m.Level = item.Level + 1;
                CalcChildrenLevel(m);
            }
        }

        /// <summary>
        /// 获取全部大纲项对象的列表。
        /// </summary>
        /// <returns>返回全部大纲项对象的列表。</returns>
        public List<OutlineItem> ToList()
        {
            // Pre-order over all depths, not only the direct items of this collection.
            var list = new List<OutlineItem>();
            foreach (var item in this)
            {
                AddToList(item, list);
            }

            return list;
        }

        private void AddToList(OutlineItem item, List<OutlineItem> list)
        {
            list.Add(item);
            foreach (var m in item.Children)
            {
                AddToList(m, list);
            }
        }

        /// <summary>
        /// 获取最后一个大纲项对象。
        /// </summary>
        /// <returns>返回最后一个大纲项对象。</returns>
        public OutlineItem GetLastItem()
        {
            // Null when the collection is empty.
            return this.ToList().LastOrDefault();
        }
    }
}
