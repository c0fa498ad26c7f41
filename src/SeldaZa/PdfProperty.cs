/*
 * Holds the export options that ExportPdfCommand shows in a PropertyGrid and then reads while
 * writing the PDF. Each property wraps a private field, and the Category and Description
 * attributes group and label entries in the grid. Fonts default to one family at 10 points, text
 * colours to black and table backgrounds to white. ExportPdfCommand keeps one instance, so values
 * the user edits persist between exports unless Run assigns them first.
 */
using System.ComponentModel;

using System.Drawing;
using ICSharpCode.SharpDevelop.Gui;
using Raccoom.Xml;
using CyraFen.CyraFenEditor;

namespace CyraFen.SeldaZa
{
	public class PdfProperty
	{
		private  string fileName = "CyraFen.pdf";
		private  string pdfTitle = "CyraFen Pdf Title";
		private  string title = "CyraFen Title";
		private  string subject = "CyraFen Subject";
		private  string author = "CyraFen Author";
		private  string headerTitle = "CyraFen";
		/// <summary>
		/// Defaults to true, but Run assigns false before showing the dialog.
		/// </summary>
		private  bool addTocNumberFlag = true;
		/// <summary>
		/// Left false by default, so exports use table mode unless the user turns web-page mode on.
		/// </summary>
		private  bool exportWebPage;

		/// <summary>
		/// CreatePdfFont looks for a .ttf file named after each font's Name and falls back to
		/// Courier when no such file exists.
		/// </summary>
		private  Font textFont = new Font("微软雅黑",10,FontStyle.Regular);
		private  Color textFontColor = Color.Black;
		
		private  Font sectionFont = new Font("微软雅黑",10,FontStyle.Regular);
		private  Color sectionFontColor = Color.Black;
		
		private  Font tableHeaderFont =new Font("微软雅黑",10,FontStyle.Regular);
		private  Color tableHeaderFontColor = Color.Black;
		/// <summary>
		/// The three background colours fill the header, column-label and data cells written by
		/// WritePdfSectionTable.
		/// </summary>
		private  Color tableHeaderBackgroundColor = Color.White;
		
		private  Font tableColumnFont = new Font("微软雅黑",10,FontStyle.Regular);
		private  Color tableColumnFontColor = Color.Black;
		private  Color tableColumnBackgroundColor = Color.White;
		
		private  Font tableCellFont = new Font("微软雅黑",10,FontStyle.Regular);
		private  Color tableCellFontColor = Color.Black;
		private  Color tableCellBackgroundColor = Color.White;
		
		/// <summary>
		/// Run pairs this font with SectionFontColor, since no separate colour exists for it.
		/// </summary>
		private  Font headerFooterFont = new Font("微软雅黑",10,FontStyle.Regular);
		private  bool showFooterFlag = true;
		
		/// <summary>
		/// Run writes the PDF to this path; a null or empty value makes Run stop without writing.
		/// </summary>
		[ReadOnly(false), Description("Output filename"), Category("Document")]
		public string FileName {
			get { return fileName; }
			set { fileName = value; }
		}
	
		[ReadOnly(false), Description("Pdf Title"), Category("Document")]
		public string PdfTitle {
			get { return pdfTitle; }
			set { pdfTitle = value; }
		}
		[Description("Title"), Category("Document"), ReadOnly(false)]
		public string Title {
			get { return title; }
			set { title = value; }
		}
		
		[Description("Document Property"), ReadOnly(false), Category("Document")]
		public string Subject {
			get { return subject; }
			set { subject = value; }
		}
		[Category("Document"), Description("Author"), ReadOnly(false)]
		public string Author {
			get { return author; }
			set { author = value; }
		}
		
		[Description("Header"), Category("Document"), ReadOnly(false)]
		public string HeaderTitle {
			get { return headerTitle; }
			set { headerTitle = value; }
		}
		
		

		/// <summary>
		/// DefaultValue tells the grid which value counts as unchanged, so other values are shown
		/// in bold and Reset restores this one.
		/// </summary>
		[Category("Document"), Description("Add TOC Number"), DefaultValue(true)]
		public  bool AddTocNumberFlag {
			get { return addTocNumberFlag; }
			set { addTocNumberFlag = value; }
		}
		
		/// <summary>
		/// When true, each HtmlType recordset is written as field text plus a captured page image
		/// per record.
		/// </summary>
		[Category("Document"), Description("Export Web Page"), DefaultValue(true)]
		public  bool ExportWebPage
		{
			get { return exportWebPage; }
			set { exportWebPage = value; }
		}

		[Category("Visual Style"), ReadOnly(false)]
		public  Font TextFont {
			get { return textFont; }
			set { textFont = value; }
		}	
		[Category("Visual Style"), ReadOnly(false)]
		public  Color TextFontColor {
			get { return textFontColor; }
			set { textFontColor = value; }
		}		
		
		
		[Category("Visual Style"), ReadOnly(false)]
		public  Font SectionFont {
			get { return sectionFont; }
			set { sectionFont = value; }
		}	
		
		[Category("Visual Style"), ReadOnly(false)]
		public  Color SectionFontColor {
			get { return sectionFontColor; }
			set { sectionFontColor = value; }
		}

		[Category("Visual Style"), ReadOnly(false)]
		public  Font TableHeaderFont {
			get { return tableHeaderFont; }
			set { tableHeaderFont = value; }
		}	
		
		[Category("Visual Style"), ReadOnly(false)]
		public  Color TableHeaderFontColor {
			get { return tableHeaderFontColor; }
			set { tableHeaderFontColor = value; }
		}
		
		[Category("Visual Style"), ReadOnly(false)]
		public  Color TableHeaderBackgroundColor {
			get { return tableHeaderBackgroundColor; }
			set { tableHeaderBackgroundColor = value; }
		}


		[Category("Visual Style"), ReadOnly(false)]
		public  Font TableColumnFont {
			get { return tableColumnFont; }
			set { tableColumnFont = value; }
		}	
		
		[Category("Visual Style"), ReadOnly(false)]
		public  Color TableColumnFontColor {
			get { return tableColumnFontColor; }
			set { tableColumnFontColor = value; }
		}
		
		[Category("Visual Style"), ReadOnly(false)]
		public  Color TableColumnBackgroundColor {
			get { return tableColumnBackgroundColor; }
			set { tableColumnBackgroundColor = value; }
		}


		[Category("Visual Style"), ReadOnly(false)]
		public  Font TableCellFont {
			get { return tableCellFont; }
			set { tableCellFont = value; }
		}	
		
		[Category("Visual Style"), ReadOnly(false)]
		public  Color TableCellFontColor {
			get { return tableCellFontColor; }
			set { tableCellFontColor = value; }
		}
		
		[Category("Visual Style"), ReadOnly(false)]
		public  Color TableCellBackgroundColor {
			get { return tableCellBackgroundColor; }
			set { tableCellBackgroundColor = value; }
		}
		
		[Category("Visual Style"), ReadOnly(false)]
		public  Font HeaderFooterFont {
			get { return headerFooterFont; }
			set { headerFooterFont = value; }
		}

		[Category("Visual Style"), Description("Show Header Footer"), DefaultValue(true)]
		public  bool ShowFooterFlag {
			get { return showFooterFlag; }
			set { showFooterFlag = value; }
		}
		
		/// <summary>
		/// The constructor does nothing; all defaults come from the field initializers.
		/// </summary>
		public PdfProperty()
		{
			
		}
		
	}
}
