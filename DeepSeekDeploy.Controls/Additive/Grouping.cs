/*
 * Pairs a key with a caller-supplied sequence to implement IGrouping. The sequence is kept by
 * reference and asked for a new enumerator on each GetEnumerator, so a lazy query is evaluated
 * again each time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DeepSeekDeploy.Controls.Additive
{
    public class Grouping<TKey, TElement> : IGrouping<TKey, TElement>
    {
        private readonly IEnumerable<TElement> _elements;

        public Grouping(TKey key, IEnumerable<TElement> elements)
        {
            Key = key;
            _elements = elements;
        }

        public TKey Key { get; }

        public IEnumerator<TElement> GetEnumerator() => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
