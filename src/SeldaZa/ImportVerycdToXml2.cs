/*
 * Scrapes an online archive into a tree of folders, recordsets and records as XML. ReadXml
 * downloads the index page and collects the archive page links. BuildXml downloads those pages in
 * parallel through MultiTaskPool and gathers each item's URL and title. It then downloads every
 * item page in parallel, reads the category and publish time, and records the item through
 * AddVerycdItem, which keeps sorted lists of categories. WriteToXml nests items under their
 * top-level category and then under the full category, one Recordset per category. Progress goes
 * through OnImportItemChange and the status bar, and exceptions become status messages instead of
 * stopping the import.
 */
using System;
using System.Collections;
using System.Security;
using System.Windows.Forms;
using System.Collections.Generic;

using CyraFen.CyraFenEditor;
using Common = ICSharpCode.SharpDevelop;

namespace CyraFen.SeldaZa
{
    public class ImportVerycdToXml2 : ImportItemToXml
    {
        /// <summary>
        /// Base address; the relative page links found by ReadXml are appended to it.
        /// </summary>
        const string verycdUrl = "http://lib.verycd.com/archive/";
        /// <summary>
        /// One scraped entry; category is expected in the form "Top/Sub" because the category lists
        /// split it at the first '/'.
        /// </summary>
        class VerycdItem
        {
            public string category;
            public string publishtime;
            public string title;
            public string url;
        }
        int count=0;
        /// <summary>
        /// Set when ReadXml starts, so the elapsed minutes shown by WriteToXml cover the whole
        /// import.
        /// </summary>
        System.DateTime m_StartTime;
        ArrayList m_PageList = new ArrayList();
        /// <summary>
        /// Distinct text before the first '/' of each category, re-sorted after every add.
        /// </summary>
        ArrayList m_BigCategoryList = new ArrayList();
        /// <summary>
        /// Distinct full categories, re-sorted after every add.
        /// </summary>
        ArrayList m_CategoryList = new ArrayList();
        /// <summary>
        /// Paired with m_VerycdTitleList: entry i of both comes from the same anchor, and the
        /// second pass in BuildXml matches them by index.
        /// </summary>
        ArrayList m_VerycdUrlList = new ArrayList();
        ArrayList m_VerycdTitleList = new ArrayList();
        /// <summary>
        /// Items that have a category and a publish time; WriteToXml reads only this list.
        /// </summary>
        ArrayList m_VerycdList = new ArrayList();
   
        public ImportVerycdToXml2(string fileType)
            : base(fileType)
        {
            this.RecordsetType = CyraFenConst.HtmlType;
        }
        public ImportVerycdToXml2(string fileType, string source)
            : base(fileType,source)
        {
            this.RecordsetType = fileType;
            this.Source = source;
        }


