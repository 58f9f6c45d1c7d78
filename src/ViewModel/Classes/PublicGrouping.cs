/*
 * Adapts either a wrapped IGrouping or a bare key into a grouping. With a wrapped grouping every
 * member forwards to it; with only a key it reports that key over an empty list. Equality and hash
 * code use the key alone, so groups with equal keys match whatever their items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DlnaApplication.ViewModel.Classes
{
    /// <summary>
    /// Implements an IGrouping using a key and a collection
    /// </summary>
    /// <typeparam name="TKey">Key type</typeparam>
    /// <typeparam name="TElement">Element type</typeparam>
    public class PublicGrouping<TKey, TElement> : IGrouping<TKey, TElement>
    {
        /// <summary>
        /// Each constructor sets one source: this field, or ikey with emptyGrouping. Every member
        /// checks this field first.
        /// </summary>
        private readonly IGrouping<TKey, TElement> _internalGrouping;
        private IEnumerable<TElement> emptyGrouping;
        private TKey ikey;

        /// <summary>
        /// Constructs a new PublicGrouping with an IGrouping&lt;TKey, TElement&gt;
        /// </summary>
        /// <param name="internalGrouping">internal IGrouping&lt;TKey, TElement&gt;</param>
        public PublicGrouping(IGrouping<TKey, TElement> internalGrouping)
        {
            _internalGrouping = internalGrouping;
        }

        /// <summary>
        /// Constructs a new PublicGrouping
        /// </summary>
        public PublicGrouping(TKey key)
        {
            ikey = key;
            emptyGrouping = new List<TElement>();
        }

        public override bool Equals(object obj)
        {
            var other = obj as PublicGrouping<TKey, TElement>;
            if (other != null)
            {
                return Key.Equals(other.Key);
            }
            return false;
        }

        /// <summary>
        /// Kept consistent with Equals: equal keys give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        #region IGrouping<TKey,TElement> Members

        public TKey Key
        {
            get
            {
                if (_internalGrouping != null)
                    return _internalGrouping.Key;
                return ikey;
            }
        }

        #endregion

        #region ICollection<TElement> Members

        public int Count
        {
            get
            {
                // Enumerable.Count may walk the wrapped grouping on each call.
                if (_internalGrouping != null)
                    return _internalGrouping.Count();
                return emptyGrouping.Count();
            }
        }

        public bool HasItems 
        {
            get 
            { 
                // Key-only instances always report false here, whatever Count returns.
                return (_internalGrouping != null && Count > 0); 
            } 
        }

        #endregion

        #region IEnumerable<TElement> Members

        public IEnumerator<TElement> GetEnumerator()
        {
            if (_internalGrouping != null)
                return _internalGrouping.GetEnumerator();
            return emptyGrouping.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            if (_internalGrouping != null)
                return _internalGrouping.GetEnumerator();
            return emptyGrouping.GetEnumerator();
        }

        #endregion
    }
}
