/*
 * Checks that ConfigurationFile round-trips typed settings through a file, merges repeated
 * sections and keys without regard to case, skips comment lines, and reports load and save errors.
 * Each test writes into its own folder from Helpers.TempDir, so no two tests share a file.
 * FileName must be set before Load or Save can run.
 */
using System.IO;
using solroNor.Configuration;
using Xunit;

namespace solroNor.Tests
{
	public class ConfigurationFileTests
	{
		[Fact]
		public void SavedSettingsLoadBackWithTheirTypesAndDefaults() {
			string path = Path.Combine( Helpers.TempDir(), "a.ini" );
			var cfg = new ConfigurationFile { FileName = path };
			// A null section puts Top outside any section; reading it back later with an empty
			// section name finds it, so null and empty name the same place.
			cfg.WriteSetting( null, "Top", "1" );
			// The value contains an equals sign. Getting a=b back whole means the loader splits a
			// line at its first '=' only.
			cfg.WriteSetting( "Main", "Name", "a=b" );
			cfg.WriteSetting( "Main", "Count", 5 );
			cfg.WriteSetting( "Main", "Ratio", 1.5 );
			cfg.Save();

			var back = new ConfigurationFile { FileName = path };
			back.Load();
			Assert.Equal( "1", back.ReadSetting( "", "Top", "x" ) );
			// Lookups ignore case, so main and NAME find the values stored under Main and Name.
			Assert.Equal( "a=b", back.ReadSetting( "main", "NAME", "x" ) );
			Assert.Equal( 5, back.ReadSetting( "Main", "Count", 0 ) );
			Assert.Equal( 1.5, back.ReadSetting( "Main", "Ratio", 0.0 ) );
			Assert.Equal( 7, back.ReadSetting( "Main", "Missing", 7 ) );
			Assert.Equal( 3, back.ReadSetting( "Other", "Count", 3 ) );
			// Name holds a=b, which does not parse as an integer, so the int default 4 comes back
			// instead of an exception; a missing key or section likewise gives the default.
			Assert.Equal( 4, back.ReadSetting( "Main", "Name", 4 ) );
		}

		[Fact]
		public void CommentsAreSkippedAndRepeatedNamesAndSectionsMerge() {
			string path = Path.Combine( Helpers.TempDir(), "b.ini" );
			// The text holds a comment before any section, an indented key, a commented-out key, a
			// line with no '=', and a second [s] that reopens [S] in another case.
			File.WriteAllText( path, "; comment=1\n[S]\n  a=1\n;b=2\nbare\n[T]\nc=3\n[s]\na=4\n" );
			var cfg = new ConfigurationFile { FileName = path };
			cfg.Load();
			// The later [s] block sets a=4 in the same section as [S], and the later value
			// replaces a=1.
			Assert.Equal( "4", cfg.ReadSetting( "S", "a", "" ) );
			Assert.Equal( "3", cfg.ReadSetting( "T", "c", "" ) );
			Assert.Equal( "none", cfg.ReadSetting( "S", "b", "none" ) );
			// A line without '=' is stored as a key with a null value, so ReadSetting returns that
			// null rather than the default x.
			Assert.Null( cfg.ReadSetting( "S", "bare", "x" ) );
			Assert.Empty( cfg.Values );
		}

		[Fact]
		public void LoadAndSaveReportTheirErrors() {
			Assert.Throws<MissingPropertyException>( () => new ConfigurationFile().Load() );
			Assert.Throws<MissingPropertyException>( () => new ConfigurationFile().Save() );
			string dir = Helpers.TempDir();
			// A missing file raises FileNotFoundException; Load does not fall back to an empty
			// configuration.
			Assert.Throws<FileNotFoundException>( () => new ConfigurationFile { FileName = Path.Combine( dir, "none.ini" ) }.Load() );
			foreach( string text in new[] { "[open\na=1", "[]\na=1" } ) {
				string path = Path.Combine( dir, "bad.ini" );
				File.WriteAllText( path, text );
				var ex = Assert.Throws<FileSyntaxException>( () => new ConfigurationFile { FileName = path }.Load() );
				Assert.Contains( "line 1", ex.Message );
			}
		}
	}
}