        /// <summary>
        /// Always replaces Source with the fixed base address. It returns the url even when the
        /// page list cannot be parsed, and returns null only when the download or trimming throws.
        /// </summary>
        protected override string ReadXml()
        {
            try
            {

                m_StartTime = System.DateTime.Now;
                this.Source = verycdUrl;
                string url = this.Source;

                Common.StatusBarService.SetMessage("Visiting - " + url);
                string strUTF8 = WebRequestGetAsync.ExecuteEx(url, "utf-8");
                // Cuts the page down to the page-list block so the links become direct children of
                // one element.
                string strXml = TrimPageList(strUTF8);
                System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
                try
                {
                    xmldoc.LoadXml(strXml);
                    // Only direct children named "a" with an href are taken; each relative href is
                    // joined to the base address.
                    foreach (System.Xml.XmlElement element in xmldoc.DocumentElement.ChildNodes)
                    {

                        if (element.Name == "a" && element.Attributes["href"] != null)
                        {
                            string strUrl = element.Attributes["href"].Value;
                            m_PageList.Add(verycdUrl + strUrl);


                        }
                    }
                    Common.StatusBarService.SetMessage("Found " + m_PageList.Count.ToString() + " html files.");
                }
                catch (Exception Exc)
                {

                    Common.StatusBarService.SetMessage("Error: " + Exc.Message);

                }
                return url;
            }
            catch (Exception Exc)
            {

                Common.StatusBarService.SetMessage("Error: " + Exc.Message);
                return null;
            }
        }
        /// <summary>
        /// Runs in two passes: first it collects item links from every archive page, then it reads
        /// the details of every item. Each pass downloads in parallel through MultiTaskPool, and
        /// the work stops quietly when ReadXml found no pages.
        /// </summary>
        protected override void BuildXml()
        {
            try
            {
                if (m_PageList.Count > 0)
                {
                    Queue q = new Queue();
                    for (int i = 0; i < m_PageList.Count; i++)
                    {
                        q.Enqueue(m_PageList[i].ToString());
                    }
                    Hashtable Result = null;
                    MultiTaskPool.DoCallBack CallTrimResourceList = new MultiTaskPool.DoCallBack(DelegateMessage);
                    MultiTaskPool.ParseCallBack LogicTrimResourceList = new MultiTaskPool.ParseCallBack(Static_TrimResourceList);
                    // The parse callback trims each downloaded page to its resource list; the
                    // message callback posts status text while the pool runs.
                    Result = MultiTaskPool.Execute(q, LogicTrimResourceList, CallTrimResourceList);

                    this.callEventCount = 0;
                    if (Result != null && Result.Count > 0)
                    {
                        // Hashtable order is unspecified, so items are not in page order, but each
                        // URL and its title are added together and stay paired by index.
                        IDictionaryEnumerator iDictionaryEnumerator = Result.GetEnumerator();
                        while (iDictionaryEnumerator.MoveNext())
                        {
                            try
                            {
                                // Pages whose trimming failed come back null or empty and are
                                // skipped.
                                if (iDictionaryEnumerator.Value == null)
                                {
                                    continue;
                                }
                                string strXml = iDictionaryEnumerator.Value.ToString();
                                if (string.IsNullOrEmpty(strXml))
                                {
                                    continue;
                                }

                                System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
                                xmldoc.LoadXml(strXml);
                                foreach (System.Xml.XmlElement element in xmldoc.DocumentElement.ChildNodes)
                                {
                                    if (element.Name == "a" && element.Attributes["href"] != null)
                                    {
                                        string strUrl = element.Attributes["href"].Value;
                                        m_VerycdUrlList.Add(strUrl);
                                        m_VerycdTitleList.Add(element.InnerText);
                                        this.callEventCount++;
                                        string strInfo = strUrl + " - " + element.InnerText;
                                        OnImportItemChange(new ImportItemEventArgs(strInfo, this.callEventCount));
                                    }
                                    
                                }
                                // Reset after each page; the finally block below also hides the
                                // bar.
                                CyraFenProgressBar.progressBar.Value = 0;

                            }
                            catch (Exception)
                            {
                            }
                        }

                    }

                   
                    Common.StatusBarService.SetMessage(m_VerycdUrlList.Count.ToString()+" items are importing, please wait...");
                    Queue qq = new Queue();
                    for (int i=0;i<m_VerycdUrlList.Count;i++)
                    {
                        qq.Enqueue(m_VerycdUrlList[i].ToString());
                    }
                    Hashtable ResultResourceInformation = null;
                    MultiTaskPool.DoCallBack CallTrimResourceInformation = new MultiTaskPool.DoCallBack(DelegateMessage);
                    MultiTaskPool.ParseCallBack LogicTrimResourceInformation = new MultiTaskPool.ParseCallBack(Static_TrimResourceInformation);
                    // Second pass: the results are looked up by item URL below, so each item
                    // page's trimmed details are found through its own URL.
                    ResultResourceInformation = MultiTaskPool.Execute(qq, LogicTrimResourceInformation, CallTrimResourceInformation);

                    System.Windows.Forms.Application.DoEvents();
                    this.callEventCount = 0;
                    if (ResultResourceInformation != null && ResultResourceInformation.Count > 0)
                    {
                        // Walks by index so that the title at the same index in m_VerycdTitleList
                        // belongs to this URL.
                        for(int i=0;i<m_VerycdUrlList.Count;i++)
                        {
                            try
                            {
                                string url = m_VerycdUrlList[i].ToString();
                                string strResult = ResultResourceInformation[url] as string;


                                // Item pages that failed or lack the detail markers give no
                                // result, and the item is never added.
                                if (string.IsNullOrEmpty(strResult))
                                {
                                    continue;
                                }

       
                                System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
                                xmldoc.LoadXml(strResult);
                                VerycdItem item = new VerycdItem();
                                item.title=m_VerycdTitleList[i].ToString();
                                item.url = m_VerycdUrlList[i].ToString();
                                // j counts the child elements of the details block: the 2nd holds
                                // the category and the 6th the publish time, and the loop stops
                                // there. With fewer than six children publishtime stays null,
                                // AddVerycdItem's Trim throws, and the catch below reports it and
                                // skips the item.
                                int j=0;
                                foreach (System.Xml.XmlElement element in xmldoc.DocumentElement.ChildNodes)
                                {
                                    j++;
                                    if(j==2)
                                    {
                                        item.category=element.InnerText;
                                    }
                                    if (j == 6)
                                    {
                                        item.publishtime = element.InnerText;
                                        break;

                                    }

                                }
                                AddVerycdItem(item);
                                this.callEventCount++;
                                string sInfo = " - " + m_VerycdUrlList.Count + " " + item.url + " - " + item.title;
                                OnImportItemChange(new ImportItemEventArgs(sInfo, this.callEventCount));
                            }
                            catch(Exception exc)
                            {
                                Common.StatusBarService.SetMessage("Error: " + exc.Message);
                            }
                        }
                        
                        // Runs only when the second pass returned results; otherwise no XML is
                        // built.
                        WriteToXml();
                        
                    }
                    
                }
            }
            catch (Exception Exc)
            {

                Common.StatusBarService.SetMessage("Error: " + Exc.Message);

            }
            finally
            {
                CyraFenProgressBar.progressBar.Value = 0;
                CyraFenProgressBar.progressBar.Visible = false;
            }
        }

