/*
 * Uploads one local file to a remote server over FTP, SFTP or HTTP, through a class exposed to
 * COM. Each numbered UploadFile method forwards to the next, filling the parameters it lacks with
 * null or zero, so every call ends in UploadFile5. UploadFile5 checks the local file, parses an
 * optional list of retry delays, and dispatches on the protocol name until an attempt succeeds or
 * the delays run out. Each protocol helper builds a new connection or web client per attempt and
 * closes it whether or not the transfer worked; the SFTP helper also uses the license properties
 * and wraps failures with the step it reached.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Net;
using EnterpriseDT.Net.Ftp;
using EnterpriseDT.Net.Ssh;

namespace solroNor.PdfWriter
{
    /// <summary>
    /// The Guid and ProgId give COM clients a stable class identity and a name to create the object
    /// by.
    /// </summary>
    [Guid("8791845E-1A12-4FD7-828F-5EE88EA831AB")]
    [ProgId("solroNor.PdfWriter.Upload")]
    [ComVisible(true)]
    public class UploadUtility
    {
        /// <summary>
        /// Used only by the SFTP path, which copies both values onto each new SecureFTPConnection
        /// before configuring it.
        /// </summary>
        public string LicenseOwner { get; set; }
        public string LicenseKey { get; set; }

        public void UploadFile(string protocol, string url, string serverAddress, int serverPort, string userName, string password, string localFile, string remoteFile, string serverValidationType, string knownHosts, string authenticationType, string privateKeyFile, string privateKeyPassword)
        {
            UploadFile2(protocol, url, serverAddress, serverPort, userName, password, localFile, remoteFile, serverValidationType, knownHosts, authenticationType, privateKeyFile, privateKeyPassword, null);
        }

        /// <summary>
        /// Extends UploadFile with a permissions string, which only the SFTP path applies after the
        /// transfer.
        /// </summary>
        public void UploadFile2(string protocol, string url, string serverAddress, int serverPort, string userName, string password, string localFile, string remoteFile, string serverValidationType, string knownHosts, string authenticationType, string privateKeyFile, string privateKeyPassword, string permissions)
        {
            UploadFile3(protocol, url, serverAddress, serverPort, userName, password, localFile, remoteFile, serverValidationType, knownHosts, authenticationType, privateKeyFile, privateKeyPassword, permissions, null);
        }

        /// <summary>
        /// Extends UploadFile2 with retries, a comma-separated list of delays in seconds parsed by
        /// UploadFile5.
        /// </summary>
        public void UploadFile3(string protocol, string url, string serverAddress, int serverPort, string userName, string password, string localFile, string remoteFile, string serverValidationType, string knownHosts, string authenticationType, string privateKeyFile, string privateKeyPassword, string permissions, string retries)
        {
            UploadFile4(protocol, url, serverAddress, serverPort, userName, password, localFile, remoteFile, serverValidationType, knownHosts, authenticationType, privateKeyFile, privateKeyPassword, permissions, retries, null);
        }

        /// <summary>
        /// Extends UploadFile3 with a host key algorithm choice for SFTP, and leaves proxy settings
        /// empty with port 0.
        /// </summary>
        public void UploadFile4(string protocol, string url, string serverAddress, int serverPort, string userName, string password, string localFile, string remoteFile, string serverValidationType, string knownHosts, string authenticationType, string privateKeyFile, string privateKeyPassword, string permissions, string retries, string hostKeyAlgorithms)
        {
            UploadFile5(protocol, url, serverAddress, serverPort, userName, password, localFile, remoteFile, serverValidationType, knownHosts, authenticationType, privateKeyFile, privateKeyPassword, permissions, retries, hostKeyAlgorithms, null, null, 0);
        }

        public void UploadFile5(string protocol, string url, string serverAddress, int serverPort, string userName, string password, string localFile, string remoteFile, string serverValidationType, string knownHosts, string authenticationType, string privateKeyFile, string privateKeyPassword, string permissions, string retries, string hostKeyAlgorithms, string proxyType, string proxyAddress, int proxyPort)
        {
            // Checked once before any attempt, so a missing file fails at once and is never
            // retried.
            if (!File.Exists(localFile))
                throw new Exception($"Cannot upload file. The local file '{localFile}' does not exist.");

            double[] retryIntervalSeconds;
            try
            {
                // Both null and a list that is empty after removing spaces give no delays, which
                // means exactly one attempt.
                if (string.IsNullOrEmpty(retries))
                {
                    retryIntervalSeconds = new double[] {};
                }
                else
                {
                    retries = retries.Replace(" ", "");
                    if (string.IsNullOrEmpty(retries))
                    {
                        retryIntervalSeconds = new double[] { };
                    }
                    else
                    {
                        // Parsed with the invariant culture, so "1.5,3" means 1.5 and 3 seconds on
                        // every machine; an empty item such as the one in "5,,10" fails to parse
                        // and is reported by the catch below.
                        retryIntervalSeconds = Array.ConvertAll((retries ?? string.Empty).Split(','), interval => double.Parse(interval, CultureInfo.InvariantCulture));
                    }
                }
            }
            catch
            {
                throw new Exception("Upload retry intervals '" + retries + "' must be a list of numbers separated by a comma.");
            }

            int retryCount = 0;
            string lastError = null;
            bool success = false;
            // The number of attempts is one more than the number of delays. With retries "5,10":
            // the first failure sleeps 5 s, the second sleeps 10 s, and the third sets retryCount
            // to 3, which exceeds 2, so the loop ends and the message reads "Upload failed after 3
            // tries".
            do
            {
                try
                {
                    switch (protocol.ToUpper())
                    {
                        case "FTP":
                            UploadFTP(serverAddress, serverPort, userName, password, localFile, remoteFile);
                            break;
                        case "SFTP":
                            UploadSFTP(serverAddress, serverPort, userName, password, localFile, remoteFile, serverValidationType, knownHosts, authenticationType, privateKeyFile, privateKeyPassword, permissions, hostKeyAlgorithms, proxyType, proxyAddress, proxyPort);
                            break;
                        case "HTTP":
                            UploadHTTP(url, userName, password, localFile);
                            break;
                        default:
                            throw new Exception($"Unknown upload protocol '{protocol.ToUpper()}'.");
                    }
                    success = true;
                }
                catch (Exception ex)
                {
                    // An unknown protocol would fail the same way on every attempt, so it is
                    // rethrown at once without sleeping. Errors raised inside UploadSFTP are
                    // rewrapped with a different prefix, so they are retried like transfer
                    // failures.
                    if (ex.Message.StartsWith("Unknown upload protocol"))
                        throw;

                    retryCount++;
                    // capture error but try again
                    lastError = ex.Message + (ex.InnerException != null ? Environment.NewLine + ex.InnerException.Message : "");
                    if (retryCount <= retryIntervalSeconds.Length)
                        System.Threading.Thread.Sleep((int) (retryIntervalSeconds[retryCount-1] * 1000));
                }
            } while (!success && retryCount <= retryIntervalSeconds.Length);

            if (!success)
                throw new Exception($"Upload failed after {retryCount} {(retryCount==1 ? "try" : "tries")}." + (string.IsNullOrEmpty(lastError) ? "" : Environment.NewLine + lastError));
        }

        private static void UploadHTTP(string url, string userName, string password, string localFile)
        {
            // This assignment changes the protocol setting for the whole process, so later
            // connections made through ServicePointManager also use only TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var webClient = new WebClient();
            try
            {
                // Credentials are attached only when a user name is given; otherwise the POST is
                // sent anonymously.
                if (!string.IsNullOrEmpty(userName))
                    webClient.Credentials = new NetworkCredential(userName, password);
                webClient.UploadFile(url, "POST", localFile);
            }
            catch (WebException e)
            {
                string responseMessage = "";
                HttpStatusCode linkStatus = HttpStatusCode.InternalServerError;
                try
                {
                    // A response is present when the server answered with an error status, so its
                    // code and description go into the message; otherwise the failure happened
                    // before any response and the inner exception's message is appended instead.
                    if (e.Response != null)
                    {
                        HttpWebResponse webResponse = e.Response as HttpWebResponse;
                        linkStatus = webResponse.StatusCode;
                        responseMessage = webResponse.StatusDescription;
                        throw new Exception($"Error uploading to {url}. {e.Message} Response {(int)linkStatus}: {responseMessage}");
                    }
                    else
                        throw new Exception($"Error uploading to {url}.\n{e.Message}{ (e.InnerException == null ? "" : "\n" + e.InnerException.Message)}");
                }
                catch { throw; }
                finally { e.Response?.Close(); }
            }
            catch { throw; }
            finally { webClient.Dispose(); }
        }

        private void UploadFTP(string serverAddress, int serverPort, string userName, string password, string localFile, string remoteFile)
        {
            // A port of 0 means the standard FTP port 21.
            if (serverPort == 0)
                serverPort = 21;

            var ftpConn = new FTPConnection
            {
                Protocol = FileTransferProtocol.FTP,
                ServerAddress = serverAddress,
                ServerPort = serverPort,
                UserName = userName,
                Password = password
            };
            try
            {
                ftpConn.Connect();
                ftpConn.UploadFile(localFile, remoteFile);
            }
            finally
            {
                // Runs after failure as well as success, so each retry attempt starts with a new
                // connection.
                ftpConn.Close(true);
            }
        }

        private void UploadSFTP(string serverAddress, int serverPort, string userName, string password, string localFile, string remoteFile, string serverValidationType, string knownHosts, string authenticationType, string privateKeyFile, string privateKeyPassword, string permissions, string hostKeyAlgorithms, string proxyType, string proxyAddress, int proxyPort)
        {
            // Records the last step reached so the wrapped error message shows where the failure
            // happened; for example, a bad key file gives "hint: Has private key file".
            string hint = "";
            SecureFTPConnection sftpConn = null;
            try
            {
                hint = "begin";
                if (serverPort == 0)
                    serverPort = 22;

                hint = "Instantiate SecureFTPConnection";
                sftpConn = new SecureFTPConnection();

                hint = "Set the license";
                sftpConn.LicenseOwner = LicenseOwner;
                sftpConn.LicenseKey = LicenseKey;

                hint = "Host Key Algorithms";
                // The check is case-insensitive and accepts null; null, empty and "AUTOMATIC"
                // leave the connection's default preference unchanged.
                switch (hostKeyAlgorithms?.ToUpper())
                {
                    case "RSA":
                        sftpConn.PreferredHostKeyAlgorithms = SSHPublicKeyAlgorithm.RSA;
                        break;
                    case "DSA":
                        sftpConn.PreferredHostKeyAlgorithms = SSHPublicKeyAlgorithm.DSA;
                        break;
                    case null:
                    case "":
                    case "AUTOMATIC":
                        break;
                    default:
                        throw new Exception($"Unknown host key algorithms '{hostKeyAlgorithms}' in UploadSFTP.");
                }

                hint = "Select SFTP";
                sftpConn.Protocol = FileTransferProtocol.SFTP;

                // The proxy type is parsed case-insensitively against the library's ProxyType
                // enum; the address and port override the defaults only when given.
                if (!string.IsNullOrWhiteSpace(proxyType))
                {
                    EnterpriseDT.Net.Proxy.ProxyType type;
                    if (Enum.TryParse(proxyType, true, out type))
                    {
                        sftpConn.ProxySettings.ProxyType = type;
                        if (!string.IsNullOrWhiteSpace(proxyAddress))
                            sftpConn.ProxySettings.ProxyAddress = proxyAddress;
                        if (proxyPort != 0)
                            sftpConn.ProxySettings.ProxyPort = proxyPort;
                    }
                    else
                        throw new Exception("Unknown proxy type " + proxyType);
                }

                if (!string.IsNullOrEmpty(knownHosts))
                {
                    hint = "Has known hosts";
                    // knownHosts is a '*'-separated list of "host|publicKeyFile" entries. For
                    // "a|k1.pub*b" only the first entry is added, because any entry without
                    // exactly one '|' is skipped; an empty key file part is passed on without a
                    // file check.
                    foreach (string knownHost in knownHosts.Split('*'))
                    {
                        hint = $"Known host is {knownHost}";
                        string[] knownHostAndPublicKeyFile = knownHost.Split(new char[] { '|' });
                        if (knownHostAndPublicKeyFile.Length == 2)
                        {
                            hint = "Has public key file";
                            string pKnownHost = knownHostAndPublicKeyFile[0];
                            string pPublicKeyFile = knownHostAndPublicKeyFile[1];
                            hint = $"Known host is {pKnownHost} and public key file is {pPublicKeyFile}.";
                            if (!string.IsNullOrEmpty(pPublicKeyFile) && !File.Exists(pPublicKeyFile))
                                throw new Exception($"Error in SFTP upload. The host public key file '{pPublicKeyFile}' was not found.");
                            hint = "Add known host";
                            sftpConn.KnownHosts.AddKnownHost(pKnownHost, pPublicKeyFile);
                        }
                    }
                }

                hint = "Server validation";
                // An empty string selects no validation. Any other value except "automatic" or
                // "none", in any case, stops the upload before connecting.
                switch (serverValidationType.ToLower())
                {
                    case "automatic":
                        sftpConn.ServerValidation = SecureFTPServerValidationType.AutomaticNoNameCheck;
                        break;
                    case "":
                    case "none":
                        sftpConn.ServerValidation = SecureFTPServerValidationType.None;
                        break;
                    default:
                        throw new Exception($"Unknown server validation type '{serverValidationType}' in UploadSFTP.");
                }

                hint = "Authentication Type";
                // An empty authentication type defaults to password authentication.
                switch (authenticationType.ToLower())
                {
                    case "":
                    case "password":
                        sftpConn.AuthenticationMethod = AuthenticationType.Password;
                        break;
                    case "publickey":
                        sftpConn.AuthenticationMethod = AuthenticationType.PublicKey;
                        break;
                    case "publickeyandpassword":
                        sftpConn.AuthenticationMethod = AuthenticationType.PublicKeyAndPassword;
                        break;
                    default:
                        throw new Exception($"Unknown authentication type '{authenticationType}' in UploadSFTP.");
                }

                hint = "Setting server address and credentials";
                sftpConn.ServerAddress = serverAddress;
                sftpConn.ServerPort = serverPort;
                sftpConn.UserName = userName;
                sftpConn.Password = password;

                if (!string.IsNullOrEmpty(privateKeyFile))
                {
                    hint = "Has private key file";
                    if (!File.Exists(privateKeyFile))
                        throw new Exception($"Error in SFTP upload. The client's private key file '{privateKeyFile}' was not found.");
                    sftpConn.ClientPrivateKeyFile = privateKeyFile;
                }

                hint = "Set private key password";
                // A missing passphrase is set as an empty string instead of being left unset.
                if (!string.IsNullOrEmpty(privateKeyPassword))
                {
                    sftpConn.ClientPrivateKeyPassphrase = privateKeyPassword;
                }
                else
                {
                    sftpConn.ClientPrivateKeyPassphrase = string.Empty;
                }

                hint = "Connect";
                sftpConn.Connect();

                hint = "Call UploadFile";
                sftpConn.UploadFile(localFile, remoteFile);

                // Permissions are applied to the remote path only after a successful upload; the
                // string is passed as given.
                if (!string.IsNullOrEmpty(permissions))
                {
                    hint = "Change permissions";
                    sftpConn.ChangeMode(permissions, remoteFile);
                }

                hint = "Close";
                sftpConn.Close(true);
                hint = "Done";
            }
            catch (Exception ex)
            {
                // Closes whatever connection was created before the failure; it is null only if
                // the constructor itself failed.
                sftpConn?.Close(true);
                string sMsg = $"Error in UploadSFTP function (hint: {hint}). [Exception: {ex.Message}]";
                if (ex.InnerException != null)
                    sMsg += $" [{ex.InnerException.Message}]";
                // Rewrapping replaces the original exception type, and its inner exception is kept
                // only as text, so callers see only the combined message.
                throw new Exception(sMsg);
            }
        }
    }
}
