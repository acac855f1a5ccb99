using System;
using System.Data;

namespace VELTATIA.TRS.Common.Win.Logic.Helpers
{
    /// <summary>
    /// Puts node group, metadata and leaf rows in their stored order: ascending by the SortOrder
    /// column, with rows that have no sort order first.
    /// </summary>
    public class SortUtility
    {
        private const string SortOrderColumn = "SortOrder";

        /// <summary>
        /// Sorts rows[left] to rows[right] in place; the rest of the array is left as it is.
        /// </summary>
        public void QuickSort(DataRowView[] rows, int left, int right)
        {
            while (left < right)
            {
                int pivot = Partition(rows, left, right);
                // Recurse into the smaller part and loop over the larger one, so the depth stays
                // logarithmic.
                if (pivot - left < right - pivot)
                {
                    QuickSort(rows, left, pivot - 1);
                    left = pivot + 1;
                }
                else
                {
                    QuickSort(rows, pivot + 1, right);
                    right = pivot - 1;
                }
            }
        }

        private static int Partition(DataRowView[] rows, int left, int right)
        {
            int middle = left + (right - left) / 2;
            Swap(rows, middle, right);
            double? pivot = SortOrder(rows[right]);
            int store = left;
            for (int i = left; i < right; i++)
            {
                if (Compare(SortOrder(rows[i]), pivot) < 0)
                {
                    Swap(rows, i, store);
                    store++;
                }
            }
            Swap(rows, store, right);
            return store;
        }

        private static int Compare(double? a, double? b)
        {
            if (!a.HasValue) return b.HasValue ? -1 : 0;
            if (!b.HasValue) return 1;
            return a.Value.CompareTo(b.Value);
        }

        private static double? SortOrder(DataRowView row)
        {
            object value = row[SortOrderColumn];
            return value == null || value == DBNull.Value ? null : Convert.ToDouble(value);
        }

        private static void Swap(DataRowView[] rows, int i, int j)
        {
            if (i == j) return;
            DataRowView temp = rows[i];
            rows[i] = rows[j];
            rows[j] = temp;
        }
    }
}