        /// <summary>
        /// Produces Folder(root) &gt; Folder(top category) &gt; Folder(subcategory) &gt; Recordset
        /// &gt; Fields, with one Fields per item. The progress count is reset first so that it
        /// counts the records written here.
        /// </summary>
        private void WriteToXml()
        {
            try
            {
                this.callEventCount = 0;
                // The XML declaration is put in front of any text strXml already holds.
                this.strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + this.strXml + CRLF;
                // Create outer nodes
                this.strXml = this.strXml + "<Folder name=\"VeryCD\" time=\"" + CyraFenUtility.NewTimeId() + "\">" + CRLF;
                // With no categories or no items the root Folder is closed at once and the user is
                // told that nothing was imported.
                if (m_BigCategoryList == null || m_BigCategoryList.Count == 0 || m_CategoryList == null || m_CategoryList.Count == 0 || m_VerycdList == null || m_VerycdList.Count == 0)
                {
                    this.strXml = this.strXml + "</Folder>" + CRLF;
                    MsgBox.Show(" No VeryCD records are imported.",Msg.Information);
                    return;
                }
                // For each top category every full category is scanned, and the ones with a
                // matching prefix become subfolders, so the work grows with top categories times
                // categories times items.
                for (int i = 0; i < m_BigCategoryList.Count; i++)
                {
                    string strBig = m_BigCategoryList[i].ToString();
                    this.strXml = this.strXml + "<Folder name=\"" + SecurityElement.Escape(strBig) + "\" time=\"" + CyraFenUtility.NewTimeId() + "\">" + CRLF;
                    for (int j = 0; j < m_CategoryList.Count; j++)
                    {
                        string strCategory = m_CategoryList[j].ToString();
                        // Example: "Music/Pop" has '/' at index 5, so n is 6, strLittle is "Pop"
                        // and strBig2 is "Music".
                        int n=strCategory.IndexOf("/")+1;
                        
                        string strLittle = strCategory.Substring(n, strCategory.Length-n);
                        string strBig2 = strCategory.Substring(0, n-1);
                        if(strBig2==strBig)
                        {
                            this.strXml = this.strXml + "<Folder name=\"" + SecurityElement.Escape(strLittle) + "\" time=\"" + CyraFenUtility.NewTimeId() + "\">" + CRLF;
                          

                            string strColumnList = "publishtime|title|url";
                            this.strXml = this.strXml + "<Recordset name=\"" + SecurityElement.Escape(strLittle) + "\" type=\"" + this.RecordsetType + "\" time=\"" + CyraFenUtility.NewTimeId() + "\" columnlist=\"" + strColumnList + "\">" + CRLF;

                            for (int k = 0; k < m_VerycdList.Count; k++)
                            {
                                VerycdItem item = m_VerycdList[k]as VerycdItem;
                                // The title is passed through DoXmlFilter on every visit; this can
                                // be repeated because the substitutes contain none of the replaced
                                // characters. The publish time and URL are entity-escaped further
                                // down instead.
                                item.title = DoXmlFilter(item.title);
                                if (item.category == strBig+"/"+strLittle)
                                {
                                    string sInfo = "";

                                    sInfo = sInfo + "<Fields name=\"Rayfields\" time=\"" + CyraFenUtility.NewTimeId() + "\">" + CRLF;


                                    sInfo = sInfo + "<Field name=\"publishtime\" type=\"string\">" + SecurityElement.Escape(item.publishtime) + "</Field>" + CRLF;
                                    sInfo = sInfo + "<Field name=\"title\" type=\"string\">" + item.title + "</Field>" + CRLF;
                                    sInfo = sInfo + "<Field name=\"url\" type=\"string\">" + SecurityElement.Escape(item.url) + "</Field>" + CRLF;
                                    sInfo = sInfo + "</Fields>" + CRLF;
                                    this.strXml = this.strXml + sInfo;


                                    this.callEventCount++;
                                    string info = this.callEventCount.ToString() + " - " + item.title;
                                    OnImportItemChange(new ImportItemEventArgs(info, this.callEventCount));
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }
                            this.strXml = this.strXml + "</Recordset>" + CRLF;
                            this.strXml = this.strXml + "</Folder>" + CRLF;

                        }
                        
                    }
                    this.strXml = this.strXml + "</Folder>" + CRLF;
                }

                this.strXml = this.strXml + "</Folder>" + CRLF;

                TimeSpan elapsed = System.DateTime.Now - m_StartTime;
                // callEventCount now holds the number of Fields written, shown against the number
                // of items collected.
                MessageBox.Show(callEventCount.ToString() + " of " + m_VerycdList.Count + " VeryCD records are imported. (" + elapsed.TotalMinutes.ToString() + " minutes)", "CyraFen");
            }
            catch (Exception Exc)
            {

                Common.StatusBarService.SetMessage("Error: " + Exc.Message);
                CyraFenProgressBar.progressBar.Value = 0;

            }
        }

        private void DumpVerycdList()
        {

            for (int i = 0; i < m_BigCategoryList.Count; i++)
            {
                for (int j = 0; j < m_CategoryList.Count; j++)
                {
                    string category = m_CategoryList[j].ToString();
                    string bigCategory = category.Substring(0, category.IndexOf("/"));
                    if (bigCategory == m_BigCategoryList[i].ToString())
                    {
                        for (int k = 0; k < m_VerycdList.Count; k++)
                        {
                            VerycdItem item = m_VerycdList[k] as VerycdItem;
                            if (item.category == category)
                            {
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Swaps the five XML markup characters for look-alike characters instead of entities, so
        /// the title text stays readable as plain text in the output.
        /// </summary>
        private string DoXmlFilter(string s)
        {
            s = s.Replace ("&", "※") ;
            s = s.Replace("<", "（");
            s = s.Replace(">", "）");
            s = s.Replace("'", "‘");
            s = s.Replace("\"", "“");


            return s;
        }
        private bool ValidateXml(string s)
        {

            return true;
        }

        /// <summary>
        /// Trims all four fields, stores the item, and adds its top category and full category to
        /// their lists only if they are not already there. Both lists are then sorted with the
        /// default comparer. A category without '/' makes Substring(0, -1) throw.
        /// </summary>
        private void AddVerycdItem(VerycdItem item)
        {
            item.category=item.category.Trim();
            item.publishtime = item.publishtime.Trim();
            item.title = item.title.Trim();
            item.url = item.url.Trim();
            m_VerycdList.Add(item);
            count++;
            bool isFind = false;
            for (int i = 0; i < m_BigCategoryList.Count; i++)
            {
                // Example: "Music/Pop" gives "Music"; the same prefix is computed again below when
                // no match was found.
                string strBigCategory = item.category.Substring(0, item.category.IndexOf("/"));
                if (strBigCategory == m_BigCategoryList[i].ToString())
                {
                    isFind = true;
                    break;
                }
            }
            if (!isFind)
            {
                string strBigCategory = item.category.Substring(0, item.category.IndexOf("/"));
                m_BigCategoryList.Add(strBigCategory);
            }
            m_BigCategoryList.Sort();

            isFind = false;
            for (int i = 0; i < m_CategoryList.Count; i++)
            {

                if (item.category == m_CategoryList[i].ToString())
                {
                    isFind = true;
                    break;
                }
            }
            if (!isFind)
            {
                m_CategoryList.Add(item.category);
            }
            m_CategoryList.Sort();
        }
        /// <summary>
        /// Single-item counterpart of the second pass in BuildXml: it downloads one page, trims it,
        /// reads the 2nd and 6th children and adds the item. Failures only set a status message.
        /// </summary>
        private void ParseResourceInformation(string sTitle, string sUrl)
        {           
            VerycdItem item = new VerycdItem();
            item.title = sTitle;
            item.url = sUrl;
            
            try
            {
                    string strHtml = WebRequestGetAsync.ExecuteEx(sUrl, "utf-8");
                    
                    string strXml = TrimResourceInformation(strHtml);
                    if(strXml==null||strXml=="")
                    {
                        return;
                    }
                    System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
                    try
                    {
                        xmldoc.LoadXml(strXml);
                        int i = 0;
                        foreach (System.Xml.XmlElement element in xmldoc.DocumentElement.ChildNodes)
                        {
                            i++;
                            if (i == 2)
                            {
                                item.category = element.InnerText;
                            }
                            if (i == 6)
                            {
                                item.publishtime = element.InnerText;
                                break;
                            }
                        }
                        AddVerycdItem(item);
                    }
                    catch (Exception Exc)
                    {
                        Common.StatusBarService.SetMessage("Error: " + Exc.Message);
                    }

                
            }
            catch (Exception Exc)
            {
                Common.StatusBarService.SetMessage("Error: " + Exc.Message);
            }

        }


        #region Multithread
        //MultiThread
        private static void DelegateMessage(string s)
        {
            try
            {
                Common.StatusBarService.SetMessage(s);
                System.Windows.Forms.Application.DoEvents();

            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Static so the pool can call it. It returns null for empty input or when any step throws,
        /// for example when a marker is missing and IndexOf returns -1, which makes Substring
        /// throw.
        /// </summary>
        private static string Static_TrimResourceList(string s)
        {
            if (s == null || s == "")
            {
                return null;
            }
            string strXml = null;
            try
            {
                int i1 = s.IndexOf("<html");
                string strHtml = s.Substring(i1, s.Length - i1);
                strXml = "<?xml version='1.0' encoding='utf-8'?>" + strHtml;
                int i2 = strXml.IndexOf("<ol id=\"archiveResourceList\"");
                strXml = strXml.Substring(i2, strXml.Length - i2);
                int i3 = strXml.IndexOf("<div");
                // Cutting at i3 - 1 also drops the one character just before "<div".
                strXml = strXml.Substring(0, i3 - 1);
                strXml = strXml.Replace("\n", "");
                // Removing the li wrappers leaves the anchors as direct children of the list
                // element, which is what BuildXml iterates.
                strXml = strXml.Replace("<li>", "");
                strXml = strXml.Replace("</li>", "");


            }
            catch (Exception)
            {
                strXml = null;
            }
            return strXml;
        }
        /// <summary>
        /// Keeps the details block from its opening tag up to the marker that follows it. It
        /// returns null when either marker is missing or any step throws, so BuildXml skips that
        /// item.
        /// </summary>
        private static string Static_TrimResourceInformation(string s)
        {
            if (s == null || s == "")
            {
                return null;
            }
            string strXml = null;
            try
            {
                int i1 = s.IndexOf("<html");
                string strHtml = s.Substring(i1, s.Length - i1);
                strXml = "<?xml version='1.0' encoding='utf-8'?>" + strHtml;
                int i2 = strXml.IndexOf("<dl id=\"resourceInformation\">");
                if(i2==-1)
                {
                    return null;
                }
                strXml = strXml.Substring(i2, strXml.Length - i2);
                int i3 = strXml.IndexOf("<dt>最新更新时间");
                if(i3==-1)
                {
                    return null;
                }
                // The cut removes the block's closing tag, so "</dl>" is appended below to make
                // the fragment parse.
                strXml = strXml.Substring(0, i3-1);
                
                strXml = strXml.Replace("\n", "");


                strXml = strXml + "</dl>";
            }
            catch (Exception)
            {
                strXml = null;
            }
            return strXml;
        }
      

        #endregion

        #region TrimUri
        /// <summary>
        /// Same trimming as Static_TrimResourceInformation but without its own catch; missing
        /// markers still give null, and other exceptions reach the caller's catch.
        /// </summary>
        private string TrimResourceInformation(string s)
        {

            int i1 = s.IndexOf("<html");
            string strHtml = s.Substring(i1, s.Length - i1);
            string strXml = "<?xml version='1.0' encoding='utf-8'?>" + strHtml;
            int i2 = strXml.IndexOf("<dl id=\"resourceInformation\">");
            if (i2 == -1)
            {
                return null;
            }
            strXml = strXml.Substring(i2, strXml.Length - i2);
            int i3 = strXml.IndexOf("<dt>最新更新时间");
            if (i3 == -1)
            {
                return null;
            }
            strXml = strXml.Substring(0, i3 - 1);

            strXml = strXml.Replace("\n", "");

            strXml = strXml + "</dl>";
            return strXml;
        }


        /// <summary>
        /// Keeps the page-list block up to just before the next "&lt;/div&gt;" and strips newlines
        /// and dd wrappers. There is no marker check, so a missing marker throws and ReadXml's
        /// outer catch returns null.
        /// </summary>
        string TrimPageList(string s)
        {

            int i1 = s.IndexOf("<html");
            string strHtml = s.Substring(i1, s.Length - i1);
            string strXml = "<?xml version='1.0' encoding='utf-8'?>" + strHtml;
            int i2 = strXml.IndexOf("<dl id=\"archivePageList\">");
            strXml = strXml.Substring(i2, strXml.Length - i2);
            int i3 = strXml.IndexOf("</div>");
            strXml = strXml.Substring(0, i3 - 1);
            strXml = strXml.Replace("\n", "");
            strXml = strXml.Replace("<dd>", "");
            strXml = strXml.Replace("</dd>", "");
            return strXml;
        }
        /// <summary>
        /// Same trimming as Static_TrimResourceList but without its own catch, so exceptions reach
        /// the caller.
        /// </summary>
        private string TrimResourceList(string s)
        {

            int i1 = s.IndexOf("<html");
            string strHtml = s.Substring(i1, s.Length - i1);
            string strXml = "<?xml version='1.0' encoding='utf-8'?>" + strHtml;
            int i2 = strXml.IndexOf("<ol id=\"archiveResourceList\"");
            strXml = strXml.Substring(i2, strXml.Length - i2);
            int i3 = strXml.IndexOf("<div");
            strXml = strXml.Substring(0, i3 - 1);
            strXml = strXml.Replace("\n", "");
            strXml = strXml.Replace("<li>", "");
            strXml = strXml.Replace("</li>", "");
            return strXml;
        }
        #endregion
    }
}
