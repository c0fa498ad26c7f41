/*
 * Generates a calendar for the current year instead of reading a file, so ReadXml only returns the
 * column list. BuildXml makes a root CyraFen folder with twelve month folders. Each month folder
 * holds one recordset with a row per day. Each row's first column is the date and the others start
 * empty. OnImportItemChange is called once per day with a running count. The finished XML is
 * stored in strXml.
 */
using System;
using System.Xml;

using CyraFen.CyraFenEditor;

namespace CyraFen.SeldaZa
{
    /// <summary>
    /// Builds this year's calendar: a folder per month, a row per day.
    /// </summary>
    public class ImportCalendarToXml : ImportItemToXml
    {
        string columnList;

        public ImportCalendarToXml(string fileType, string columnList)
            : base(fileType)
        {
            this.columnList = columnList;
        }

        protected override string ReadXml()
        {
            return columnList;
        }

        protected override void BuildXml()
        {
            // Columns are pipe-separated: "Date|Note|Done" yields "TextBox|TextBox|TextBox", one
            // type for each column.
            string[] columns = columnList.Split('|');
            string columnType = CyraFenConst.TextBoxColumnType;
            for (int i = 1; i < columns.Length; i++)
            {
                columnType += "|" + CyraFenConst.TextBoxColumnType;
            }

            XmlNode root = CyraFenUtility.AddFolderNode(xmlDoc, CyraFenConst.CyraFen);
            int year = DateTime.Now.Year;
            for (int month = 1; month <= 12; month++)
            {
                string monthName = new DateTime(year, month, 1).ToString("yyyy-MM");
                XmlNode folder = CyraFenUtility.AddFolderNode(xmlDoc, monthName);
                root.AppendChild(folder);
                XmlNode recordset = CyraFenUtility.AddRecordsetNode(xmlDoc, monthName, RecordsetType, columnList, columnType, "0");
                folder.AppendChild(recordset);

                // DaysInMonth follows the year, so February gets 29 rows in a leap year, and a
                // whole run makes 365 or 366 rows and calls.
                for (int day = 1; day <= DateTime.DaysInMonth(year, month); day++)
                {
                    string date = new DateTime(year, month, day).ToString("yyyy-MM-dd");
                    XmlNode fields = CyraFenUtility.AddFieldsNode(xmlDoc, date);
                    recordset.AppendChild(fields);
                    CyraFenUtility.AddFieldNode(xmlDoc, fields, columns[0], date);
                    for (int i = 1; i < columns.Length; i++)
                    {
                        CyraFenUtility.AddFieldNode(xmlDoc, fields, columns[i], "");
                    }

                    callEventCount++;
                    OnImportItemChange(new ImportItemEventArgs(date, callEventCount));
                }
            }
            strXml = "<?xml version='1.0'?>" + root.OuterXml;
        }
    }
}
