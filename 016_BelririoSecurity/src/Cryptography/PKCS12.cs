using System;
using System.IO;
using System.Diagnostics;
using Belririo.Logger;

namespace Belririo.Security.Cryptography
{
	/// <summary>
	/// A certificate and its private key, kept as two PEM files that the openssl program reads.
	/// A pfx file is split into such files in the temp folder, the key encrypted again with the
	/// pfx password (or left plain when there is none). Both constructors throw unless the
	/// password opens the key and the key belongs to the certificate.
	/// </summary>
	public class PKCS12 : MarshalByRefObject
	{
		private static Random m_oRandom = new Random();

		private string m_strCertificateFileName;
		private string m_strKeyFileName;
		private string m_strPassword;
		private bool m_bAuthenticated = false;
		private bool m_bOwnFiles = false;
		private X509Certificate m_oCertificate = null;

		public PKCS12(string strPFXFile, string strPassword)
		{
			m_strPassword = strPassword;
			string strBase = Path.GetTempPath() + "PKCS12." + Process.GetCurrentProcess().Id + "." + m_oRandom.Next();
			m_strCertificateFileName = strBase + ".cer";
			m_strKeyFileName = strBase + ".pem";
			m_bOwnFiles = true;

			// openssl gets the path with this system's separators (callers build paths with backslashes).
			string strIn = "pkcs12 -in \"" + strPFXFile.Replace('\\', Path.DirectorySeparatorChar) + "\" -passin env:KEY_PASSWORD";
			string strCert = RunOpenSSL(strIn + " -clcerts -nokeys", strPFXFile, strPassword);
			string strKey = RunOpenSSL(strIn + " -nocerts " + (String.IsNullOrEmpty(strPassword) ? "-nodes" : "-passout env:KEY_PASSWORD"), strPFXFile, strPassword);

			// Only the PEM blocks are written: readers of these files expect the BEGIN line first,
			// not the "Bag Attributes" lines openssl prints before it.
			if (strCert.IndexOf("-----BEGIN") > -1)
				File.WriteAllText(m_strCertificateFileName, strCert.Substring(strCert.IndexOf("-----BEGIN")));
			if (strKey.IndexOf("-----BEGIN") > -1)
				File.WriteAllText(m_strKeyFileName, strKey.Substring(strKey.IndexOf("-----BEGIN")));

			Authenticate();
		}

		public PKCS12(string strCertificateFile, string strKeyFile, string strPassword)
		{
			m_strCertificateFileName = strCertificateFile;
			m_strKeyFileName = strKeyFile;
			m_strPassword = strPassword;

			Authenticate();
		}

		~PKCS12()
		{
			if (!m_bOwnFiles) return;
			try { File.Delete(m_strCertificateFileName); File.Delete(m_strKeyFileName); }
			catch { }
		}

		/// <summary>
		/// Opens the key with the password and compares its public half with the certificate's.
		/// </summary>
		private void Authenticate()
		{
			if (!File.Exists(m_strCertificateFileName))
				throw new CertificateNotFoundException(Operation.PKCS12, m_strCertificateFileName);
			if (!File.Exists(m_strKeyFileName))
				throw new PrivateKeyNotFoundException(m_strKeyFileName);

			string strKeyPublic = RunOpenSSL("pkey -in \"" + m_strKeyFileName + "\" -passin env:KEY_PASSWORD -pubout", m_strKeyFileName, m_strPassword);
			string strCertPublic = RunOpenSSL("x509 -in \"" + m_strCertificateFileName + "\" -noout -pubkey", m_strCertificateFileName);
			if (!strKeyPublic.Replace("\r", "").Equals(strCertPublic.Replace("\r", "")))
			{
				Logger.Logger.LogMessage(LogLevel.INFORMATION, "PKCS12: The key " + m_strKeyFileName + " does not belong to the certificate " + m_strCertificateFileName);
				throw new PrivateKeyMismatchException();
			}

			m_bAuthenticated = true;
		}

		/// <summary>
		/// Runs openssl and returns what it printed. A failure that names a bad password is an
		/// InvalidPasswordException, any other a StorageException.
		/// </summary>
		private static string RunOpenSSL(string strParameters, string strFile, string strPassword = null)
		{
			Process oOpenSSLProcess = OpenSSL.StartOpenSSL(strParameters, strPassword);
			oOpenSSLProcess.StandardInput.Close();
			string strOut = oOpenSSLProcess.StandardOutput.ReadToEnd();
			string strErr = oOpenSSLProcess.StandardError.ReadToEnd();
			oOpenSSLProcess.WaitForExit();
			int nResult = oOpenSSLProcess.ExitCode;
			oOpenSSLProcess.Dispose();

			if (nResult == 0)
				return strOut;

			Logger.Logger.LogMessage(LogLevel.ERROR, "PKCS12: openssl failed on " + strFile + " (" + nResult + ")");
			Logger.Logger.LogMessage(LogLevel.ERROR, "PKCS12: Stderr: " + strErr);
			if (strErr.IndexOf("password") > -1 || strErr.IndexOf("bad decrypt") > -1)
				throw new InvalidPasswordException(Operation.PKCS12, strFile);
			throw new StorageException(strErr);
		}

		#region Public properties
		public string CertificateFileName
		{
			get { return m_strCertificateFileName; }
		}

		public string KeyFileName
		{
			get { return m_strKeyFileName; }
		}

		public string Password
		{
			get { return m_strPassword; }
		}

		public bool IsAuthenticated
		{
			get { return m_bAuthenticated; }
		}

		public X509Certificate Certificate
		{
			get
			{
				if (m_oCertificate == null)
					m_oCertificate = X509Certificate.CreateFromCertFile(m_strCertificateFileName);
				return m_oCertificate;
			}
		}
		#endregion
	}
}
