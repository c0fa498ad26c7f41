/*
 * String names for the elements, attributes and file patterns of a CyraFen XML document;
 * CyraFenUtility writes elements and attributes under these names and CyraFenView reads them back,
 * so a changed value must match documents already on disk.
 */
using System;

namespace CyraFen.CyraFenEditor
{
    /// <summary>
    /// Element, attribute and type names of a CyraFen document.
    /// </summary>
    public class CyraFenConst
    {
        public const string Folder = "Folder";
        public const string Recordset = "Recordset";
        public const string Fields = "Fields";
        public const string Field = "Field";

        /// <summary>
        /// Attribute names are lowercase while element names are capitalised; XML names are
        /// case-sensitive, so the exact case matters.
        /// </summary>
        public const string Name = "name";
        public const string Time = "time";
        public const string Type = "type";
        public const string Id = "id";
        public const string ColumnList = "columnlist";
        public const string PreviewColumn = "previewcolumn";
        public const string ColumnWidthList = "columnwidthlist";

        public const string Path = "path";
        public const string Size = "size";
        public const string File = "File";
        public const string Self = "Self";
        public const string CyraFen = "CyraFen";

        public const string NormalType = "*.*";
        public const string HtmlType = "*.htm";
        public const string AccountType = "*.account";
        public const string TextBoxColumnType = "TextBox";
    }
}
