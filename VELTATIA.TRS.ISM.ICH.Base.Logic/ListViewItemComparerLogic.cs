/*
 * Turns a metadata type name into a list view sort key by adding a per-name offset to a base
 * value, such as the 5000 that SortBaseValue returns.
 */
using VELTATIA.TRS.ISM.ICH.Base.Interface;

namespace VELTATIA.TRS.ISM.ICH.Base.Logic
{
    public class ListViewItemComparerLogic : IListViewItemComparerLogic
    {
        /// <summary>
        /// ListView項目の並び替えの値の取得
        /// </summary>
        /// <param name="metadataname">メタデータ種別の名称</param>
        /// <param name="baseValue">ソート用値</param>
        /// <returns>並び替え用値</returns>
        public int SortValue (string metadataname, int baseValue)
        {
            int sort = new int();
            // Matching is exact and case-sensitive, so a name such as "Product Manufacturer"
            // misses every case and gets the default offset.
            switch (metadataname)
            {
                case "Substance":
                    sort = baseValue + 1;
                    break;
                case "Manufacturer":
                    sort = baseValue + 2;
                    break;
                case "Product":
                    // Example: Product with base 5000 yields 5003, which sorts after Substance
                    // (5001) and Manufacturer (5002).
                    sort = baseValue + 3;
                    break;
                case "Dosage Form":
                    sort = baseValue + 4;
                    break;
                case "Dosage Strength":
                    sort = baseValue + 5;
                    break;
                case "Excipient":
                    sort = baseValue + 7;
                    break;
                case "Indication":
                    sort = baseValue + 8;
                    break;
                case "Novel Excipient":
                    sort = baseValue + 9;
                    break;
                default:
                    // Offset 99 places any unlisted name after all listed ones when they share the
                    // same base.
                    sort = baseValue + 99;
                    break;

            }

            return sort;
        }

        /// <summary>
        /// ListView項目の並び替えの基準値
        /// </summary>
        /// <returns>並び替えの基準値</returns>
        public int SortBaseValue()
        {
            return 5000;
        }

    }

}
