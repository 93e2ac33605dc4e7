/*
 * Walks a collection view by position, reading each item through the view's IList indexer, with a
 * cursor that starts before the first item and is moved by MoveNext.
 */
using System.Collections.Generic;
using System.Collections;

namespace DataHolder.Containers
{
    public class GenericDataEnumerator : IEnumerator
    {
        #region Variables
        private BaseGenericDataCollectionView collectionView;
        private int currentPos = -1;
        #endregion

        #region Constructors
        public GenericDataEnumerator(BaseGenericDataCollectionView collectionView)
        {
            this.collectionView = collectionView;
        }
        #endregion

        #region IEnumerator Members

        public void Reset()
        {
            currentPos = -1;
        }

        public object Current
        {
            get
            {
                return ((IList)collectionView)[currentPos];
            }
        }

        public bool MoveNext()
        {
            // The cursor is advanced before the check, so with Count 3 the calls return true at
            // positions 0, 1 and 2 and false at 3.
            currentPos++;

            return currentPos < collectionView.Count;
        }

        #endregion
    }
}
