using System;
using System.Diagnostics;
using System.Globalization;

namespace solroNor.PdfInternal
{
	public static class Utility
	{
		/// <summary>
		/// The current UTC time, as in "2024-05-01T12:30:00Z".
		/// </summary>
		public static string UtcTimestamp { get { return DateTime.UtcNow.ToString( "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture ); } }

		/// <summary>
		/// Starts a program. Waiting for it returns its exit code; otherwise 0 is returned at once.
		/// </summary>
		public static int Execute( string fileName, string arguments, bool useShellExecute, bool createNoWindow, string workingDirectory, ProcessWindowStyle windowStyle, bool waitForExit, ProcessPriorityClass priorityClass ) {
			ProcessStartInfo info = new ProcessStartInfo( fileName, arguments );
			info.UseShellExecute = useShellExecute;
			info.CreateNoWindow = createNoWindow;
			info.WindowStyle = windowStyle;
			if( !string.IsNullOrEmpty( workingDirectory ) ) info.WorkingDirectory = workingDirectory;

			using( Process process = Process.Start( info ) ) {
				try {
					process.PriorityClass = priorityClass;
				}
				catch( InvalidOperationException ) {
					// The program has ended already.
				}
				if( !waitForExit ) return 0;
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		/// <summary>
		/// Runs a helper program and returns what it printed. A run that takes longer than the timeout
		/// is ended, and it and a run that fails throw an exception with the program's output.
		/// </summary>
		internal static string Run( string fileName, string arguments, int timeoutMilliseconds ) {
			ProcessStartInfo info = new ProcessStartInfo( fileName, arguments );
			info.UseShellExecute = false;
			info.CreateNoWindow = true;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;

			using( Process process = Process.Start( info ) ) {
				var output = process.StandardOutput.ReadToEndAsync();
				var error = process.StandardError.ReadToEndAsync();
				if( !process.WaitForExit( timeoutMilliseconds <= 0 ? -1 : timeoutMilliseconds ) ) {
					process.Kill();
					throw new TimeoutException( string.Format( "'{0}' did not finish within {1} milliseconds.", fileName, timeoutMilliseconds ) );
				}
				process.WaitForExit();
				string text = output.Result + error.Result;
				if( process.ExitCode != 0 ) throw new Exception( string.Format( "'{0} {1}' failed with exit code {2}: {3}", fileName, arguments, process.ExitCode, text ) );
				return text;
			}
		}

		/// <summary>
		/// Quotes a file name for a command line.
		/// </summary>
		internal static string Quote( string value ) { return "\"" + value + "\""; }
	}
}
