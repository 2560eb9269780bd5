/*
 * Wraps another IComparer and negates each of its results, so sorting with it gives the reverse
 * order.
 */
using System.Collections;

namespace ZalriNix
{
    public class Revision_InverseComparer : IComparer
    {
        IComparer m_comparer;
        public Revision_InverseComparer(IComparer comparer)
        {
            m_comparer = comparer;
        }
        public int Compare(object x, object y)
        {
            return -1 * m_comparer.Compare(x, y);
        }
    }
}
