/*
 * Describes one result field. CasGwFieldInfoList.SetupList fills it column by column and derives
 * DataType from AdoType.
 */
using System;

namespace belrovio.CoreLibrary
{
    public class CasGwFieldInfoItem
    {
        public string FieldName { get; set; }
        public int AdoType { get; set; }
        public Type DataType { get; set; }
        public int FieldSize { get; set; }
        public int Attributes { get; set; }
        public string FieldTitle { get; set; }
        public int DisplayWidth { get; set; }
        public bool IsSystem { get; set; }
        public int Precision { get; set; }
        public int NumericScale { get; set; }
    }
}
