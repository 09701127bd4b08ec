using System.Collections.Generic;

namespace CoreLib
{
    /// <summary>
    /// Sorts summary items by running several comparers in turn; the first nonzero result decides.
    /// </summary>
    public class SummaryItemComparer : IComparer<StubEditor>
    {
        readonly IEnumerable<IComparer<RegistryResolver>> _comparers;
        bool                                                _ascending;

        /// <summary>
        /// Create a new instance of a <see cref="SummaryItemComparer"/>
        /// </summary>
        /// <param name="comparers">The comparers applied in order until one tells the items apart</param>
        /// <param name="ascending">True to sort ascending, false to sort descending</param>
        public SummaryItemComparer( IEnumerable<IComparer<RegistryResolver>> comparers, bool ascending )
        {
            this._comparers = comparers;
            this._ascending = ascending;
        }

        /// <summary>
        /// Compare operation for <see cref="StubEditor"/>
        /// </summary>
        public int Compare( StubEditor a, StubEditor b )
        {
            int c = 0;

            // Descending order swaps the arguments instead of negating, which avoids overflow on
            // int.MinValue. An empty comparer list makes all items equal.
            foreach ( IComparer<RegistryResolver> comparer in _comparers )
            {
                if ( _ascending )
                    c = comparer.Compare( a?.collectorEvaluator, b?.collectorEvaluator );
                else
                    c = comparer.Compare( b?.collectorEvaluator, a?.collectorEvaluator );

                if ( c != 0 )
                    break;
            }

            return c;
        }
    }
}
