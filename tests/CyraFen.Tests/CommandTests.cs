/*
 * Drives the menu commands through a workbench and checks the files they write. The theory imports
 * a calendar or account year over an existing default file. It expects twelve month folders, one
 * row per day of the current year, a .bak holding the old file, and a pad document equal to the
 * saved file. The fact shows that, with no CyraFen pad, the import only raises a message box and
 * leaves the file unchanged.
 */
using System;
using System.IO;
using System.Xml;
using ICSharpCode.SharpDevelop.Gui;
using CyraFen.CyraFenEditor;
using CyraFen.SeldaZa;
using Xunit;

namespace CyraFen.Tests
{
    public class CommandTests
    {
        [Theory]
        [InlineData("Import Calendar", CyraFenConst.NormalType, "日期|任务")]
        [InlineData("Import Account", CyraFenConst.AccountType, "日期|吃饭|餐馆|衣服|交通|通讯|医院|宝贝|运动|超市|网购|水电煤物业|杂项|说明")]
        public void NewDocumentReplacesDefaultFromMenu(string menu, string type, string columns)
        {
            DefaultWorkbench workbench = Program.CreateWorkbench(new string[0]);
            string file = CyraFenService.DefaultFileName;
            File.WriteAllText(file, "<Folder name='old'/>");

            Ui.Click(workbench, menu);

            XmlDocument doc = Ui.Document(workbench);
            int year = DateTime.Now.Year;
            // One Fields row per day: 365, or 366 in a leap year.
            int days = DateTime.IsLeapYear(year) ? 366 : 365;
            Assert.Equal(12, doc.SelectNodes("/Folder/Folder").Count);
            Assert.Equal(days, doc.SelectNodes("//Fields").Count);
            // XPath counts from 1, so Folder[2] is February, and its first row's first field is
            // the 1st, for example 2024-02-01.
            XmlElement recordset = (XmlElement)doc.SelectSingleNode("/Folder/Folder[2]/Recordset");
            Assert.Equal(columns, recordset.GetAttribute("columnlist"));
            Assert.Equal(type, recordset.GetAttribute("type"));
            Assert.Equal(columns.Split('|').Length, recordset.FirstChild.ChildNodes.Count);
            Assert.Equal(year + "-02-01", recordset.FirstChild.FirstChild.InnerText);
            Assert.Equal("<Folder name='old'/>", File.ReadAllText(file + ".bak"));
            Assert.Equal(doc.OuterXml, Load(file).OuterXml);
            Assert.Equal(days + " items are imported to " + file, workbench.StatusLabel.Text);
        }

        [Fact]
        public void WithoutPadAsksForAFile()
        {
            // This workbench is built without CreateWorkbench, so no CyraFen pad is added.
            WorkbenchSingleton.Workbench = new DefaultWorkbench();
            string file = CyraFenService.DefaultFileName;
            File.WriteAllText(file, "<Folder name='old'/>");

            Assert.Equal(new[] { "CyraFen" }, Ui.Answer(delegate { new ImportAccountCommand().Run(); }));
            Assert.Equal("<Folder name='old'/>", File.ReadAllText(file));
        }

        static XmlDocument Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }
    }
}
