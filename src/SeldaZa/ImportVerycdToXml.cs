/*
 * Scrapes a web archive into the editor's nested folder XML, resuming after a saved item index.
 * ReadXml downloads the index page and collects the list pages whose number ranges reach
 * VerycdIndex or beyond. BuildXml reloads the items already saved in FileName, then fetches the
 * detail page of every newer entry and merges everything into shared category and item lists.
 * Finally it writes a root folder, one folder per big category and one per subcategory, each
 * subcategory holding a three-column recordset. The Trim helpers cut the HTML down to fragments
 * XmlDocument can load.
 */
using System;
using System.Collections;
using System.Security;
using System.Windows.Forms;
using System.Xml;

using CyraFen.CyraFenEditor;
using ICSharpCode.SharpDevelop;
using ICSharpCode.SharpDevelop.Gui;

namespace CyraFen.SeldaZa
{
    public class ImportVerycdToXml : ImportItemToXml
    {
        const String verycdUrl = "http://lib.verycd.com/archive/";

        /// <summary>
        /// VerycdIndex is the last item number already imported; only entries numbered above it are
        /// fetched. VerycdCount becomes the highest range end seen on the index page and is shown
        /// as the total in progress messages.
        /// </summary>
        private int VerycdIndex;
        private int VerycdCount;

        String FileName = "";

        /// <summary>
        /// m_CategoryList entries have the form "big/sub", and each item's category uses the same
        /// form; BuildXml matches items to folders by rebuilding that string.
        /// </summary>
        private ArrayList m_PageList = new ArrayList();
        private ArrayList m_BigCategoryList = new ArrayList();
        private ArrayList m_CategoryList = new ArrayList();
        private ArrayList m_VerycdList = new ArrayList();

        public ImportVerycdToXml(String fileName, String fileType, int verycdIndex)
            : base(fileType)
        {
            FileName = fileName;
            RecordsetType = CyraFenConst.HtmlType;
            
            VerycdIndex = verycdIndex;
        }
        public ImportVerycdToXml(String fileType, String source)
            : base(fileType, source)
        {
            RecordsetType = fileType;
            Source = source;
        }

