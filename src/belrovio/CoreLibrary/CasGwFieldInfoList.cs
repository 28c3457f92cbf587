/*
 * Holds the field descriptions that a data-service query returns, built from a two-dimensional
 * metadata array, and finds fields by name. Name matching ignores case under the current culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace belrovio.CoreLibrary
{
    public class CasGwFieldInfoList : List<CasGwFieldInfoItem>
    {
        public CasGwFieldInfoItem GetItemByName(string name)
        {
            // Returns the first match when several fields share a name. Returns null when none
            // matches, which is also what the string indexer yields.
            var result = this.Where(i => i.FieldName.Equals(name, StringComparison.CurrentCultureIgnoreCase));

            if (result.Count() == 0)
                return null;

            return result.First();
        }

        /// <summary>
        /// Returns index of field with specified name or -1 if no such field exists.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int IndexOfName(string name)
        {
            // Scans from index 0 with the same comparison as GetItemByName, so both find the same
            // field.
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].FieldName.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    return i;
            }
            return -1;
        }


        public CasGwFieldInfoItem this[string name]
        {
            get { return GetItemByName(name); }
        }

        /// <summary>
        /// Each row of values describes one field, with nine columns in fixed order: name, ADO
        /// type, size, attributes, title, display width, system flag, precision and scale.
        /// </summary>
        public void SetupList(object[,] values)
        {
            // The list is cleared first, so any earlier contents are replaced.
            Clear();
            for (int i = 0; i <= values.GetUpperBound(0); i++)
            {
                // When a conversion fails, the exception propagates, and rows added before the bad
                // one stay in the list.
                try
                {
                    var item = new CasGwFieldInfoItem();
                    item.FieldName = values[i, 0].ToString();
                    item.AdoType = Convert.ToInt32(values[i, 1]);
                    item.DataType = DbTypeTranslator.GetNetTypeByAdoType(item.AdoType);
                    item.FieldSize = Convert.ToInt32(values[i, 2]);
                    item.Attributes = Convert.ToInt32(values[i, 3]);
                    item.FieldTitle = values[i, 4].ToString();
                    item.DisplayWidth = Convert.ToInt32(values[i, 5]);
                    item.IsSystem = Convert.ToBoolean(values[i, 6]);
                    item.Precision = Convert.ToInt32(values[i, 7]);
                    item.NumericScale = Convert.ToInt32(values[i, 8]);
                    this.Add(item);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
    }
}
