/*
 * Runs UploadUtility against local FTP, SFTP and HTTP servers, and checks that each upload arrives
 * with its content. For SFTP it covers password and key login, host key checks and remote file
 * permissions. Failures come back as exceptions, and their messages are checked. The FTP and SFTP
 * tests read the uploaded files straight from the server account's home folder, so they must run
 * on the same machine as the servers.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using solroNor.PdfWriter;
using Xunit;

namespace solroNor.Tests
{
	/// <summary>Runs against the FTP (2121) and SFTP (2222) servers that .ci/setup starts on 127.0.0.1.</summary>
	public class UploadUtilityTests
	{
		/// <summary>
		/// Home is where uploads land and is read directly to check content; Keys holds the client
		/// key files.
		/// </summary>
		const string User = "uploader", Password = "upload-pass", Home = "/home/uploader/", Keys = "/home/uploader/keys/";
		readonly UploadUtility upload = new UploadUtility();

		static string LocalFile( string text ) {
			string path = Path.Combine( Helpers.TempDir(), "upload.txt" );
			File.WriteAllText( path, text );
			return path;
		}

		void Sftp( string local, string remote, string validation, string knownHosts, string authentication, string key, string passphrase, string permissions = null, string algorithms = null ) {
			upload.UploadFile4( "sftp", null, "127.0.0.1", 2222, User, Password, local, remote, validation, knownHosts, authentication, key, passphrase, permissions, null, algorithms );
		}

		[Fact]
		public void FtpUploadArrivesThroughTheEmbeddedLibrary() {
			// The FTP library's DLL is not in the output folder, so the upload has to work without
			// it next to the assembly.
			Assert.False( File.Exists( Path.Combine( Helpers.Bin, "edtftpnetpro.dll" ) ) );
			// A new GUID keeps remote file names unique in the shared server folder.
			string id = Guid.NewGuid().ToString( "N" );
			upload.UploadFile( "ftp", null, "127.0.0.1", 2121, User, Password, LocalFile( "ftp " + id ), "ftp" + id + ".txt", "", null, "", null, null );
			Assert.Equal( "ftp " + id, File.ReadAllText( Home + "ftp" + id + ".txt" ) );
		}

		[Fact]
		public void SftpUploadsWithPasswordKeysValidationAndPermissions() {
			string id = Guid.NewGuid().ToString( "N" ), local = LocalFile( "sftp " + id );
			// Validation none skips the host key check, and permissions 640 are set on the remote
			// file, which stat then confirms.
			Sftp( local, "a" + id, "none", null, "password", null, null, "640" );
			Assert.Equal( "sftp " + id, File.ReadAllText( Home + "a" + id ) );
			string mode;
			Helpers.Run( "stat", "-c %a " + Home + "a" + id, out mode );
			Assert.Equal( "640", mode.Trim() );

			// An empty validation type is accepted and the plain key needs no passphrase. The
			// second key needs its passphrase, and RSA limits the host key algorithms.
			// Authentication type names ignore case.
			Sftp( local, "b" + id, "", null, "publickey", Keys + "id_plain", null );
			Sftp( local, "c" + id, "none", null, "PublicKey", Keys + "id_pass", "key-pass", null, "RSA" );
			Assert.True( File.Exists( Home + "b" + id ) && File.Exists( Home + "c" + id ) );

			// Known hosts are host|public-key-file pairs separated by '*'. Listing all three
			// server keys lets automatic validation accept whichever key the server offers.
			string hostKeys = "127.0.0.1|/etc/ssh/ssh_host_rsa_key.pub*127.0.0.1|/etc/ssh/ssh_host_ecdsa_key.pub*127.0.0.1|/etc/ssh/ssh_host_ed25519_key.pub";
			Sftp( local, "d" + id, "automatic", hostKeys, "password", null, null );
			Assert.True( File.Exists( Home + "d" + id ) );
			// A client key listed as the only known host key does not match the server. The upload
			// is refused, no file is written, and the message carries a hint.
			var refused = Assert.Throws<Exception>( () => Sftp( local, "e" + id, "Automatic", "127.0.0.1|" + Keys + "id_plain.pub", "password", null, null ) );
			Assert.Contains( "hint: Connect", refused.Message );
			Assert.False( File.Exists( Home + "e" + id ) );
		}

		[Fact]
		public void HttpUploadPostsTheFileAndReportsServerErrors() {
			// A random port from 41000 to 41999 makes a clash with another listener less likely.
			int port = new Random().Next( 41000, 42000 );
			var listener = new HttpListener();
			listener.Prefixes.Add( "http://127.0.0.1:" + port + "/" );
			listener.Start();
			try {
				string received = null;
				Task serve = Task.Run( () => {
					// Serves two requests: the first gets status 200 and the second 500 (200 +
					// 300).
					for( int status = 200; status <= 500; status += 300 ) {
						var context = listener.GetContext();
						received = context.Request.HttpMethod + " " + new StreamReader( context.Request.InputStream, Encoding.UTF8 ).ReadToEnd();
						context.Response.StatusCode = status;
						context.Response.Close();
					}
				} );
				// The protocol name is matched regardless of case; the request must arrive as a
				// POST with the file's text in its body.
				upload.UploadFile( "HTTP", "http://127.0.0.1:" + port + "/upload", null, 0, null, null, LocalFile( "http body" ), null, "", null, "", null, null );
				Assert.StartsWith( "POST ", received );
				Assert.Contains( "http body", received );
				// The server's 500 reply comes back as an exception whose message contains
				// Response 500.
				var error = Assert.Throws<Exception>( () => upload.UploadFile( "http", "http://127.0.0.1:" + port + "/upload", null, 0, "u", "p", LocalFile( "x" ), null, "", null, "", null, null ) );
				Assert.Contains( "Response 500", error.Message );
				// Waiting lets the server loop end before the listener is stopped in finally.
				serve.Wait( 10000 );
			}
			finally {
				listener.Stop();
			}
		}

		[Fact]
		public void RetriesAndBadArgumentsFailAsSaid() {
			string local = LocalFile( "x" );
			var started = DateTime.Now;
			// Nothing listens on port 1. The retry list "1, 1" gives two one-second waits, so
			// three tries fail and at least two seconds pass.
			var failed = Assert.Throws<Exception>( () => upload.UploadFile3( "ftp", null, "127.0.0.1", 1, User, Password, local, "r.txt", "", null, "", null, null, null, "1, 1" ) );
			Assert.StartsWith( "Upload failed after 3 tries.", failed.Message );
			Assert.True( DateTime.Now - started >= TimeSpan.FromSeconds( 2 ) );

			// A retry list with a non-number in it is rejected.
			Assert.Contains( "must be a list of numbers", Assert.Throws<Exception>( () => upload.UploadFile3( "ftp", null, "127.0.0.1", 1, User, Password, local, "r", "", null, "", null, null, null, "1,x" ) ).Message );
			Assert.Contains( "does not exist", Assert.Throws<Exception>( () => upload.UploadFile( "ftp", null, "127.0.0.1", 1, User, Password, local + ".none", "r", "", null, "", null, null ) ).Message );
			// The message shows the unknown protocol in upper case.
			Assert.Equal( "Unknown upload protocol 'SCP'.", Assert.Throws<Exception>( () => upload.UploadFile( "scp", null, "127.0.0.1", 1, User, Password, local, "r", "", null, "", null, null ) ).Message );
			Assert.Contains( "Unknown server validation type 'strict'", Assert.Throws<Exception>( () => Sftp( local, "r", "strict", null, "password", null, null ) ).Message );
			Assert.Contains( "Unknown authentication type 'kerberos'", Assert.Throws<Exception>( () => Sftp( local, "r", "none", null, "kerberos", null, null ) ).Message );
			// Each unknown validation, authentication or algorithm name gets its own message that
			// quotes the value.
			Assert.Contains( "Unknown host key algorithms 'ECDSA'", Assert.Throws<Exception>( () => Sftp( local, "r", "none", null, "password", null, null, null, "ECDSA" ) ).Message );
		}
	}
}
