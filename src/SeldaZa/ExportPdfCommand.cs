// ExportPdfCommand.cs

using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.Core;

using ICSharpCode.SharpDevelop;
using ICSharpCode.SharpDevelop.Gui;
using Raccoom.Xml;

using iTextSharp.text;
using iTextSharp.text.pdf;
using CyraFen.CyraFenEditor;
using System.Threading;
using System.Diagnostics;


namespace CyraFen.SeldaZa
{
	/// <summary>
	/// Menu command that turns the XML tree open in the CyraFen pad into a PDF. The root element
	/// becomes one chapter, each child of the root becomes a section, and nested Folder elements
	/// become subsections. A Recordset under a folder is written either as a table or, in web-page
	/// mode, as label/value text with a captured page image per record.
	/// </summary>
	public class ExportPdfCommand : AbstractMenuCommand
	{
		/// <summary>
		/// One instance lives as long as the command, so font and colour choices made in the dialog
		/// carry over to the next run. Run overwrites only the file name, titles, author, subject,
		/// header and numbering flag before each dialog.
		/// </summary>
		PdfProperty property = new PdfProperty();
		
		/// <summary>
		/// Copied from ExportWebPage in Run; for every recordset it selects WritePdfSectionTableEx
		/// instead of WritePdfSectionTable.
		/// </summary>
		private bool IsPreviewItem = false;
		/// <summary>
		/// Refreshed from the property for each top-level child and read by RecursiveAddSection, so
		/// nested headings follow the same numbering choice.
		/// </summary>
		private bool IsTocAddNumberTag = false;
		/// <summary>
		/// Kept as a field so the finally block in Run can close it even when the export fails
		/// midway.
		/// </summary>
		private Document pdfDocument = null;
		/// <summary>
		/// These fonts are built once per run by CreatePdfFont before the document opens; the
		/// section font also serves spacer paragraphs and the text in web-page mode.
		/// </summary>
		private Font pdfSectionFont;
		private Font pdfTableHeaderFont;
		private Font pdfTableColumnFont;
		private Font pdfTableCellFont;
		private Font pdfHeaderFooterFont;

		
		/// <summary>
		/// Binds the property grid directly to property, so edits land on that object as the user
		/// makes them. Any result other than OK returns false, which makes Run stop before the
		/// output file is touched.
		/// </summary>
		private bool GetPdfProperty()
		{
			PropertyForm propertyForm = new PropertyForm();
			propertyForm.propertyGrid.SelectedObject = property;
			propertyForm.TopMost = false;
			propertyForm.StartPosition = FormStartPosition.CenterScreen;
			
			if ( propertyForm.ShowDialog() != DialogResult.OK )
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// The order of steps matters: check the pad, fill defaults, show the dialog, delete the
		/// old file, create the writer, add metadata, build fonts, open the document, build the
		/// whole chapter tree, add it once, and close in finally.
		/// </summary>
		public override void Run()
		{
			string filename = string.Empty;

			try
			{
				PadDescriptor myPadContent = WorkbenchSingleton.Workbench.GetPad(typeof(CyraFenPad));
				// A missing link anywhere in the pad, interface and document chain means nothing
				// is loaded, so the user is told and nothing is written.
				if(myPadContent == null || ((CyraFenPad)myPadContent.PadContent).CyraFenInterface == null || ((CyraFenPad)myPadContent.PadContent).CyraFenInterface.CyraFenDocument == null)
				{
					string sOpenMsg = "Open a file firstly.";
					MsgBox.Show(sOpenMsg, Msg.info);
					
					return;
				}
				
				myPadContent.BringPadToFront();	
				XmlDocument xmlDoc = ((CyraFenPad)myPadContent.PadContent).CyraFenInterface.CyraFenDocument;
				if(xmlDoc == null)
					return;
			
				
				XmlNode rootNode = xmlDoc.DocumentElement;//获取根节点
				
				// Pumps pending window messages so the pad brought to the front can repaint before
				// the modal dialog; the later DoEvents calls keep the window responsive during a
				// long export.
				Application.DoEvents();
											
				// The default output goes to an xml folder beside the startup folder; for example,
				// startup folder X\bin gives X\xml\cyrafen.pdf.
				property.FileName = Path.GetFullPath(Application.StartupPath + "\\..\\xml\\cyrafen.pdf");	
				// The root element must carry the Name attribute; if it is absent, reading Value
				// throws and the catch below reports it.
				property.PdfTitle =rootNode.Attributes[CyraFenConst.Name].Value;
				property.Author = "author@mail.example";
				property.Subject = "CyraFen";
				property.Title = DateTime.Now.ToString();
				property.HeaderTitle = "http://www.homepage.example";
				property.AddTocNumberFlag = false;			
				if ( !this.GetPdfProperty() )
				{
					return;
				}
				property.AddTocNumberFlag = false;			
				filename = property.FileName;
				
				if (filename == null || filename == string.Empty)
					return;
				
				
				// A file that is locked by another program makes Delete throw, and the catch shows
				// the message before any PDF work starts.
				if (File.Exists(filename))
				{
					File.Delete(filename);
					Application.DoEvents();
				}

				pdfDocument = new Document(PageSize.Letter);
				PdfWriter pdfWriter = PdfWriter.GetInstance(pdfDocument, new FileStream(filename, FileMode.Create));

				// set the page properties
				pdfDocument.AddAuthor(property.Author);
				// Metadata is added after the writer is attached but before Open is called.
				pdfDocument.AddSubject(property.Subject);
				pdfDocument.AddTitle(property.Title);

				Application.DoEvents();

				pdfSectionFont = CreatePdfFont(property.SectionFont,property.SectionFontColor);
				pdfTableHeaderFont = CreatePdfFont(property.TableHeaderFont,property.TableHeaderFontColor);
				pdfTableColumnFont = CreatePdfFont(property.TableColumnFont, property.TableColumnFontColor);
				pdfTableCellFont = CreatePdfFont(property.TableCellFont, property.TableCellFontColor);
				// The header/footer font takes the section colour; there is no separate colour
				// property for it.
				pdfHeaderFooterFont = CreatePdfFont(property.HeaderFooterFont,property.SectionFontColor);

				IsPreviewItem = property.ExportWebPage;
				sHeaderTitle = property.HeaderTitle;
				// Registered as the page event before Open, so it receives events from the first
				// page on.
				PageOutline pageOutline = new PageOutline();
				pdfWriter.PageEvent = pageOutline;

				// open the document
				pdfDocument.Open();

				CyraFenProgressBar.Start();
				string pageTitle = rootNode.Attributes[CyraFenConst.Name].Value;
				// Everything goes into one chapter numbered 1. Sections are collected in memory
				// and only written when the chapter is added after the loop, so an exception
				// midway leaves the chapter unwritten.
				Chapter chapter = new Chapter(new Paragraph(pageTitle,pdfSectionFont), 1);
				chapter.BookmarkOpen = true;
				
				// Each child's 1-based position is its TOC tag; for example, the third child gets
				// "3", and with numbering on its heading reads "3 Name".
				for (int i = 0; i < rootNode.ChildNodes.Count; i++)
				{
					//获取子节点集合中的一个节点，该节点是一个元素节点
					XmlNode xmlNode = rootNode.ChildNodes[i];
					string labelItem = xmlNode.Attributes[CyraFenConst.Name].Value;
					string itemNumber = Convert.ToString((i+1));
					IsTocAddNumberTag = property.AddTocNumberFlag;
					
					if(IsTocAddNumberTag)
					{
						labelItem = itemNumber+ " " + labelItem;
					}

					sHeaderTitle = labelItem;
					SetFooter();

					// Passed to AddSection as the number depth for every top-level section and as
					// the starting depth for the recursion.
					int depth = 3;
					// This spacer paragraph leaves a blank line between the previous section's
					// content and the new heading.
					chapter.Add(new Paragraph("\n",pdfSectionFont));
					Paragraph paragraph = new Paragraph(labelItem,pdfSectionFont);
					Section section = chapter.AddSection(paragraph, depth);

					// Only Folder elements get a table or subsections; any other top-level element
					// produces just a heading.
					if(xmlNode.Name == CyraFenConst.Folder)
					{
						// Only the first child is tested for a Recordset; a recordset in a later
						// position gets no table at this level.
						if(xmlNode.HasChildNodes)
						{							
							XmlNode childNode = xmlNode.ChildNodes[0];
							if(childNode.Name == CyraFenConst.Recordset)
							{
								if(!IsPreviewItem)
								{
									WritePdfSectionTable(section,xmlNode.ChildNodes[0]);
								}
								else
								{
									WritePdfSectionTableEx(section,xmlNode.ChildNodes[0]);
								}
							}
						}
						
						// Nested folders are added after the table, so a folder's own records
						// appear before its subsections.
						RecursiveAddSection(xmlNode, section, depth, itemNumber);
					}					
					
					Application.DoEvents();

				}

				pdfDocument.Add(chapter);


				string sMsg = "Successfully exported to file: " + filename;
				CyraFenProgressBar.End(sMsg);
				MsgBox.Show(sMsg, Msg.info);
			}
			catch (Exception ee)
			{
				// Errors from anywhere in the export, including missing attributes, end the run
				// with a warning; finally still closes the document.
				MsgBox.Show(ee.Message, Msg.warn);
			}
			finally
			{
				// Close completes the PDF and releases the file stream opened for the writer.
				if(pdfDocument != null)
					pdfDocument.Close();
			}

		}
		
		
		
		/// <summary>
		/// Walks the Folder children of xmlNode depth-first, giving each one a subsection of
		/// section. A child's tag is sTocTag plus its 1-based position among all child nodes, with
		/// non-folders still counted; for example, tag "2" and a folder at index 2 give "2.3".
		/// </summary>
		public void RecursiveAddSection(XmlNode xmlNode, Section section, int depth,string sTocTag)
		{
			try
			{
				for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
				{
					//获取子节点集合中的一个节点，该节点是一个元素节点
					XmlNode childNode = xmlNode.ChildNodes[i];
					if(childNode.Name == CyraFenConst.Folder)
					{
						string sFolderName = childNode.Attributes[CyraFenConst.Name].Value;
						string sNewTocTag = sTocTag + "." + Convert.ToString((i+1));
						if(IsTocAddNumberTag)
						{
							sFolderName = sNewTocTag + " " + sFolderName;
						}
								
						sHeaderTitle = sFolderName;
						SetFooter();
						
						// Shows the folder heading on the progress bar so the user can follow the
						// walk.
						CyraFenProgressBar.SetProgress(sFolderName);
						Paragraph paragraph = new Paragraph(sFolderName,pdfSectionFont);
						section.Add(new Paragraph("\n",pdfSectionFont));
						Section sectionItem = section.AddSection(paragraph, depth);

						// As in Run, only the first child of the folder is checked for a
						// Recordset.
						if(childNode.HasChildNodes)
						{
							XmlNode innerNode = childNode.ChildNodes[0];
							if(innerNode.Name == CyraFenConst.Recordset)
							{
								if(!IsPreviewItem)
								{
									WritePdfSectionTable(sectionItem,childNode.ChildNodes[0]);
								}
								else
								{
									WritePdfSectionTableEx(sectionItem,childNode.ChildNodes[0]);
								}
							}
						}

						// Raised for the child call and restored afterwards, so the next sibling
						// is added with the same depth.
						depth++;
						RecursiveAddSection(childNode, sectionItem, depth, sNewTocTag);
						depth--;
					}
				}
			}
			catch (Exception ee)
			{
				// An error shows a message and abandons the remaining children at this level; the
				// caller then continues with its own siblings.
				MsgBox.Show(ee.Message, Msg.err);
			}

		}
		
		/// <summary>
		/// Handles only a Recordset whose Type attribute equals HtmlType; others are skipped
		/// without output. For each record it writes every field as a "name: text" line, captures
		/// the page whose URL is in the PreviewColumn field, and places the image in a centred
		/// one-cell table.
		/// </summary>
		private void WritePdfSectionTableEx(Section section,XmlNode xmlNode)
		{
			if(xmlNode.Name == CyraFenConst.Recordset)
			{
				if((xmlNode.Attributes[CyraFenConst.Type]) != null && ((xmlNode.Attributes[CyraFenConst.Type]).Value) == CyraFenConst.HtmlType)
				{
					string recordsetColumnList = xmlNode.Attributes[CyraFenConst.ColumnList].Value;
					// PreviewColumn is a zero-based index into each record's children; for
					// example, a value of 2 takes the third field's text as the URL.
					int pdfWebpageIndex = Convert.ToInt32(xmlNode.Attributes[CyraFenConst.PreviewColumn].Value);
					string[] labelItemArray = recordsetColumnList.Split(new char[] { '|' });
					// Each record needs at least as many children as ColumnList has entries;
					// otherwise ChildNodes[k] is null and the access throws out to Run's catch.
					int cellCount = labelItemArray.Length;
					int recordCount = xmlNode.ChildNodes.Count;
					
					section.Add(new Phrase("\n"));
					for (int j=0; j<recordCount; j++)
					{
						for (int k=0; k<cellCount; k++)
						{
							// The label comes from each field's Name attribute, not from
							// ColumnList.
							section.Add(new Phrase(xmlNode.ChildNodes[j].ChildNodes[k].Attributes[CyraFenConst.Name].Value + ": ",pdfSectionFont));
							section.Add(new Phrase(xmlNode.ChildNodes[j].ChildNodes[k].InnerText, pdfSectionFont));
							section.Add(new Phrase("\n"));
						}


						// This is the same fixed path CaptureWebPage writes to, so each record
						// overwrites the previous image, which is loaded into the table right
						// after capture.
						string sHtmlPageImage = Path.GetFullPath(Application.StartupPath + "\\..\\xml\\infovistapdf.png");
						string sHtmlPageUrl = xmlNode.ChildNodes[j].ChildNodes[pdfWebpageIndex].InnerText;
						CyraFenProgressBar.SetProgress(sHtmlPageUrl);
						// Keeps the bar moving without a known total, wrapping at 100; for
						// example, 95 becomes 5.
						CyraFenProgressBar.progressBar.Value= (CyraFenProgressBar.progressBar.Value+10)%100;
						CaptureWebPage(sHtmlPageImage, sHtmlPageUrl);
						
						PdfPTable table = new PdfPTable(1);
						table.HorizontalAlignment = Element.ALIGN_CENTER;
						Image image = Image.GetInstance(new Uri(sHtmlPageImage));
						// Passing true makes the cell scale the image to fit its width.
						PdfPCell cell = new PdfPCell(image, true);
						cell.BorderColor=BaseColor.LightGray;
						table.AddCell(cell);
						section.Add(table);
						
						// These blank lines separate one record's image from the next record's
						// text.
						section.Add(new Phrase("\n"));
						section.Add(new Phrase("\n"));
						section.Add(new Phrase("\n"));
						section.Add(new Phrase("\n"));
						section.Add(new Phrase("\n"));
						section.Add(new Phrase("\n"));
						section.Add(new Phrase("\n"));
						section.Add(new Phrase("\n"));
						section.Add(new Phrase("\n"));
						
					}
				}
			}			
		}
		
		/// <summary>
		/// Static, so one value is shared by all instances; Run and RecursiveAddSection set it to
		/// the heading currently being written.
		/// </summary>
		public static string sHeaderTitle = "";

		/// <summary>
		/// Runs url2bmp.exe from the data folder to render sUrl into a 1024x1200 PNG. The tool is
		/// always given the fixed xml-folder image path; sFileName is only deleted first, and the
		/// caller passes that same path.
		/// </summary>
		public void CaptureWebPage(string sFileName,string sUrl)
		{
			
			try
			{
				if(File.Exists(sFileName))
					File.Delete(sFileName);
			
				Thread.Sleep(100);

				string strProgFullFileName	= Path.GetFullPath(Application.StartupPath + "\\..\\data\\infovistadata");
				string strFullFileName = Path.GetFullPath(Application.StartupPath + "\\..\\xml\\infovistapdf.png");

				// Double quotes inside the URL become %22, so the URL cannot end its quoted
				// argument early.
				string strArg = "-file " + strFullFileName + " -format png -wx 1024 -wy 1200 -bx 1024 -by 1200 -notinteractive -removesb -url \"" + sUrl.Replace("\"", "%22") + "\"";
				
				
				Process	ieProcess		= new Process();
				
				// UseShellExecute must be false for output redirection and for CreateNoWindow to
				// take effect.
				ieProcess.StartInfo.UseShellExecute = false;
				ieProcess.StartInfo.RedirectStandardOutput = true;
				ieProcess.StartInfo.RedirectStandardError = true; 
				ieProcess.StartInfo.CreateNoWindow	= true;
				ieProcess.StartInfo.FileName		= strProgFullFileName + "\\url2bmp.exe";
				ieProcess.StartInfo.Arguments		= strArg;
				ieProcess.StartInfo.WorkingDirectory		= strProgFullFileName;
				ieProcess.Start();
				
				// Polling with DoEvents instead of blocking keeps the window painting; there is no
				// timeout, so the loop ends only when the tool exits.
				while(ieProcess.HasExited == false)
				{
					Thread.Sleep(50);
					Application.DoEvents();
				}					
			}
			catch (Exception)
			{
				
				
			}
			
			
		}

		
		
		
		/// <summary>
		/// Builds a table with one column per ColumnList entry. The first row is a header spanning
		/// all columns with the parent folder's name, then comes a row of column labels, then one
		/// row per record with each field's InnerText.
		/// </summary>
		private void WritePdfSectionTable(Section section,XmlNode xmlNode)
		{
			try
			{
				section.BookmarkOpen = true;
				
				if(xmlNode.Name == CyraFenConst.Recordset)
				{
					string recordsetColumnList = xmlNode.Attributes[CyraFenConst.ColumnList].Value;
					string[] labelItemArray = recordsetColumnList.Split(new char[] { '|' });
					int cellCount = labelItemArray.Length;

					int recordCount = xmlNode.ChildNodes.Count;
					// Split never returns an empty array, so cellCount is at least 1; a recordset
					// with no records writes nothing, not even the header.
					if(cellCount<=0 || recordCount<=0)
						return;
				
					PdfPTable table = new PdfPTable(cellCount);
					table.TotalWidth = 100;
					table.HorizontalAlignment = Element.ALIGN_CENTER;
					
					// With no ColumnWidthList, or one whose entry count differs from ColumnList,
					// each column gets an equal share of 100; for example, 4 columns give 25 each.
					// Otherwise each entry is parsed as an integer, and a non-number throws to the
					// catch.
					float width = table.TotalWidth / cellCount;
					float[] columnsWidth = new float[cellCount];
					string columnsWidthValueList = null;
					if(xmlNode.Attributes[CyraFenConst.ColumnWidthList] != null)
					{
						columnsWidthValueList = xmlNode.Attributes[CyraFenConst.ColumnWidthList].Value;
					}
					
					if(string.IsNullOrEmpty(columnsWidthValueList))
					{
						width=table.TotalWidth / cellCount;
						
						for (int j = 0; j < cellCount; j++)
						{
							columnsWidth[j] = width;
						}

					}
					else
					{
						string[] columnsWidthValueArray = columnsWidthValueList.Split(new char[] { '|' });
						if(columnsWidthValueArray.Length == cellCount)
						{
							for (int j=0; j<cellCount; j++)
							{
								columnsWidth[j] = Convert.ToInt32(columnsWidthValueArray[j]);
							}
						}
						else
						{
							width=table.TotalWidth / cellCount;
						
							for (int j = 0; j < cellCount; j++)
							{
								columnsWidth[j] = width;
							}
						}

					}

					table.TotalWidth = columnsWidth[0];

					
					// The header text is the enclosing folder's Name, so xmlNode must have a
					// parent carrying that attribute.
					string folderSectionTitle = xmlNode.ParentNode.Attributes[CyraFenConst.Name].Value;
					PdfPCell header = new PdfPCell(new Phrase(folderSectionTitle,pdfTableHeaderFont));

					header.HorizontalAlignment = Element.ALIGN_CENTER;
					header.SetLeading(30, 0);
					// Spanning every column makes the header a full row, so the label cells start
					// on a fresh row.
					header.Colspan = cellCount;
					header.Border = 0;
					header.BackgroundColor = new BaseColor(property.TableHeaderBackgroundColor); 
					table.AddCell(header);
					
					for (int j=0; j<cellCount; j++)
					{
						PdfPCell column = new PdfPCell(new Phrase(labelItemArray[j],pdfTableColumnFont));
						column.BackgroundColor = new BaseColor(property.TableColumnBackgroundColor);
						table.AddCell(column);
					}

					for (int j=0; j<recordCount; j++)
					{
						for (int k=0; k<cellCount; k++)
						{
							// Record j must have at least cellCount children; fewer makes this
							// throw, and the catch reports the whole recordset XML.
							string cellText = xmlNode.ChildNodes[j].ChildNodes[k].InnerText;

							PdfPCell cell = new PdfPCell(new Phrase(cellText, pdfTableCellFont));
							cell.BackgroundColor = new BaseColor(property.TableCellBackgroundColor); 
							cell.Colspan = 1; 
							table.AddCell(cell);
						}
						CyraFenProgressBar.SetProgress(xmlNode.Name + " - " + j.ToString());
					}


					section.Add(table);
				}
			}
			catch (Exception ee)
			{
				// The message includes the recordset's XML, and the section is left without a
				// table while the export continues.
				string sMsg = "WritePdfSectionTable()\n" +ee.Message+"\n"+xmlNode.OuterXml;
				MsgBox.Show(sMsg, Msg.err);
			}
		}

		/// <summary>
		/// Converts a System.Drawing font and colour into an iTextSharp font. It looks for a
		/// TrueType file named after the font in the fonts folder beside the system directory; for
		/// example, Arial maps to ...\fonts\Arial.ttf. A font found there keeps bold, italic and
		/// underline; otherwise Courier at the same size is used.
		/// </summary>
		public iTextSharp.text.Font CreatePdfFont(System.Drawing.Font myfont, System.Drawing.Color mycolor)
		{
		   string fontfile = @"..\fonts\"+myfont.Name +".ttf";
			// This family name has a font file with a different name, so the file name is set
			// explicitly.
			if(myfont.Name == "Microsoft YaHei")
			{
				fontfile = @"..\fonts\微软雅黑.ttf";
			}
			
		   // Combining with a relative part yields SystemDirectory\..\fonts\..., which resolves to
		   // the fonts folder next to the system directory.
		   string fontpath = Path.Combine(Environment.SystemDirectory,fontfile);

		
		   if ( File.Exists(fontpath) ) {

		        // Identity-H encoding lets any glyph in the font be written; false means the font
		        // is not embedded in the PDF.
		        BaseFont basefnt = BaseFont.CreateFont(fontpath, BaseFont.IDENTITY_H, false);
		        iTextSharp.text.Font newfont = new iTextSharp.text.Font(basefnt, myfont.Size);
		       
		        int style = iTextSharp.text.Font.NORMAL;
		     
		        if(myfont.Bold)style|= iTextSharp.text.Font.BOLD;
		        if (myfont.Italic)style |= iTextSharp.text.Font.ITALIC; 
		        if (myfont.Underline)style |= iTextSharp.text.Font.UNDERLINE;
		        newfont.SetStyle(style);
		    
		        newfont.Color = new BaseColor(mycolor);
		    
		        return newfont;

		    }
		   else {

                // The fallback keeps size and colour but drops bold, italic and underline.
                iTextSharp.text.Font newfont = new iTextSharp.text.Font(iTextSharp.text.Font.COURIER, myfont.Size, iTextSharp.text.Font.NORMAL);
                newfont.Color = new BaseColor(mycolor);

                return newfont;

		        }
		
		}
		
		
		
		/// <summary>
		/// Page event handler registered in Run; section and end-page events go straight to the
		/// base class, and paragraph events only increment a counter.
		/// </summary>
		private class PageOutline : PdfPageEventHelper
		{
		

			private int paragraphNumber = 0;

			public override void OnSection(PdfWriter writer, Document document,
			                               float paragraphPosition, int depth,  Paragraph title)
			{
				base.OnSection(writer, document, paragraphPosition, depth, title);
			}
			
			
			public override void OnEndPage(PdfWriter writer, Document document)
			{
				base.OnEndPage(writer, document);
			}
		
			
			public override void OnParagraph(PdfWriter writer,
			                                 Document document,
			                                 float position)
			{
				paragraphNumber++;
			}
			
		}
		
		private void SetFooter()
		{
		}


	}
}
