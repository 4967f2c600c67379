namespace Cysaren.Enumerators.Exchange
{
    using System;

    /// <summary>
    /// Page sizes for folder and item requests that adapt to the server's speed: a slow page halves
    /// the next one, a full page that came back fast doubles it, within bounds.
    /// </summary>
    public static class PagingHelper
    {
        /// <summary>
        /// Smallest page size
        /// </summary>
        private const int cMinimumPageSize = 10;

        /// <summary>
        /// Largest page size
        /// </summary>
        private const int cMaximumPageSize = 1000;

        /// <summary>
        /// A page that took at least this many seconds was slow
        /// </summary>
        private const int cSlowPageSeconds = 10;

        /// <summary>
        /// A page that took at most this many seconds was fast
        /// </summary>
        private const int cFastPageSeconds = 1;

        /// <summary>
        /// Gets the number of folders to ask for in the next page
        /// </summary>
        public static int NumberOfFolders { get; private set; } = Constants.cNumberOfElementsToQuery;

        /// <summary>
        /// Gets the number of items to ask for in the next page
        /// </summary>
        public static int NumberOfItems { get; private set; } = Constants.cNumberOfElementsToQuery;

        /// <summary>
        /// Adapts the folder page size to the last folder page
        /// </summary>
        /// <param name="pSeconds">Whole seconds the page took</param>
        /// <param name="pCount">Number of folders it returned</param>
        public static void SettlePagingOfFolders(int pSeconds, int pCount)
        {
            NumberOfFolders = Settle(NumberOfFolders, pSeconds, pCount);
        }

        /// <summary>
        /// Adapts the item page size to the last item page
        /// </summary>
        /// <param name="pSeconds">Whole seconds the page took</param>
        /// <param name="pCount">Number of items it returned</param>
        public static void SettlePagingOfItems(int pSeconds, int pCount)
        {
            NumberOfItems = Settle(NumberOfItems, pSeconds, pCount);
        }

        private static int Settle(int pPageSize, int pSeconds, int pCount)
        {
            if (pSeconds >= cSlowPageSeconds)
            {
                return Math.Max(cMinimumPageSize, pPageSize / 2);
            }

            if (pSeconds <= cFastPageSeconds && pCount >= pPageSize)
            {
                return Math.Min(cMaximumPageSize, pPageSize * 2);
            }

            return pPageSize;
        }
    }
}
