// Stand-in for the FTP/SFTP library (edtftpnetpro.dll) with only the types and members that
// solroNor.PdfWriter.UploadUtility uses. FTP is handed on to FluentFTP and SFTP to SSH.NET.
// It keeps no licence logic: LicenseOwner and LicenseKey are plain properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnterpriseDT.Net.Proxy;
using EnterpriseDT.Net.Ssh;
using FluentFTP;
using Renci.SshNet;

namespace EnterpriseDT.Net.Ftp
{
    public enum FileTransferProtocol { FTP, SFTP }

    public enum SecureFTPServerValidationType { None, AutomaticNoNameCheck }

    public class FTPConnection
    {
        private FtpClient ftp;

        public FileTransferProtocol Protocol { get; set; }
        public string ServerAddress { get; set; }
        public int ServerPort { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public virtual void Connect()
        {
            ftp = new FtpClient(ServerAddress, UserName, Password, ServerPort);
            ftp.Connect();
        }

        public virtual void UploadFile(string localPath, string remoteFile)
        {
            if (ftp.UploadFile(localPath, remoteFile, FtpRemoteExists.Overwrite) != FtpStatus.Success)
                throw new IOException("The file '" + localPath + "' was not uploaded to '" + remoteFile + "'.");
        }

        /// <summary>An abrupt close drops the connection without saying goodbye to the server; one never opened has nothing to close.</summary>
        public virtual void Close(bool abruptClose)
        {
            if (!abruptClose)
                ftp?.Disconnect();
            ftp?.Dispose();
        }
    }

    public class SecureFTPConnection : FTPConnection
    {
        private SftpClient sftp;

        public string LicenseOwner { get; set; }
        public string LicenseKey { get; set; }
        /// <summary>None set: every algorithm that SSH.NET offers.</summary>
        public SSHPublicKeyAlgorithm PreferredHostKeyAlgorithms { get; set; }
        public ProxySettings ProxySettings { get; } = new ProxySettings();
        public KnownHostsManager KnownHosts { get; } = new KnownHostsManager();
        public SecureFTPServerValidationType ServerValidation { get; set; }
        public AuthenticationType AuthenticationMethod { get; set; }
        public string ClientPrivateKeyFile { get; set; }
        public string ClientPrivateKeyPassphrase { get; set; }

        public override void Connect()
        {
            if (Protocol != FileTransferProtocol.SFTP)
            {
                base.Connect();
                return;
            }

            var methods = new List<Renci.SshNet.AuthenticationMethod>();
            if (AuthenticationMethod != AuthenticationType.Password)
                methods.Add(new PrivateKeyAuthenticationMethod(UserName, string.IsNullOrEmpty(ClientPrivateKeyPassphrase) ? new PrivateKeyFile(ClientPrivateKeyFile) : new PrivateKeyFile(ClientPrivateKeyFile, ClientPrivateKeyPassphrase)));
            if (AuthenticationMethod != AuthenticationType.PublicKey)
                methods.Add(new PasswordAuthenticationMethod(UserName, Password ?? ""));

            var info = new ConnectionInfo(ServerAddress, ServerPort, UserName, (ProxyTypes)ProxySettings.ProxyType, ProxySettings.ProxyAddress, ProxySettings.ProxyPort, null, null, methods.ToArray());
            if (PreferredHostKeyAlgorithms != 0)
            {
                foreach (string algorithm in info.HostKeyAlgorithms.Keys.ToList())
                {
                    if (!(algorithm.Contains("rsa") && PreferredHostKeyAlgorithms.HasFlag(SSHPublicKeyAlgorithm.RSA) || algorithm.Contains("dss") && PreferredHostKeyAlgorithms.HasFlag(SSHPublicKeyAlgorithm.DSA)))
                        info.HostKeyAlgorithms.Remove(algorithm);
                }
            }

            sftp = new SftpClient(info);
            if (ServerValidation == SecureFTPServerValidationType.AutomaticNoNameCheck)
                sftp.HostKeyReceived += (sender, e) => e.CanTrust = KnownHosts.Contains(e.HostKey);
            sftp.Connect();
        }

        public override void UploadFile(string localPath, string remoteFile)
        {
            if (Protocol != FileTransferProtocol.SFTP)
            {
                base.UploadFile(localPath, remoteFile);
                return;
            }
            using (var input = File.OpenRead(localPath))
                sftp.UploadFile(input, remoteFile, true);
        }

        /// <summary>Sets the permissions of a remote file, given as octal digits such as "644".</summary>
        public void ChangeMode(string mode, string remoteFile)
        {
            sftp.ChangePermissions(remoteFile, short.Parse(mode));
        }

        public override void Close(bool abruptClose)
        {
            if (Protocol != FileTransferProtocol.SFTP)
            {
                base.Close(abruptClose);
                return;
            }
            if (!abruptClose)
                sftp?.Disconnect();
            sftp?.Dispose();
        }
    }

    /// <summary>The servers' public keys that server validation accepts.</summary>
    public class KnownHostsManager
    {
        private readonly List<byte[]> keys = new List<byte[]>();

        /// <summary>Adds the key of an OpenSSH public key file ("type base64-key comment").</summary>
        public void AddKnownHost(string hostName, string publicKeyFile)
        {
            keys.Add(Convert.FromBase64String(File.ReadAllText(publicKeyFile).Trim().Split(' ')[1]));
        }

        internal bool Contains(byte[] hostKey)
        {
            return keys.Any(key => key.SequenceEqual(hostKey));
        }
    }
}

namespace EnterpriseDT.Net.Ssh
{
    [Flags]
    public enum SSHPublicKeyAlgorithm { RSA = 1, DSA = 2 }

    public enum AuthenticationType { Password, PublicKey, PublicKeyAndPassword }
}

namespace EnterpriseDT.Net.Proxy
{
    /// <summary>The same order as SSH.NET's proxy types.</summary>
    public enum ProxyType { None, Socks4, Socks5, Http }

    public class ProxySettings
    {
        public ProxyType ProxyType { get; set; }
        public string ProxyAddress { get; set; }
        public int ProxyPort { get; set; }
    }
}