        protected override string ReadXml()
        {
            try
            {
                Source = verycdUrl;

                String sUrl = Source;
                String sInfo = "Getting - " + sUrl;
                MsgBox.Show(sInfo, Msg.Information);

                bool matched = false;

                String sPage = WebRequestGetAsync.ExecuteEx(sUrl, "utf-8");
                String sElement = TrimPageList(sPage);

                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.LoadXml(sElement);

                    // Links are visited from last to first, so m_PageList ends up in reverse page
                    // order. The first three characters of each link text are dropped and the rest
                    // is read as "start-end".
                    for (int i = xmlDoc.DocumentElement.ChildNodes.Count - 1; i >= 0; i--)
                    {
                        XmlNode node = xmlDoc.DocumentElement.ChildNodes[i];
                        if (node.Name == "a" && node.Attributes["href"] != null)
                        {
                            String sRange = node.InnerText.Trim();
                            sRange = sRange.Substring(3);
                            String[] ss = sRange.Split('-');
                            int rangeStart = Convert.ToInt32(ss[0]);
                            int rangeEnd = Convert.ToInt32(ss[1]);
                            if (rangeEnd > VerycdCount)
                            {
                                VerycdCount = rangeEnd;
                            }

                            // Keeps every page whose range reaches the saved index. Example: with
                            // VerycdIndex 250 and ranges 1-100, 101-200, 201-300 and 301-400, the
                            // first two ranges are skipped and the last two are kept.
                            if ((rangeStart > VerycdIndex)
                                || (rangeStart <= VerycdIndex && VerycdIndex <= rangeEnd))
                            {
                                String sValue = node.Attributes["href"].Value;
                                m_PageList.Add(verycdUrl + sValue);

                                matched = true;
                            }
                        }

                    }
                    StatusBarService.SetMessage("Found " + m_PageList.Count.ToString() + " html files.");
                }
                catch (Exception se)
                {
                    StatusBarService.SetMessage("Error: " + se.Message);
                }    

                // Returning null when no page matched makes LoadXml skip BuildXml and return null.
                // Parse errors above are only reported, so matched alone decides the outcome.
                if (matched)
                {
                    return sUrl;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                StatusBarService.SetMessage("Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Merges items saved earlier with newly scraped ones and serializes them into strXml. An
        /// error on one list page is reported and the next page is still read; an error during
        /// serialization leaves strXml partly built and resets the progress bar.
        /// </summary>
        protected override void BuildXml()
        {
            if (m_PageList.Count <= 0)
            {
                return;
            }

            // Loading the earlier file first fills the category and item lists, so old and new
            // items end up in the same folders.
            GetPreviousVerycdItems();
            try
            {
                String sPage = "";

                for (int i = 0; i < m_PageList.Count; i++)
                {

                    String sUrl = m_PageList[i].ToString();
                    StatusBarService.SetMessage("Reading - " + sUrl);
                   
                    String sResult = WebRequestGetAsync.ExecuteEx(sUrl, "utf-8");

                    XmlDocument xmlDoc = new XmlDocument();
                    try
                    {
                        sPage = TrimResourceList(sResult);
                        xmlDoc.LoadXml(sPage);

                        // The list's start attribute gives the number of its first entry, so entry
                        // j is item start + j. Example: with start 201 and VerycdIndex 250,
                        // entries j = 0 to 49 are skipped and fetching begins at j = 50.
                        String s = xmlDoc.DocumentElement.Attributes["start"].Value;
                        int start = Convert.ToInt32(s);

                        callEventCount = 0;
                        for (int j = 0; j < xmlDoc.DocumentElement.ChildNodes.Count; j++)
                        {
                            if (VerycdIndex < (start + j))
                            {
                                XmlNode node = xmlDoc.DocumentElement.ChildNodes[j];
                                if (node.Name == "a" && node.Attributes["href"] != null)
                                {
                                    String strUrl = node.Attributes["href"].Value;

                                    ParseResourceInformation(node.InnerText, strUrl);

                                    // Here the event count is the absolute item number, shown
                                    // against VerycdCount. After the fetch loop it is reset to 0
                                    // and then counts serialized rows instead.
                                    callEventCount = start + j;
                                    String sInfo = "[" + callEventCount + "-" + VerycdCount.ToString() + "]" + node.InnerText;
                                    OnImportItemChange(new ImportItemEventArgs(sInfo, callEventCount));
                                }
                            }
                        }

                    } 
                    catch (Exception se)
                    {
                        StatusBarService.SetMessage("Error: " + se.Message);
                    }
                }
                callEventCount = 0;

                // The XML is built by string concatenation, so names, publish times and URLs go
                // through SecurityElement.Escape, and titles go through DoXmlFilter, before being
                // written.
                strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + strXml + CRLF;
                strXml += "<Folder name=\"VeryCD\" time=\"" + CyraFenUtility.NewTimeId() + "\">" + CRLF;

                for (int i = 0; i < m_BigCategoryList.Count; i++)
                {
                    String sBigCategory = m_BigCategoryList[i].ToString();
                    strXml += "<Folder name=\"" + SecurityElement.Escape(sBigCategory) + "\" time=\"" + CyraFenUtility.NewTimeId() + "\">" + CRLF;

                    for (int j = 0; j < m_CategoryList.Count; j++)
                    {
                        String sCategory = m_CategoryList[j].ToString();
                        // The category is split at its first slash: "A/B/C" gives parent "A" and
                        // name "B/C". Items match on parent + "/" + name, which rebuilds "A/B/C".
                        int index = sCategory.IndexOf("/") + 1;
                        String sCategoryName = sCategory.Substring(index, sCategory.Length - index);
                        String sParent = sCategory.Substring(0, index-1);
                        if (sParent == sBigCategory)
                        {
                            strXml += "<Folder name=\"" + SecurityElement.Escape(sCategoryName) + "\" time=\"" + CyraFenUtility.NewTimeId() + "\">" + CRLF;
                            string columnList = "publishtime|title|url";
                            strXml += "<Recordset name=\"" + SecurityElement.Escape(sCategoryName) + "\" type=\"" + RecordsetType + "\" time=\"" + CyraFenUtility.NewTimeId()
                                + "\" columnlist=\"" + columnList + "\">" + CRLF;

                            // Every subcategory scans the whole item list, so the work grows with
                            // the number of categories times the number of items.
                            for (int k = 0; k < m_VerycdList.Count; k++)
                            {
                                VerycdItem theVerycd = m_VerycdList[k] as VerycdItem;
                                // The filtered title is stored back on the item. Filtering it
                                // again changes nothing, since the replacements contain none of
                                // the replaced characters.
                                theVerycd.title = DoXmlFilter(theVerycd.title);
                                if (theVerycd.category == sBigCategory+"/"+sCategoryName)
                                {
                                    String sRayField = "";
                                    sRayField += "<Fields name=\"Rayfields\" time=\"" + CyraFenUtility.NewTimeId() + "\">" + CRLF;
                                    sRayField += "<Field name=\"publishtime\" type=\"string\">" + SecurityElement.Escape(theVerycd.publishtime) + "</Field>" + CRLF;
                                    sRayField += "<Field name=\"title\" type=\"string\">" + theVerycd.title + "</Field>" + CRLF;
                                    sRayField += "<Field name=\"url\" type=\"string\">" + SecurityElement.Escape(theVerycd.url) + "</Field>" + CRLF;
                                    sRayField += "</Fields>" + CRLF;
                                    strXml += sRayField;

                                    callEventCount++;
                                    String sCount = callEventCount.ToString() + " - " + theVerycd.title;
                                    OnImportItemChange(new ImportItemEventArgs(sCount, callEventCount));
                                    Application.DoEvents();
                                }
                            }
                            strXml += "</Recordset>" + CRLF;
                            strXml += "</Folder>" + CRLF;
                        }
                    }
                    strXml += "</Folder>" + CRLF;
                }

                strXml += "</Folder>" + CRLF;
            }
            catch (Exception se)
            {
                StatusBarService.SetMessage("Error: " + se.Message);
                CyraFenProgressBar.progressBar.Value = 0;
            }
        }

        /// <summary>
        /// One scraped or reloaded row; category holds "big/sub".
        /// </summary>
        private class VerycdItem
        {
            public String category;
            public String publishtime;
            public String title;
            public String url;
        }

        /// <summary>
        /// Reads a file in the layout BuildXml writes: a root folder, then big-category folders,
        /// then subfolders whose first child is the recordset. Each Fields row must have publish
        /// time, title and URL as its first three children, in that order. A missing or unreadable
        /// file is reported on the status bar and the import continues with empty lists.
        /// </summary>
        private void GetPreviousVerycdItems()
        {
            try
            {
                StatusBarService.SetMessage("Reading " + FileName);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(FileName);

                foreach (XmlElement folder in xmlDoc.DocumentElement.ChildNodes)
                {
                    String bigCategoryName = folder.Attributes["name"].Value;
                    if (!m_BigCategoryList.Contains(bigCategoryName))
                    {
                        m_BigCategoryList.Add(bigCategoryName);
                    }

                    foreach (XmlElement subfolder in folder.ChildNodes)
                    {
                        String subfolderName = subfolder.Attributes["name"].Value;

                        subfolderName = bigCategoryName + "/" + subfolderName;

                        if (!m_BigCategoryList.Contains(subfolderName))
                        {
                            m_CategoryList.Add(subfolderName);
                        }

                        if (subfolder.ChildNodes.Count == 0)
                        {
                            break;
                        }

                        XmlNode subrecordset = subfolder.ChildNodes[0];
                        foreach (XmlElement node in subrecordset.ChildNodes)
                        {
                            if (node.ChildNodes.Count < 3)
                            {
                                break;
                            }

                            VerycdItem info = new VerycdItem();

                            info.publishtime = node.ChildNodes[0].InnerText;
                            info.title = node.ChildNodes[1].InnerText;
                            info.url = node.ChildNodes[2].InnerText;
                            info.category = subfolderName;

                            if (!m_VerycdList.Contains(info))
                            {
                                m_VerycdList.Add(info);
                            }
                        }
                    }
                }

            }
            catch (Exception se)
            {
                StatusBarService.SetMessage("Error: " + se.Message);
            }
        }
        /// <summary>
        /// Makes a title usable as element text by replacing &amp;, &lt;, &gt;, ' and " with other
        /// characters rather than entity references, so the stored title itself changes.
        /// </summary>
        private String DoXmlFilter(String s)
        {
            s = s.Replace("&", "※");
            s = s.Replace("<", "（");
            s = s.Replace(">", "）");
            s = s.Replace("'", "‘");
            s = s.Replace("\"", "“");

            return s;
        }
        private bool ValidateXml(String s)
        {
            return true;
        }
        /// <summary>
        /// Trims all four fields, so a field left null by ParseResourceInformation throws here and
        /// the caller's catch drops the item. The part of the category before the first slash
        /// becomes the big category; a category with no slash also throws.
        /// </summary>
        private void AddVerycdItem(VerycdItem item)
        {
            item.category = item.category.Trim();
            item.publishtime = item.publishtime.Trim();
            item.title = item.title.Trim();
            item.url = item.url.Trim();

            if (!m_VerycdList.Contains(item))
            {
                m_VerycdList.Add(item);
            }

            int i = item.category.IndexOf("/");
            String bigCategory = item.category.Substring(0, i);
            if (!m_BigCategoryList.Contains(bigCategory))
            {
                m_BigCategoryList.Add(bigCategory);
            }

            if (!m_CategoryList.Contains(item.category))
            {
                m_CategoryList.Add(item.category);
            }
        }
        /// <summary>
        /// Fetches one entry's detail page and takes the category from the second child element and
        /// the publish time from the sixth child element of its information list. Title and URL
        /// come from the list link. If the information block is not found the entry is skipped, and
        /// any load or parse error is reported on the status bar instead of stopping the import.
        /// </summary>
        private void ParseResourceInformation(String sTitle, String sUrl)
        {
            VerycdItem verycdItem = new VerycdItem();
            verycdItem.title = sTitle;
            verycdItem.url = sUrl;

            try
            {
                String sResult = WebRequestGetAsync.ExecuteEx(sUrl, "utf-8");
                String sElement = TrimResourceInformation(sResult);

                if (sElement == null || sElement == "")
                {
                    return;
                }

                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.LoadXml(sElement);

                    int index = 0;
                    foreach (XmlElement childNode in xmlDoc.DocumentElement.ChildNodes)
                    {
                        index++;
                        if (index == 2)
                        {
                            verycdItem.category = childNode.InnerText;
                        }
                        if (index == 6)
                        {
                            verycdItem.publishtime = childNode.InnerText;
                            break;
                        }
                    }

                    AddVerycdItem(verycdItem);
                }
                catch (Exception se)
                {
                    StatusBarService.SetMessage("Error: " + se.Message);
                }
            }
            catch (Exception ex)
            {
                StatusBarService.SetMessage("Error: " + ex.Message);
            }
        }
        /// <summary>
        /// Cuts the page from the resource-information list up to just before the marker heading
        /// that follows it. It then removes line breaks and closes the list with &lt;/dl&gt;,
        /// because the cut drops the list's own end tag. Returns null when either marker is
        /// missing.
        /// </summary>
        private String TrimResourceInformation(String s)
        {
            int n = s.IndexOf("<html");
            String ss = s.Substring(n, s.Length - n);
            String header1 = "<?xml version='1.0' encoding='utf-8'?>";
            ss = header1 + ss;
            int n1 = ss.IndexOf("<dl id=\"resourceInformation\">");
            if (n1 == -1)
            {
                return null;
            }
            ss = ss.Substring(n1, ss.Length - n1);
            int n2 = ss.IndexOf("<dt>最新更新时间");
            if (n2 == -1)
            {
                return null;
            }
            ss = ss.Substring(0, n2 - 1);

            ss = ss.Replace("\n", "");
            ss = ss + "</dl>";
            return ss;
        }
        /// <summary>
        /// Cuts the archive page list out of the index page, ending one character before the first
        /// &lt;/div&gt;. Removing the dd tags makes the links direct children of the dl root that
        /// ReadXml walks. A missing marker makes Substring throw, which ReadXml catches.
        /// </summary>
        private String TrimPageList(String s)
        {
            int n = s.IndexOf("<html");
            String ss = s.Substring(n, s.Length - n);
            String header1 = "<?xml version='1.0' encoding='utf-8'?>";
            ss = header1 + ss;
            int n1 = ss.IndexOf("<dl id=\"archivePageList\">");
            ss = ss.Substring(n1, ss.Length - n1);
            int n2 = ss.IndexOf("</div>");
            ss = ss.Substring(0, n2 - 1);

            ss = ss.Replace("\n", "");
            ss = ss.Replace("<dd>", "");
            ss = ss.Replace("</dd>", "");

            return ss;
        }
        /// <summary>
        /// Makes the same kind of cut for one list page: the ol with its start attribute, up to the
        /// next div. Removing the li tags makes each entry link a direct child of ol.
        /// </summary>
        private String TrimResourceList(String s)
        {
            int n = s.IndexOf("<html");
            String ss = s.Substring(n, s.Length - n);
            String header1 = "<?xml version='1.0' encoding='utf-8'?>";
            ss = header1 + ss;
            int n1 = ss.IndexOf("<ol id=\"archiveResourceList\"");
            ss = ss.Substring(n1, ss.Length - n1);
            int n2 = ss.IndexOf("<div");
            ss = ss.Substring(0, n2 - 1);

            ss = ss.Replace("\n", "");
            ss = ss.Replace("<li>", "");
            ss = ss.Replace("</li>", "");
            return ss;
        }
    }
}
