using System;
using System.Collections.Generic;

namespace DraveDex.Cloud.Core.ExtractionProfile
{
    public class ExtractTagComparer : IComparer<IExtractTag>
    {
        // comparision constants used for understanding of the comparison values ...
        private const int X_EQ_Y = 0;
        private const int X_LT_Y = -1;
        private const int X_GT_Y = 1;

        /// <summary>
        /// Null sorts before any tag, then tags sort by Key ordinally, so case counts: "B@x" comes
        /// before "a@x".
        /// </summary>
        public int Compare(IExtractTag x, IExtractTag y)
        {
            if (x == null && y == null)
            {
                return X_EQ_Y;
            }
            if (x == null)
            {
                return X_LT_Y;
            }
            if (y == null)
            {
                return X_GT_Y;
            }

            // use string comparison based on key property
            return String.CompareOrdinal(x.Key, y.Key);
        }
    }
}
