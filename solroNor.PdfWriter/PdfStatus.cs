/*
 * Reads a status report INI file into a `PdfStatus` object: the counts and message come from
 * [Status], and the file names from [Files]. `FileList` is a plain list of strings holding those
 * names. The file's encoding is detected before loading so the reader matches how the file was
 * written.
 */
using System.Collections.Generic;
using System.Text;
using solroNor.Configuration;
using System.Runtime.InteropServices;
using solroNor.PdfInternal;
using System.Globalization;

namespace solroNor.PdfWriter
{
	#region FileList
	
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(false)]
	public class FileList: List<string>
	{
	}
	#endregion

	#region PdfStatus

	[ClassInterface(ClassInterfaceType.None) ]
	[ComVisible(false)]
	public class PdfStatus
	{
		#region Constructor and Load

		public PdfStatus()
		{
			Init();
		}

		/// <summary>
		/// Loads at construction, so any load failure surfaces from the constructor.
		/// </summary>
		public PdfStatus( string fileName )
		{
			Init();
			Load( fileName );
		}

		/// <summary>
		/// Resets every field. `Load` adds to the existing list, so loading twice without calling
		/// `Init` between the loads duplicates the file names.
		/// </summary>
		public void Init()
		{
			_Errors = 0;
			_PageCount = 0;
			_FileCount = 0;
			_MessageCode = 0;
			_MessageText = "";
			_Files = new FileList();
		}
		
		public void Load( string fileName )
		{
			Encoding encoding = PdfInternal.Configuration.DetectIniEncoding( fileName );
			ConfigurationFile iniFile = new ConfigurationFile();
			iniFile.FileName = fileName;
			iniFile.Encoding = encoding;
			iniFile.Load();
			// A missing key gives 0, or "" for `MessageText`, rather than an error.
			Errors = iniFile.ReadSetting( "Status", "Errors", 0 );
			FileCount = iniFile.ReadSetting( "Status", "FileCount", 0 );
			PageCount = iniFile.ReadSetting( "Status", "PageCount", 0 );
			MessageCode = iniFile.ReadSetting( "Status", "MessageCode", 0);
			MessageText = iniFile.ReadSetting( "Status", "MessageText", "" );
			// Reads File1, File2 and so on, stopping at the first missing or empty entry. With
			// File1 and File3 present, only File1 is kept. `FileCount` is read separately and is
			// not checked against this list.
			int	i = 0;
			while( true ) {
				i++;
				string document = iniFile.ReadSetting( "Files", string.Format( CultureInfo.InvariantCulture, "File{0}", i ), "" );
				if( document == "" ) break;
				_Files.Add( document );
			}
		}
		#endregion

		#region Public Properties
		
		public int Errors {
			get{ return _Errors; }
			set{ _Errors = value; }
		}
		
		public int FileCount {
			get{ return _FileCount; }
			set{ _FileCount = value; }
		}
		
		public int PageCount {
			get{ return _PageCount; }
			set{ _PageCount = value; }
		}
		
		public int MessageCode {
			get{ return _MessageCode; }
			set{ _MessageCode = value; }
		}
		
		public string MessageText {
			get{ return _MessageText; }
			set{ _MessageText = value; }
		}
		#endregion
		
		#region Read only properties
		/// <summary>
		/// Returns the live list itself, so callers' changes affect this object.
		/// </summary>
		public FileList Files { get{ return _Files; } }
		#endregion

		#region Internal variables
		
		private int _Errors;

		private int _PageCount;
	
		private int _FileCount;
	
		private int _MessageCode;

		private string _MessageText;
	
		private FileList _Files;
		#endregion
	}
	#endregion
}
