using System.IO;
using System.Text;

namespace solroNor.PdfInternal
{
	public static class Configuration
	{
		/// <summary>
		/// Tells the encoding of an ini file from its byte order mark. Without one, a file whose
		/// second byte is zero is UTF-16 LE, as printers older than version 7 write it; any other
		/// file is in the system's ANSI encoding.
		/// </summary>
		public static Encoding DetectIniEncoding( string fileName ) {
			byte[] head = new byte[3];
			int length;
			using( FileStream stream = File.OpenRead( fileName ) ) {
				length = stream.Read( head, 0, head.Length );
			}

			if( length >= 2 && head[0] == 0xFF && head[1] == 0xFE ) return Encoding.Unicode;
			if( length >= 2 && head[0] == 0xFE && head[1] == 0xFF ) return Encoding.BigEndianUnicode;
			if( length >= 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF ) return Encoding.UTF8;
			if( length >= 2 && head[0] != 0 && head[1] == 0 ) return new UnicodeEncoding( false, false );
			return Encoding.Default;
		}
	}
}
