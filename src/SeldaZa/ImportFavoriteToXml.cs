/*
 * Reads the current user's Favorites folder location from the registry, walks it recursively and
 * builds one XML string. Each folder becomes a Folder element and each .url shortcut becomes a
 * Fields record holding a name and a URL. Load clears the buffer and fills it through
 * RefreshFavorites, LoadFavoritesFromFolder and LoadFavoritesFromPath, then wraps the result in a
 * root Folder element. All of these methods append to the shared strXml field, so the order of the
 * calls fixes how elements nest. FavoriteEvent reports each folder and shortcut for progress, and
 * errors go to a message box while reading goes on.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;


using CyraFen.CyraFenEditor;

namespace CyraFen.SeldaZa
{
    #region Favorite
    /// <summary>
    /// Event data for one folder or shortcut just read: a display text of the form name(path or
    /// URL), and the running count of events raised so far.
    /// </summary>
    public class FavoriteEventArgs : System.EventArgs
	{
		private readonly string _favorite;
		private readonly int _count;

		public FavoriteEventArgs(string Favorite,int Count)
		{
			_favorite = Favorite;
			_count = Count;
		}

		public string Favorite
		{
			get { return _favorite; }
		}
        public int Count
        {
            get { return _count; }
        }
	}

    public class ImportFavoriteToXml
	{
        /// <summary>
        /// Raised for each non-empty folder, each subfolder and each shortcut, so handlers can show
        /// progress while the walk runs.
        /// </summary>
        public event FavoriteEventHandler FavoriteEvent;
        
        protected virtual void OnFavoriteChange(FavoriteEventArgs e)
        {
            if (FavoriteEvent != null)
                FavoriteEvent(this, e);
        }

        /// <summary>
        /// Whatever was set through FavoritesPath is replaced by the registry lookup each time Load
        /// runs.
        /// </summary>
        string strFavoritesPath = "";
        /// <summary>
        /// The shared output buffer; every load method appends to it, so an element opened in one
        /// method is closed in the same method after its inner calls return.
        /// </summary>
        string strXml = "";
		const string CRLF="\r\n";
      

        int count;
        /// <summary>
        /// Not reset by Load, so a second Load on the same instance continues numbering from where
        /// the first stopped.
        /// </summary>
        int callEventCount;

        public ImportFavoriteToXml()
        {
           
        }
        public string Load()
        {
            strFavoritesPath = GetFavoritesPath();
            strXml = "";
            RefreshFavorites();
            // The recursion leaves a sequence of Folder elements in strXml, and they are wrapped
            // here between the root open and close tags.
            strXml = "<?xml version=\"1.0\" ?><" + CyraFenConst.Folder + " " + CyraFenConst.Name + "='" + CyraFenConst.CyraFen + "' " + CyraFenConst.Time + "='" + CyraFenUtility.NewTimeId() + "' " + CyraFenConst.Id + "='" + CyraFenUtility.NewTagId() + "'>" + strXml + "</" + CyraFenConst.Folder + ">";
            return strXml;
        }
        public string FavoritesPath { get { return strFavoritesPath; } set { strFavoritesPath = value; } }

        /// <summary>
        /// Reads the Favorites value from the current user's Explorer Shell Folders key and returns
        /// it as the folder path.
        /// </summary>
        string GetFavoritesPath()
        {
            RegistryKey regkey = Registry.CurrentUser;
            string favoritesPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
             RegistryKey key=regkey.OpenSubKey(favoritesPath);
             return (string)key.GetValue("Favorites");
        }

        void RefreshFavorites()
        {
            LoadFavoritesFromFolder(new DirectoryInfo(strFavoritesPath));
        }
        /// <summary>
        /// A folder with any entries first gets a Folder named CyraFenConst.Self that holds its own
        /// shortcuts; then each subdirectory gets its own Folder, read directly when it has no
        /// subfolders and recursed otherwise.
        /// </summary>
        void LoadFavoritesFromFolder(DirectoryInfo aobjDirInfo)
        {
            // Pumps pending window messages so the UI and any progress handlers stay responsive
            // during a long walk.
            Application.DoEvents();
            try
            {                
                // GetFileSystemInfos counts subfolders as well as files, so a folder holding only
                // subfolders still gets a Self element with an empty Recordset.
                if (aobjDirInfo.GetFileSystemInfos().Length > 0)
                {
                    callEventCount++;
                    OnFavoriteChange(new FavoriteEventArgs(aobjDirInfo.Name + "(" + aobjDirInfo.FullName + ")", callEventCount));
                    strXml = strXml + "<" + CyraFenConst.Folder + " " + CyraFenConst.Name + "='" + CyraFenConst.Self + "' " + CyraFenConst.Time + "='" + CyraFenUtility.NewTimeId() + "' " + CyraFenConst.Id + "='" + CyraFenUtility.NewTagId() + "'>" + CRLF;
                    LoadFavoritesFromPath(aobjDirInfo.FullName);
                    strXml = strXml + "</" + CyraFenConst.Folder + ">" + CRLF;
                }
                foreach (DirectoryInfo subDir in aobjDirInfo.GetDirectories())
                {
                    callEventCount++;
                    OnFavoriteChange(new FavoriteEventArgs(subDir.Name + "(" + subDir.FullName + ")", callEventCount));
                    // The name goes inside a single-quoted attribute, so & and ' are turned into
                    // entities first.
                    string strDir = subDir.Name.Replace("&", "&amp;").Replace("'", "&apos;");
                    strXml = strXml + "<" + CyraFenConst.Folder + " " + CyraFenConst.Name + "='" + strDir + "' " + CyraFenConst.Time + "='" + CyraFenUtility.NewTimeId() + "' " + CyraFenConst.Id + "='" + CyraFenUtility.NewTagId() + "'>" + CRLF;
                    try
                    {
                        // Example: a subfolder News with no subfolders of its own is read
                        // directly, while Tech holding Tech\Tools recurses, so Tech's own
                        // shortcuts end up in a nested Self folder.
                        if (subDir.GetDirectories().Length == 0)
                        {
                            LoadFavoritesFromPath(subDir.FullName);
                        }
                        else
                        {
                            LoadFavoritesFromFolder(subDir);
                        }
                    }
                    catch (Exception Exc)
                    {
                        // the folder stays closed and the next ones are still read
                        MsgBox.Show(Exc.Message, Msg.Error);
                    }

                    // Appended after the inner try, so the Folder element stays balanced even when
                    // reading the subfolder failed.
                    strXml = strXml + "</" + CyraFenConst.Folder + ">" + CRLF;
                }
            }
            catch (Exception Exc)
            {
                MsgBox.Show(Exc.Message, Msg.Error);
            }
        }


        /// <summary>
        /// Writes one Recordset with the Name|Path column list, then one Fields element per
        /// shortcut, and always closes the Recordset.
        /// </summary>
        void LoadFavoritesFromPath(string astrPath)
        {
            try
            {
                //write xml start
                strXml = strXml + "<" + CyraFenConst.Recordset + " " + CyraFenConst.Name + "='FavoritesUrl' " + CyraFenConst.Type + "='" + CyraFenConst.HtmlType + "' " + CyraFenConst.Time + "='" + CyraFenUtility.NewTimeId() + "' " + CyraFenConst.ColumnList + "='" + CyraFenConst.Name + "|" + CyraFenConst.Path + "' " + CyraFenConst.PreviewColumn + "='1' " + CyraFenConst.Id + "='" + CyraFenUtility.NewTagId() + "' >" + CRLF;
                //write xml end

                DirectoryInfo dirFavorites = new DirectoryInfo(astrPath);


                if (dirFavorites.GetFiles("*.url").Length > 0)
                {



                    foreach (FileInfo fileUrl in dirFavorites.GetFiles("*.url"))
                    {
                        // IndexOf greater than zero leaves out a file named only ".url", which
                        // would give an empty name.
                        if (fileUrl.Name.IndexOf(".url") > 0)
                        {
                            // The loop runs exactly once, so every Fields element written here is
                            // named "0".
                            for (int intIndex = 0; intIndex < 1; intIndex++)
                            {
                                IniFile ini = new IniFile(fileUrl.FullName);
                                // Example: "Docs.url" gives the name "Docs".
                                string name = fileUrl.Name.Substring(0, fileUrl.Name.IndexOf(".url"));
                                name = name.Replace("&", "&amp;");
                                // The URL comes from the InternetShortcut section of the shortcut
                                // file; & is escaped because the URL goes into element text.
                                string strUrl = ini.IniReadValue("InternetShortcut", "URL").Trim();
                                strUrl = strUrl.Replace("&", "&amp;");
                                string strModifiedTime = ini.IniReadValue("InternetShortcut", "Modified");
                                //write xml start
                                strXml = strXml + "      <" + CyraFenConst.Fields + " " + CyraFenConst.Name + "='" + System.Convert.ToString(intIndex) + "' " + CyraFenConst.Time + "='" + CyraFenUtility.NewTimeId() + "' " + CyraFenConst.Id + "='" + CyraFenUtility.NewTagId() + "'>" + CRLF;

                                strXml = strXml + "        <" + CyraFenConst.Field + " " + CyraFenConst.Name + "='" + CyraFenConst.Name + "' " + CyraFenConst.Type + "='string'>" + name + "</" + CyraFenConst.Field + ">" + CRLF;


                                strXml = strXml + "        <" + CyraFenConst.Field + " " + CyraFenConst.Name + "='" + CyraFenConst.Path + "' " + CyraFenConst.Type + "='string'>" + strUrl + "</" + CyraFenConst.Field + ">" + CRLF;
                                
                                strXml = strXml + "      </" + CyraFenConst.Fields + ">" + CRLF;


                                //write xml end
                                count++;
                                callEventCount++;

                                OnFavoriteChange(new FavoriteEventArgs(name + "(" + strUrl + ")", callEventCount));
                               
                            }
                        }
                    }


                }

            }
            catch (Exception Exc)
            {
                MsgBox.Show(Exc.Message, Msg.Error);

            }
            //write xml start
            strXml += "</Recordset>";
            //write xml end
        }

        /// <summary>
        /// Returns the url when it parses as the content of a wrapper element and null otherwise;
        /// for example "a&amp;b" fails and "a&amp;amp;b" passes.
        /// </summary>
        string ValidateUrl(string url)
        {
            try
            {
                string strTest = "<xml>" + url + "</xml>";
                System.Xml.XmlDocument xmlDoc=new System.Xml.XmlDocument();
                     xmlDoc.LoadXml(strTest);
            }
            catch
            {
                return null;
            }
            return url;
        }

    }
    #endregion
}
