/*
 * Checks ComPdfSettings storage. Values written to the run-once file, the user file or a named
 * file load back in a new instance, and RemoveSettings deletes the file. The tests also fix how
 * settings file paths are built from the file type, the printer name and an optional document
 * name, and that bad input raises COMException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using solroNor.PdfInternal;
using solroNor.PdfWriter;
using Xunit;

namespace solroNor.Tests
{
	public class PdfSettingsTests
	{
		/// <summary>
		/// The colon and the slash must be escaped in the folder name; the path test expects %3a
		/// and %2f.
		/// </summary>
		const string Printer = "Test Printer: A/B";

		[Fact]
		public void RunOnceUserAndNamedFilesAreWrittenLoadedAndRemoved() {
			var settings = new ComPdfSettings { PrinterName = Printer };
			// true selects the run-once file and false the user file; the same instance writes
			// both.
			foreach( bool isRunOnce in new[] { true, false } ) {
				settings.SetValue( "Output", "x.pdf" );
				settings.WriteSettings( isRunOnce );
				string path = settings.GetSettingsFilePath( isRunOnce );
				byte[] bytes = File.ReadAllBytes( path );
				// Settings files begin with the UTF-16 little-endian byte order mark FF FE.
				Assert.Equal( new byte[] { 0xFF, 0xFE }, new[] { bytes[0], bytes[1] } );

				var other = new ComPdfSettings { PrinterName = Printer };
				other.LoadSettings( isRunOnce );
				// The key is matched without regard to case, and an unknown key gives null.
				Assert.Equal( "x.pdf", other.GetValue( "output" ) );
				Assert.Null( other.GetValue( "Missing" ) );
				other.RemoveSettings( isRunOnce );
				Assert.False( File.Exists( path ) );
			}

			// The sub folder does not exist yet, so WriteSettingsFile has to create it.
			string named = Path.Combine( Helpers.TempDir(), "sub", "named.ini" );
			settings.WriteSettingsFile( named );
			var loaded = new ComPdfSettings { PrinterName = Printer };
			loaded.LoadSettingsFile( named );
			Assert.Equal( "x.pdf", loaded.GetValue( "Output" ) );
			loaded.RemoveSettingsFile( named );
			Assert.False( File.Exists( named ) );
			// Loading a file that no longer exists does not throw. It also clears the values
			// loaded before, so Output is now null.
			loaded.LoadSettingsFile( named );
			Assert.Null( loaded.GetValue( "Output" ) );
		}

		[Fact]
		public void SettingsFilePathsFollowTheTypeAndDocument() {
			var settings = new ComPdfSettings { PrinterName = Printer };
			// The printer name is percent-encoded with lowercase hex to form its folder under PDF
			// Writer.
			string folder = @"\PDF Writer\Test Printer%3a A%2fB\";
			string common = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );
			string user = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );
			string local = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData );
			// settings.ini (for an empty type or Settings) and user.ini sit in roaming app data,
			// runonce in local app data, and defaults and global in common app data. Type names
			// ignore case.
			Assert.Equal( user + folder + "settings.ini", settings.GetSettingsFilePathEx( "" ) );
			Assert.Equal( user + folder + "settings.ini", settings.GetSettingsFilePathEx( "Settings" ) );
			Assert.Equal( user + folder + "user.ini", settings.GetSettingsFilePathEx( "USER" ) );
			Assert.Equal( local + folder + "runonce.ini", settings.GetSettingsFilePathEx( "runonce" ) );
			Assert.Equal( common + folder + "defaults.ini", settings.GetSettingsFilePathEx( "defaults" ) );
			Assert.Equal( common + folder + "global.ini", settings.GetSettingsFilePathEx( "global" ) );
			// A document name is added after an underscore, with spaces encoded as %20; an empty
			// name still adds the underscore.
			Assert.Equal( local + folder + "runonce_My%20Doc.ini", settings.GetSettingsFilePathEx2( "runonce", "My Doc" ) );
			Assert.Equal( common + folder + "global_.ini", settings.GetSettingsFilePathEx2( "global", "" ) );
			// GetSettingsFilePath(false) gives the same path as the user type.
			Assert.Equal( settings.GetSettingsFilePathEx( "user" ), settings.GetSettingsFilePath( false ) );
			Assert.Equal( "7.0.0.0", settings.Version );
			Assert.Equal( "7.0.0.0", settings.PrinterVersion );
		}

		[Fact]
		public void BadTypesAndMissingPrinterNameGiveComExceptions() {
			var settings = new ComPdfSettings { PrinterName = Printer };
			// The message quotes the unknown type, and a null type is rejected too.
			Assert.Contains( "'other'", Assert.Throws<COMException>( () => settings.GetSettingsFilePathEx( "other" ) ).Message );
			Assert.Throws<COMException>( () => settings.GetSettingsFilePathEx( null ) );
			settings.PrinterName = "";
			// With an empty PrinterName, path building fails with a message that names the
			// property.
			Assert.Contains( "PrinterName", Assert.Throws<COMException>( () => settings.GetSettingsFilePathEx( "user" ) ).Message );
		}
	}
}
