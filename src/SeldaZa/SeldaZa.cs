/*
 * Walks a directory tree into a nested XML description of folders and file records, and provides
 * menu commands that import calendar or account data into an XML file and open it. ImportFileToXml
 * descends from DirectoryPath, adds a folder node per directory and a recordset of five text
 * fields per matching file, and raises ImportFileEvent with a running step number for every folder
 * and file visited. ImportCalendarCommand and its account subclass call Customize before building
 * the importer, then save the returned XML to the default file and open it. UrlDragDropManager
 * turns dropped links on a control into Uri events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using CyraFen.CyraFenEditor;
using ICSharpCode.SharpDevelop.Gui;
using ICSharpCode.SharpDevelop;
using ICSharpCode.Core;
using Raccoom.Xml;
using System.Xml.Serialization;
namespace CyraFen.SeldaZa
{
	#region ImportFileEventArgs

	/// <summary>
	/// ImportFileEventArgs.
	/// </summary>
	public class ImportFileEventArgs :EventArgs
	{
		private readonly string _file;
		private readonly int _count;
		
		/// <summary>
		/// Carries the text shown for one progress step and the running step number at that point.
		/// </summary>
		public ImportFileEventArgs(string file, int count)
		{
			_file = file;
			_count = count;
		}
		
		public string File{
			get {
				return _file;
			}
		}
		
		public int Count{
			get {
				return _count;
			}
		}
	}
	#endregion

	#region ImportFileToXml
	
	/// <summary>
	/// ImportFileToXml
	/// </summary>
	public class ImportFileToXml
	{
		private const string NewLineString = "\r\n";		
		private ImportFileEventHandler	m_importFileEvent;
		/// <summary>
		/// Shared by every folder and file step during one Load, so the number keeps growing across
		/// recursion levels.
		/// </summary>
		private int callEventCount = 0;
		/// <summary>
		/// Both defaults are replaced by the constructor argument, so one string serves as the file
		/// search pattern and as the recordset type.
		/// </summary>
		private string FileFilterType = "*.*";
		private string RecordsetType = CyraFenConst.NormalType;
		
		private string strXml = "";
		private XmlDocument xmlDoc = new XmlDocument();
		private string strDirectoryPath = "";
		
		/// <summary>
		/// ctor.
		/// </summary>
		public ImportFileToXml(string fileType)
		{
			this.FileFilterType = fileType;
			this.RecordsetType = fileType;
		}
		
		/// <summary>
		/// 导入文件事件处理
		/// </summary>     
		public event ImportFileEventHandler ImportFileEvent{
			// Synchronized locks the instance, so concurrent subscribe and unsubscribe calls
			// cannot lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				m_importFileEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				m_importFileEvent -= value;
			}
		}
		
		/// <summary>
		/// 导入文件事件调用
		/// </summary>  
		protected virtual void OnImportFileChange(ImportFileEventArgs e)
		{
			// With no subscribers the step is simply not reported.
			if (m_importFileEvent != null) {
				m_importFileEvent(this, e);
			}
		}
		
		/// <summary>Gets or sets the directory.</summary>
		/// <value>Directory.</value>
		public string DirectoryPath
		{
			get
			{
				return strDirectoryPath;
			}
			set
			{
				strDirectoryPath = value;
			}
		}
		/// <summary>
		/// 调用导入文件
		/// </summary>   
		public string Load(){

			// The returned text is the root node's OuterXml behind an XML declaration, so the
			// caller gets a string rather than the document.
			XmlNode xmlNode = CyraFenUtility.AddFolderNode(xmlDoc, CyraFenConst.CyraFen);
			// DirectoryPath must be set first; an empty path makes the DirectoryInfo constructor
			// throw.
			LoadFilesFromFolder(xmlNode, new DirectoryInfo(strDirectoryPath));
			
			//创建可输出为xml的字符串
			strXml = "<?xml version='1.0'?>" + xmlNode.OuterXml;
			
			return strXml;
		}
		
		/// <summary>
		/// 导入文件
		/// </summary>   
		private void LoadFilesFromFolder(XmlNode xmlNode, DirectoryInfo dirinfo){
			// Pumps pending window messages so the UI stays responsive during a long walk.
			Application.DoEvents();
			try
			{
				XmlNode xmlNodeSelf;
				// Any entry, file or subfolder, is enough, so a folder holding only subfolders
				// still gets a Self node with an empty recordset.
				if(dirinfo.GetFileSystemInfos().Length>0){
					callEventCount++;
					OnImportFileChange(new ImportFileEventArgs(dirinfo.Name + "(" + dirinfo.FullName + ")",callEventCount));
					xmlNodeSelf = CyraFenUtility.AddFolderNode(xmlDoc, CyraFenConst.Self);
					xmlNode.AppendChild(xmlNodeSelf);
					
					LoadFilesIntoRecordsetEx(xmlNodeSelf, dirinfo.FullName);
				}
				foreach(DirectoryInfo childDirectory in dirinfo.GetDirectories()){
					callEventCount++;
					OnImportFileChange(new ImportFileEventArgs(childDirectory.Name + "(" + childDirectory.FullName + ")",callEventCount));
					string Name = childDirectory.Name;
					
					XmlNode xmlNodeFolder = CyraFenUtility.AddFolderNode(xmlDoc, Name);
					xmlNode.AppendChild(xmlNodeFolder);
					
					//根据是否存在子文件夹加载CyraFen文件
					if (childDirectory.GetDirectories().Length==0)
					{
						// A leaf folder gets its recordset directly under its own node, with no
						// Self wrapper.
						LoadFilesIntoRecordsetEx(xmlNodeFolder, childDirectory.FullName);
					}
					else
					{
						// A folder with subfolders recurses, and that call adds a Self node for
						// its own files before its children.
						LoadFilesFromFolder(xmlNodeFolder,childDirectory);
					}
					
				}
			}
			catch(Exception ex)
			{
				// An exception stops the rest of this level after a warning, but the caller's loop
				// goes on with its next sibling.
				MsgBox.Show(ex.Message,Msg.Warning);
			}
		}
		
		/// <summary>
		/// 为指定Folder节点加载CyraFen文件文件信息
		/// </summary>  
		private void LoadFilesIntoRecordsetEx(XmlNode folderNode, string astrPath){
			
			try{
				// The five columns here appear in the same order as the field nodes added for each
				// file below.
				string Metadata = CyraFenConst.Name+"|"	+CyraFenConst.Type+"|"+CyraFenConst.Size+"|"+CyraFenConst.Time+"|"+CyraFenConst.Path;
				string Datalist = CyraFenConst.TextBoxColumnType+"|"+CyraFenConst.TextBoxColumnType+"|"+CyraFenConst.TextBoxColumnType+"|"+CyraFenConst.TextBoxColumnType+"|"+CyraFenConst.TextBoxColumnType;
				string PreviewColumn = "4";
				
				XmlNode xmlNodeRecordset = CyraFenUtility.AddRecordsetNode(xmlDoc,CyraFenConst.File,RecordsetType,Metadata,Datalist,PreviewColumn);
				folderNode.AppendChild(xmlNodeRecordset);
				
				DirectoryInfo dirInfo = new DirectoryInfo(astrPath);
				
				// The search pattern is the constructor's file type, so only matching files become
				// records.
				if(dirInfo.GetFiles(FileFilterType).Length>0){
					foreach(FileInfo file in dirInfo.GetFiles(FileFilterType)){
						string subject = file.Name;
						//处理后缀
						string Extension = "";
						// For "report.pdf" the name field becomes "report" and the type "pdf"; a
						// file without an extension keeps its full name and an empty type.
						if (file.Extension!=null && file.Extension.ToString().Trim()!="") {
							subject = subject.Replace(file.Extension, "");
							Extension = file.Extension;
							Extension = Extension.Replace(".", "");
						}
						string length = file.Length.ToString();
						string LastWriteTime = file.LastWriteTime.ToString();
						string FullName = file.FullName;
						
						XmlNode xmlNodeFields = CyraFenUtility.AddFieldsNode(xmlDoc,CyraFenConst.Name);
						xmlNodeRecordset.AppendChild(xmlNodeFields);

						CyraFenUtility.AddFieldNode(xmlDoc,xmlNodeFields,CyraFenConst.Name,subject);
						CyraFenUtility.AddFieldNode(xmlDoc,xmlNodeFields,CyraFenConst.Type,Extension);
						CyraFenUtility.AddFieldNode(xmlDoc,xmlNodeFields,CyraFenConst.Size,length);
						CyraFenUtility.AddFieldNode(xmlDoc,xmlNodeFields,CyraFenConst.Time,LastWriteTime);
						CyraFenUtility.AddFieldNode(xmlDoc,xmlNodeFields,CyraFenConst.Path,FullName);

						
						// Each file counts as one step, after its record has been added.
						callEventCount++;
						OnImportFileChange(new ImportFileEventArgs(file.FullName,callEventCount));
					}
				}
			}catch(Exception ex){
				MsgBox.Show(ex.Message,Msg.Warning);
			}finally{
				strXml += "    </"+CyraFenConst.Recordset+">"+NewLineString;
			}
		}
	}
	#endregion

	public class ImportCalendarCommand : AbstractMenuCommand
	{
		///<summary>
		/// 计数
		///</summary>
		protected int Count = 0;
		/// <summary>
		/// 文件类型
		/// </summary>
		protected string FileType = CyraFenConst.NormalType;
		/// <summary>
		/// 要导入的列
		/// </summary>
		protected string columnList = "日期|任务";
		

		/// <summary>
		/// 默认调用
		/// </summary>
		public override void Run()
		{
			Execute();
		}
		/// <summary>
		/// 自定义属性
		/// </summary>
		public virtual void Customize()
		{}

		/// <summary>
		/// 调用导入日历
		/// </summary>
		public virtual void Execute()
		{	
			// 斷行更新
			Application.DoEvents();
			
			// The import needs the CyraFen pad; without it the command stops with an error before
			// touching any file.
			PadDescriptor pad = WorkbenchSingleton.Workbench.GetPad(typeof(CyraFenPad));
			if (pad == null) {
				// 你需要先打开一个文件，才能执行导入操作
				string strMessage = "Open a file firstly.";
				MsgBox.Show(strMessage,Msg.Error);
				return;
			}
			//pad是隐藏的，先要显示出来
			pad.BringPadToFront();
			
			// The result always goes to the service's default file name, which is backed up and
			// deleted first.
			string ResultXml = CyraFenService.DefaultFileName;
			
			//重置进度条
			CyraFenProgressBar.Start();
			
			//删除旧数据
			CyraFenService.BackupAndDelete(ResultXml);
			
			//自定义属性
			Customize();
			
			//处理日历数据
			ImportCalendarToXml calendarImporter = new ImportCalendarToXml(FileType,columnList);
			calendarImporter.ImportItemEvent += new ImportItemEventHandler(OnImportItemChange);
			// The string is parsed again so a malformed result throws here, before anything is
			// saved or opened; the exception is not caught in this method.
			string strXml = calendarImporter.LoadXml();

			//需要符合标准"<?xml version='1.0'?>"
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(strXml);
			xmlDoc.Save(ResultXml);
			
			//打开文件，加载到新视图
			CyraFenService.OpenCyraFen(ResultXml);
			
			//完成,弹出导入完成提示信息
			string tip = Count +" items are imported to " + ResultXml;
			// Count holds the last step number the importer reported.
			CyraFenProgressBar.End(tip);
		}
		
		/// <summary>
		/// 每行内容
		/// </summary>
		/// <param name="Sender"></param>
		/// <param name="e"></param>
		private void OnImportItemChange(object Sender,ImportItemEventArgs e)
		{
			// Each item shows its message, advances the progress bar modulo its Maximum (with
			// Maximum 100, value 99 goes back to 0), yields to the UI, and records e.Count as the
			// total so far.
			string Message = "Importing "+e.Count+" - "+e.Item;
			MsgBox.Show(Message,Msg.Warning);

			//标题栏显示进度
			MsgBox.Show(Message,Msg.Info);
			
			//进度条
			CyraFenProgressBar.progressBar.Value = (CyraFenProgressBar.progressBar.Value+1)%CyraFenProgressBar.progressBar.Maximum;
			// 让线程暂停1毫秒
			Thread.Sleep(1);
			Application.DoEvents();
			
			//计数
			Count = e.Count;
		}
	}

	#region ImportAccountCommand
	/// <summary>
	/// 导入帐本
	/// </summary>
	public class ImportAccountCommand : ImportCalendarCommand
	{
		//自定义
		public override void Customize()
		{
			// Replaces the calendar defaults with the account type and its longer column list
			// before the importer is built.
			this.FileType = CyraFenConst.AccountType;
			//自定义列
			this.columnList = "日期|吃饭|餐馆|衣服|交通|通讯|医院|宝贝|运动|超市|网购|水电煤物业|杂项|说明";
		}
	}
	#endregion
	
	/// <summary>
	/// 拖动URL
	/// </summary>
	public class UrlDragDropManager
	{	
		/// <summary>
		/// Public delegate field; with no handler assigned a drop is read but not reported.
		/// </summary>
		public UrlDragDropDelegate UrlDragDrop;
		
		/// <summary>
		/// 构造方法
		/// </summary>
		public UrlDragDropManager(Control control)
		{
			// Without AllowDrop the control never raises the drag events subscribed below.
			control.AllowDrop = true;
            control.DragEnter += OnDragEnter;
            control.DragDrop  += OnDragDrop;
		}
		
		/// <summary>
		/// 拖动进入
		/// </summary>
		/// <param name="sender">发送者</param>
		/// <param name="e">拖动事件</param>
		private void OnDragEnter(object sender, DragEventArgs e)
		{
			// Only data offering the UniformResourceLocator format, with conversion allowed, is
			// accepted as a link; anything else shows no drop effect.
			if(e.Data.GetData("UniformResourceLocator",true) != null)
			{
				e.Effect = DragDropEffects.Link;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}
		
		/// <summary>
		/// 拖动完成
		/// </summary>
		/// <param name="sender">触发者</param>
		/// <param name="e">事件</param>
        private void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            try 
            {
				// If the data holds no string, url is null and Split throws, which the catch below
				// traces.
				string url = e.Data.GetData(typeof(string)) as string;
				string[] array = url.Split(new char[]{'\n'});
				if(array.Length > 1)
				{
					url = array[0];
				}
				if(UrlDragDrop != null)
				{
					// Text that is not an absolute URI makes the Uri constructor throw, and the
					// drop is then only traced.
					UrlDragDrop(this, new UrlDragDropEventArgs(new Uri(url)));
				}
			}
			catch(Exception ex){
				Trace.WriteLine(ex.Message);
			}
        }
		/// <summary>
		/// Url拖动事件处理
		/// </summary>
		public class UrlDragDropEventArgs : System.EventArgs
		{
			private System.Uri _uri;
			
			public UrlDragDropEventArgs(System.Uri uri)
			{
				_uri = uri;
			}
			
			public System.Uri Uri
			{
				get
				{
					return _uri;
				}
			}
		}
		/// <summary>
		/// Url拖动事件处理
		/// </summary>
		public delegate void UrlDragDropDelegate(object sender,  UrlDragDropEventArgs e);
    }
}
