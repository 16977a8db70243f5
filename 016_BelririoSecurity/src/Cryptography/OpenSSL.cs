/*
 * Keeps X.509 certificates, trust anchors and CRLs as PEM files under a SecureMail folder and does
 * all parsing and checking by running the openssl executable and reading its text output. Each
 * operation starts a process through StartOpenSSL, feeds PEM on stdin or names a stored file,
 * drains stdout and then stderr, waits, and checks the exit code before parsing. Stored and
 * trusted certificates are files named by certificate ID, and CRLs are files named by the hash
 * code of a distribution-point URI. Two static lock objects guard these files; writers take the
 * read lock first and the write lock second.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using Belririo.Logger;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;

namespace Belririo.Security.Cryptography
{
	using Logger = Belririo.Logger.Logger;

	/// <summary>
	/// Deriving from MarshalByRefObject lets another application domain call an instance by
	/// reference instead of receiving a copy.
	/// </summary>
	public class OpenSSL : MarshalByRefObject, ICertificateStorage
	{
		/// <summary>
		/// These paths are set once by the static constructor and share one base folder. The
		/// directory paths have no trailing separator, so every caller adds
		/// Path.DirectorySeparatorChar before a file name.
		/// </summary>
		static public string OPENSSL_EXE;
		static public string TRUSTED_CERTS_DIR;
		static public string STORED_CERTS_DIR;
		static public string STORED_KEYS_DIR;
		static public string STORED_CRLS_DIR;

		/// <summary>
		/// Every writer here takes this lock only while already holding m_oReadLocker, so the two
		/// locks are always taken in the same order.
		/// </summary>
		static public Object	m_oWriteLocker = new Object();
		/// <summary>
		/// Readers of stored certificates and CRLs hold this lock. Writers hold it too, so a read
		/// cannot overlap a write that is in progress.
		/// </summary>
		static public Object	m_oReadLocker = new Object();

		//holds pairs [hashcode(source):certid]
		static private Hashtable m_oIDFromSourceCache = new Hashtable();

		/// <summary>
		/// Runs before the first use of the class, so every path field is filled before any method
		/// builds a command line. For an assembly in folder D, OPENSSL_EXE becomes D, then
		/// SecureMail, then OpenSSL.exe.
		/// </summary>
		static OpenSSL()
		{
			string strBaseDirectory;

			// The folder of this assembly is the install folder (under mono-service the entry
			// program is mono-service itself); if that throws, the current directory is used.
			try { strBaseDirectory = Path.GetDirectoryName(typeof(OpenSSL).Assembly.Location) + Path.DirectorySeparatorChar + @"SecureMail" + Path.DirectorySeparatorChar; }
			catch { strBaseDirectory = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + @"SecureMail" + Path.DirectorySeparatorChar; }

			OPENSSL_EXE = strBaseDirectory + @"OpenSSL.exe";
			TRUSTED_CERTS_DIR = strBaseDirectory + @"trusted";
			STORED_CERTS_DIR = strBaseDirectory + @"stored";
			STORED_KEYS_DIR = strBaseDirectory + @"keys";
			STORED_CRLS_DIR = strBaseDirectory + @"CRLs";

		}

		/// <summary>
		/// Passes PKCS#7 text to openssl pkcs7 -print_certs, which prints each enclosed certificate
		/// as a PEM block. Any nonzero exit becomes a StorageException carrying the stderr text.
		/// Input with no certificate blocks gives an empty collection.
		/// </summary>
		static public X509CertificateCollection ParseX509CertificatesFromPKCS7(string strSource)
		{
			Process oOpenSSLProcess = OpenSSL.StartOpenSSL("pkcs7 -print_certs");
			// stdin is closed before anything is read, so openssl sees the end of its input and
			// can finish writing its output.
			oOpenSSLProcess.StandardInput.Write(strSource);
			oOpenSSLProcess.StandardInput.Close();

			string strOut = oOpenSSLProcess.StandardOutput.ReadToEnd();
			string strErr = oOpenSSLProcess.StandardError.ReadToEnd();
			oOpenSSLProcess.WaitForExit();
			int nResult = oOpenSSLProcess.ExitCode;
			oOpenSSLProcess.Dispose();

			switch (nResult)
			{
				case 0:																// OK
					break;
				default:															//Not handled error
					throw new StorageException(strErr);
			}

			X509CertificateCollection oCollection = new X509CertificateCollection();
			int nStart;
			string strEncodedCert;
			int nCurrent = 0;
			// Each pass finds a BEGIN marker at or after the previous END marker and hands the
			// text between the two markers to GetFromSource. A BEGIN marker with no END marker
			// after it ends the loop.
			while ((nStart = strOut.IndexOf("-----BEGIN CERTIFICATE-----", nCurrent)) > -1)
			{
				nCurrent = strOut.IndexOf("-----END CERTIFICATE-----", nStart);
				if (nCurrent == -1) break;

				// The body starts one character past the marker, which treats the line break as a
				// single newline. The body keeps its trailing newline before the END marker.
				nStart += ("-----BEGIN CERTIFICATE-----").Length + ("\n").Length;
				strEncodedCert = strOut.Substring(nStart, nCurrent - nStart);

				oCollection.Add(X509Certificate.GetFromSource(strEncodedCert));
			}

			return oCollection;
		}

		/// <summary>
		/// All three streams are redirected, so callers must drain both output streams before
		/// reading ExitCode. A key password reaches openssl in the variable KEY_PASSWORD
		/// (-passin env:KEY_PASSWORD), never on the command line, which other users can list.
		/// </summary>
		static public Process StartOpenSSL(String strParameters, String strPassword = null)
		{
			ProcessStartInfo oInfo = new ProcessStartInfo(OpenSSL.OPENSSL_EXE, strParameters);
			// The variable is set even when there is no password, as an empty string. The child
			// therefore never inherits a KEY_PASSWORD value from this process's environment.
			oInfo.EnvironmentVariables["KEY_PASSWORD"] = strPassword ?? "";
			oInfo.RedirectStandardInput = true;
			oInfo.RedirectStandardOutput = true;
			oInfo.RedirectStandardError = true;
			oInfo.CreateNoWindow = true;
			oInfo.WindowStyle = ProcessWindowStyle.Normal;
			// UseShellExecute must be false for stream redirection. Together with CreateNoWindow,
			// it keeps a console window from opening.
			oInfo.UseShellExecute = false;

			// The caller owns the returned process and disposes it after reading the exit code.
			Process oProcess = System.Diagnostics.Process.Start(oInfo);
			return oProcess;
		}

		/// <summary>
		/// Reads openssl's error records (thread:error:code:library:function:reason:file:line:) and
		/// gives the first reason the callers tell apart as the number their switches know it by,
		/// the source line that raised it in the openssl build the product shipped with; the
		/// reason text, unlike the line, is the same in every release. A key that could not be read
		/// at all gives no record, only the line naming it: no private key. Any other error gives
		/// -1; output without an error record becomes a StorageException.
		/// </summary>
		static public int ParseForErrorNumber(string strErrorOutput)
		{
			// For example, the line "1234:error:X:lib:func:bad decrypt:f.c:10:" splits into nine
			// fields. Field 1 is "error" and field 5 is "bad decrypt", so the method returns 277.
			int nNumber = -1;
			foreach (string strLine in strErrorOutput.Split('\n'))
			{
				string[] aFields = strLine.Split(':');
				// The loop stops at the first reason that ErrorNumberOfReason knows. An unknown
				// reason leaves nNumber at -1, and scanning continues with the next line.
				if (aFields.Length > 7 && aFields[1] == "error" && (nNumber = ErrorNumberOfReason(aFields[5])) != -1)
					break;
			}
			// This fallback runs only when no error record matched a known reason.
			if (nNumber == -1 && strErrorOutput.IndexOf("signing key") > -1)
				nNumber = 245;
			// -1 is returned only when some ":error:" text exists. Empty output, or output with no
			// error text at all, throws instead.
			if (nNumber == -1 && strErrorOutput.IndexOf(":error:") == -1)
			{
				Logger.LogMessage(LogLevel.METHOD, "SecureMail: Parsing For Error Nuber didn't find number");
				throw new StorageException();
			}
			Logger.LogMessage(LogLevel.METHOD, "SecureMail: Parsing For Error Nuber found number: " + nNumber);
			return nNumber;
		}

		/// <summary>
		/// Matches the reason text exactly and with case. Any other text gives -1, which tells the
		/// caller to keep scanning.
		/// </summary>
		static private int ErrorNumberOfReason(string strReason)
		{
			switch (strReason)
			{
				case "certificate verify error":						// signer not trusted
					return 213;
				case "digest failure":								// signed data changed
				case "signature failure":
					return 808;
				case "bad decrypt":									// wrong password
				case "bad password read":
					return 277;
				case "private key does not match certificate":		// key of another certificate
				case "no recipient matches certificate":			// message not encrypted to the key
					return 411;
				default:
					return -1;
			}
		}

		#region ICertificateStore Members
		/// <summary>
		/// Has openssl reprint the stored certificate file as PEM, then base64-decodes the lines
		/// between the BEGIN and END lines into raw certificate bytes.
		/// </summary>
		byte[] ICertificateStorage.GetX509Source(string strCertID)
		{
			// The ID is placed inside double quotes on the command line, so a quote inside it
			// would end the file argument early.
			if (strCertID != null && strCertID.IndexOf('"') > -1)
				throw new StorageException("Invalid certificate ID");

			Process oOpenSSLProcess = StartOpenSSL("x509 -in \"" + STORED_CERTS_DIR + Path.DirectorySeparatorChar + strCertID + "\"");
			string strOut = oOpenSSLProcess.StandardOutput.ReadToEnd();
			string strErr = oOpenSSLProcess.StandardError.ReadToEnd();
			oOpenSSLProcess.WaitForExit();
			int nResult = oOpenSSLProcess.ExitCode;
			oOpenSSLProcess.Dispose();

			switch (nResult)
			{
				case 0:																// OK
					break;
				default:															 //Not in PEM format
					Logger.LogMessage(LogLevel.METHOD, "SecureMail: X509 source error (" + nResult + ")");
					Logger.LogMessage(LogLevel.METHOD, "SecureMail: Stderr: " + strErr);
					throw new StorageException(strErr);
			}

			// For output "BEGIN line, AAA, BBB, END line, newline": nStart is the first newline.
			// Searching back from Length-2 skips the final newline and finds the one before END,
			// so the substring is "AAA\nBBB". Convert.FromBase64String ignores the newline in
			// between.
			int nStart = strOut.IndexOf('\n');
			int nEnd = strOut.LastIndexOf('\n', strOut.Length - 2);
			strOut = strOut.Substring(nStart+1 , nEnd - nStart - 1);
			return System.Convert.FromBase64String(strOut);
		}

		/// <summary>
		/// Runs openssl x509 -email on every file in the stored directory and returns the file
		/// names whose printed addresses equal the requested address. The comparison uses ToLower
		/// on both sides. Any file that openssl rejects is skipped silently by the catch.
		/// </summary>
		StringCollection ICertificateStorage.GetCertificateIDForEmail(string strEmail)
		{
			string[] strCerts = Directory.GetFiles(OpenSSL.STORED_CERTS_DIR);
			if (strCerts == null) return new StringCollection();
			Char[] oSplit = { '\r', '\n' };
			strEmail = strEmail.ToLower();

			StringCollection strRet = new StringCollection();
			foreach (string strCert in strCerts)
			{
				try
				{
					Process oOpenSSLProcess = StartOpenSSL("x509 -email -noout -in \"" + strCert + "\"");
					string strOut = oOpenSSLProcess.StandardOutput.ReadToEnd();
					string strErr = oOpenSSLProcess.StandardError.ReadToEnd();
					oOpenSSLProcess.WaitForExit();
					int nResult = oOpenSSLProcess.ExitCode;
					oOpenSSLProcess.Dispose();

					switch (nResult)
					{
						case 0:																// OK
							break;
						default:															 //Not in PEM format
							throw new StorageException(strErr);
					}

					// Splitting on both \r and \n can produce empty strings. These never equal a
					// non-empty address.
					string[] strEmails = strOut.Split(oSplit);
					foreach (string strOneEmail in strEmails)
						if (strOneEmail.ToLower().Equals(strEmail)) strRet.Add(Path.GetFileName(strCert));
				}
				catch (Exception)
				{ }
			}

			return strRet;
		}

		/// <summary>
		/// Builds an ID of the form subjecthash.N. The hash comes from openssl x509 -hash, and N is
		/// the first index whose stored file holds the same certificate, or else the first free
		/// index.
		/// </summary>
		string ICertificateStorage.GetCertificateIDFromSource(string strSource)
		{
			string strID = null;

			// The cache holds openssl's raw output, trailing newline included. That newline is cut
			// below, whether the value came from the cache or from a fresh run.
			if ((strID = m_oIDFromSourceCache[strSource.GetHashCode()] as string) == null)
			{
				Process oOpenSSLProcess = StartOpenSSL("x509 -hash -noout");
				// The source is a base64 body without markers. The END marker is appended
				// directly, so the source's own trailing newline is what puts that marker on a
				// line of its own.
				oOpenSSLProcess.StandardInput.Write("-----BEGIN CERTIFICATE-----\n" + strSource + "-----END CERTIFICATE-----\n");
				oOpenSSLProcess.StandardInput.Close();
				strID = oOpenSSLProcess.StandardOutput.ReadToEnd();
				string strErr = oOpenSSLProcess.StandardError.ReadToEnd();
				oOpenSSLProcess.WaitForExit();
				int nResult = oOpenSSLProcess.ExitCode;
				oOpenSSLProcess.Dispose();

				switch (nResult)
				{
					case 0:																// OK
						break;
					default:
						Logger.LogMessage(LogLevel.METHOD, "SecureMail: GetCertificateIDFromSource(" + nResult + ")");
						Logger.LogMessage(LogLevel.METHOD, "SecureMail: Stderr: " + strErr);		 //Not a X509
						throw new StorageException(strErr);
				}

				m_oIDFromSourceCache[strSource.GetHashCode()] = strID;
			}

			int nEndOfID = strID.IndexOf("\n");
			if (nEndOfID > -1) strID = strID.Substring(0, nEndOfID);

			int nIterator = 0;
			string strCert = STORED_CERTS_DIR + Path.DirectorySeparatorChar + strID + ".";
			// Line breaks are removed from both sides, so bodies wrapped at different widths or
			// with different line endings still compare equal.
			strSource = strSource.Replace("\n", "").Replace("\r", "");
			// For example, if h.0 and h.1 exist and the source matches h.1, the result is h.1. If
			// it matches neither, the result is h.2, the next free name. A file that cannot be
			// read or cut is skipped to the next index.
			while (File.Exists(strCert + nIterator))
			{
				try
				{

					lock (m_oReadLocker)
					{
						StreamReader stmSourceFile = File.OpenText(strCert + nIterator);
						string strSourceOfCert = stmSourceFile.ReadToEnd();
						// The body runs from just after the first line break up to the END marker.
						int nStart = strSourceOfCert.IndexOf("\n");
						int nEnd = strSourceOfCert.IndexOf("-----END");
						nStart += ("\n").Length;
						strSourceOfCert = strSourceOfCert.Substring(nStart, nEnd - nStart).Replace("\n", "").Replace("\r", "");

						if (strSourceOfCert.Equals(strSource))
						{
							stmSourceFile.Close();
							break;
						}
						stmSourceFile.Close();
					}
				}
				catch (Exception)
				{ }

				nIterator++;
			}

			return strID + "." + nIterator;
		}

		X509CertificateCollection ICertificateStorage.GetIssuersChain(X509Certificate oCertificate)
		{
			// A self-signed certificate, whose subject equals its issuer, ends the recursion with
			// an empty collection.
			if (oCertificate.GetName().Equals(oCertificate.GetIssuerName()))
				return new X509CertificateCollection();

			string[] strCerts = Directory.GetFiles(OpenSSL.STORED_CERTS_DIR);
			if (strCerts == null) return new X509CertificateCollection();

			// The first stored certificate whose subject equals the issuer name is followed
			// recursively and then appended. The result runs from the furthest issuer found down
			// to the direct issuer, without the certificate itself. If no issuer is stored, the
			// chain stops there.
			foreach (string strCert in strCerts)
			{
				try
				{
					// The certificate is built from the file name, which is its certificate ID.
					// Only StorageException is caught, so other exceptions reach the caller.
					X509Certificate oCert = new X509Certificate(Path.GetFileName(strCert));
					if (oCert.GetName().Equals(oCertificate.GetIssuerName()))
					{
						X509CertificateCollection oColl = ((ICertificateStorage)this).GetIssuersChain(oCert);
						oColl.Add(oCert);
						return oColl;
					}
				}
				catch (StorageException)
				{ }
			}

			return new X509CertificateCollection();
		}

		/// <summary>
		/// Looks for a line "error N at ..." in verify output. For "\nerror 42 at 0 depth", nStart
		/// lands on "42", nEnd stops one character before "at", and 42 is cast to VerifyErrors.
		/// With no such line the result is OK. A parse failure is logged and rethrown as
		/// StorageException.
		/// </summary>
		private VerifyErrors ParseVerificationError(string strOut)
		{
			try
			{
				int nStart = strOut.IndexOf("\nerror");
				if (nStart < 0) return VerifyErrors.OK;
				nStart += ("\nerror ").Length;
				int nEnd = strOut.IndexOf("at", nStart) - 1;
				VerifyErrors eError = (VerifyErrors)int.Parse(strOut.Substring(nStart, nEnd - nStart));
				Logger.LogMessage(LogLevel.METHOD, "SecureMail: Verify error parser(" + eError + ")");
				return eError;

			}
			catch (Exception)
			{
				Logger.LogMessage(LogLevel.METHOD, "SecureMail: Verify error parser didn't find error ID (" + strOut + ")");
				throw new StorageException();
			}
		}

		CertificateState ICertificateStorage.VerifyChainOfCerts(X509Certificate oCert)
		{
			// Only certificates in the trusted directory count as anchors. The result is read from
			// the printed output (openssl 3 prints the errors on stderr), not from the exit code.
			Process oOpenSSLProcess = StartOpenSSL("verify -CApath \"" + TRUSTED_CERTS_DIR + "\"");
			oOpenSSLProcess.StandardInput.Write(oCert.GetInPEMFormat());
			oOpenSSLProcess.StandardInput.Close();

			string strOut = oOpenSSLProcess.StandardOutput.ReadToEnd();
			string strErr = oOpenSSLProcess.StandardError.ReadToEnd();
			oOpenSSLProcess.WaitForExit();
			oOpenSSLProcess.Dispose();

			// Joining the two streams lets the error line be found whichever stream carries it.
			VerifyErrors eError = this.ParseVerificationError(strOut + strErr);
			switch (eError)
			{
				case VerifyErrors.OK:
					return CertificateState.OK;

				// An expired certificate is reported in the same way as a missing or untrusted
				// issuer. Every other error counts as a wrong signature.
				case VerifyErrors.UNABLE_TO_GET_ISSUER_CERT:
				case VerifyErrors.CERT_HAS_EXPIRED:
				case VerifyErrors.UNABLE_TO_GET_ISSUER_CERT_LOCALLY:
					Logger.LogMessage(LogLevel.XML_MESSAGE, "SecureMail: Certificate is not sign by the trusted CA(" + eError + ")");
					return CertificateState.SignedByNotTrusted;

				default:
					Logger.LogMessage(LogLevel.XML_MESSAGE, "SecureMail: Certificate has invalid sign trusted CA(" + eError + ")");
					return CertificateState.WrongSign;
			}
		}

		void ICertificateStorage.StoreCertificate(X509Certificate oCert)
		{
			lock (m_oReadLocker)
			{
				lock (m_oWriteLocker)
				{
					// File.CreateText truncates an existing file, so storing an ID again
					// overwrites the earlier copy.
					StreamWriter stmStored = File.CreateText(STORED_CERTS_DIR + Path.DirectorySeparatorChar + oCert.strCertificateID);
					stmStored.Write(oCert.GetInPEMFormat());
					stmStored.Close();
				}
			}
		}

		bool ICertificateStorage.IsStoredCertificate(X509Certificate oCert)
		{
			return File.Exists(STORED_CERTS_DIR + Path.DirectorySeparatorChar + oCert.strCertificateID);
		}

		void ICertificateStorage.RemoveCertificateFromStorage(X509Certificate oCert)
		{
			if (((ICertificateStorage)this).IsStoredCertificate(oCert))
				File.Delete(STORED_CERTS_DIR + Path.DirectorySeparatorChar + oCert.strCertificateID);

			// The trusted copy is removed as well, so a removed certificate does not remain an
			// anchor for VerifyChainOfCerts.
			if(((ICertificateStorage)this).IsTrustedCertificate(oCert))
				((ICertificateStorage)this).RemoveCertificateFromTrustedStore(oCert);
		}

		void ICertificateStorage.StoreTrustedCertificate(X509Certificate oCert)
		{
			Logger.LogMessage(LogLevel.METHOD, "SecureMail: Certificate (" + oCert.GetName() + ") becomes to be trusted CA");
			// The openssl command below reads from the stored directory, so a stored copy must
			// exist first.
			if (!((ICertificateStorage)this).IsStoredCertificate(oCert)) ((ICertificateStorage)this).StoreCertificate(oCert);
			if (((ICertificateStorage)this).IsTrustedCertificate(oCert)) return;

			// Writes a TRUSTED CERTIFICATE PEM into the trusted directory under the same name.
			// When the ID has the hash.N form from GetCertificateIDFromSource, that is the name
			// that -CApath looks up.
			Process oOpenSSLProcess = StartOpenSSL("x509 -trustout -in \"" + STORED_CERTS_DIR + Path.DirectorySeparatorChar + oCert.strCertificateID +
																							"\" -out \"" + TRUSTED_CERTS_DIR + Path.DirectorySeparatorChar + oCert.strCertificateID + "\"");
			// With -out the certificate goes to the file, so only stderr is read for the failure
			// message.
			string strErr = oOpenSSLProcess.StandardError.ReadToEnd();
			oOpenSSLProcess.WaitForExit();
			int nResult = oOpenSSLProcess.ExitCode;
			oOpenSSLProcess.Dispose();

			switch (nResult)
			{
				case 0:																// OK
					break;
				default:															//Not handled error
					throw new StorageException(strErr);
			}
			Logger.LogMessage(LogLevel.METHOD, "SecureMail: Certificate (" + oCert.GetName() + ") became to be trusted CA");
		}

		bool ICertificateStorage.IsTrustedCertificate(X509Certificate oCert)
		{
			return File.Exists(TRUSTED_CERTS_DIR + Path.DirectorySeparatorChar + oCert.strCertificateID);
		}

		void ICertificateStorage.RemoveCertificateFromTrustedStore(X509Certificate oCert)
		{
			if(((ICertificateStorage)this).IsTrustedCertificate(oCert))
				File.Delete(TRUSTED_CERTS_DIR + Path.DirectorySeparatorChar + oCert.strCertificateID);

			Logger.LogMessage(LogLevel.METHOD, "SecureMail: Certificate (" + oCert.GetName() + ") removed from trusted CA");
		}

		X509CertificateCollection ICertificateStorage.GetAllTrustedCertificates()
		{
			// Each file name in the trusted directory becomes one certificate. Files that fail to
			// load are skipped silently.
			string[] strCerts = Directory.GetFiles(OpenSSL.TRUSTED_CERTS_DIR);
			X509CertificateCollection oRet = new X509CertificateCollection();

			if (strCerts == null) return oRet;
			foreach (string strCert in strCerts)
			{
				try
				{
					oRet.Add(new X509Certificate(Path.GetFileName(strCert)));
				}
				catch (Exception)
				{ }
			}

			return oRet;
		}

		void ICertificateStorage.ImportKey(string strPKCS12File)
		{
		}

		void ICertificateStorage.ExportKey(string strPKCS12File)
		{
		}

		bool ICertificateStorage.HasPrivateKey(X509Certificate oCert)
		{
			// Only checks whether a key file with the certificate ID exists; its contents are not
			// read.
			if (File.Exists(OpenSSL.STORED_KEYS_DIR +
				Path.DirectorySeparatorChar + oCert.strCertificateID))
				return true;

			return false;
		}

		StringCollection ICertificateStorage.GetCertificateCRLPoints(X509Certificate oCert)
		{
			StringCollection oRet = new StringCollection();

			// Prints the certificate as text and collects the values of URI: entries in its CRL
			// Distribution Points extension. A certificate without that extension gives an empty
			// collection, and an openssl failure throws CRLNotFoundException.
			Process oOpenSSLProcess = StartOpenSSL("x509 -text -noout");
			string strCertPEM = oCert.GetInPEMFormat();
			oOpenSSLProcess.StandardInput.Write(oCert.GetInPEMFormat());
			oOpenSSLProcess.StandardInput.Close();

			string strOut = oOpenSSLProcess.StandardOutput.ReadToEnd();
			string strErr = oOpenSSLProcess.StandardError.ReadToEnd();
			oOpenSSLProcess.WaitForExit();
			int nResult = oOpenSSLProcess.ExitCode;
			oOpenSSLProcess.Dispose();

			switch (nResult)
			{
				case 0:
					break;
				default:
					Logger.LogMessage(LogLevel.METHOD, "SecureMail: GetCertificateCRLPoints(" + nResult + ")");
					Logger.LogMessage(LogLevel.METHOD, "SecureMail: Stderr: " + strErr);
					throw new CRLNotFoundException(strErr);
			}

			int nStart = strOut.IndexOf("X509v3 CRL Distribution Points:");
			if (nStart == -1) return oRet;
			// The section ends at the next "X509v3 " heading or at the end of the output. Starting
			// one character later keeps the section's own heading from matching.
			int nEnd = strOut.IndexOf("X509v3 ", nStart + 1);
			if (nEnd == -1) nEnd = strOut.Length;
			
			int nCurrent = nStart;
			int nEnd2;
			// The count argument confines every search to the section. For a line "URI:x", the
			// text after the prefix, trimmed, gives "x".
			while ((nEnd2 = strOut.IndexOf("\n", nCurrent, nEnd - nCurrent)) > -1)
			{
				if ((nStart = strOut.IndexOf("URI:", nCurrent, nEnd2 - nCurrent)) > -1)
					oRet.Add(strOut.Substring(nStart + "URI:".Length, nEnd2 - nStart - "URI:".Length).Trim());

				nCurrent = nEnd2 + 1;
			}

			return oRet;
		}

		/// <summary>
		/// Tries the URIs in order and returns the first stored CRL text found, or null if none
		/// exists. The file name is the URI's hash code, the same name SaveCRL writes. Only
		/// FileNotFoundException moves the loop on to the next URI.
		/// </summary>
		string ICertificateStorage.GetCRLInPEM(StringCollection oURIs)
		{
			string strCRL = null;
			foreach (string strURI in oURIs)
				try
				{
					lock (m_oReadLocker)
					{
						using (StreamReader stmCRL = File.OpenText(STORED_CRLS_DIR + Path.DirectorySeparatorChar + strURI.GetHashCode()))
							strCRL = stmCRL.ReadToEnd();
						break;
					}
				}
				catch (FileNotFoundException)
				{ /*Try read another*/	}
				return strCRL;
		}


		/// <summary>
		/// The same CRL text is written under every URI's file name, so a lookup by any one of
		/// those distribution points finds it.
		/// </summary>
		void ICertificateStorage.SaveCRL(CRL oCRL, StringCollection oURIs)
		{
			string strFile;
			foreach (string strURI in oURIs)
			{
				strFile = STORED_CRLS_DIR + Path.DirectorySeparatorChar + strURI.GetHashCode();
			
				lock (m_oReadLocker)
					lock (m_oWriteLocker)
					{
						if (File.Exists(strFile)) File.Delete(strFile);
						StreamWriter oFile = File.CreateText(strFile);
						oFile.Write(oCRL.PEMFormat);
						oFile.Close();
					}
			}
		}

		DateTime ICertificateStorage.GetLastCRLDownload(StringCollection oURIs)
		{
			// Returns the oldest write time among the existing CRL files. For files written at
			// 10:00 and 12:00, the result is 10:00. MinValue stands for no file found.
			DateTime oLastUpdate = DateTime.MaxValue;
			foreach (string strDP in oURIs)
			{
				try
				{
					string strFile = STORED_CRLS_DIR + Path.DirectorySeparatorChar + strDP.GetHashCode();
					if (File.Exists(strFile))
						if (oLastUpdate > File.GetLastWriteTime(strFile))
							oLastUpdate = File.GetLastWriteTime(strFile);
				}
				catch
				{ }
			}

			if (DateTime.MaxValue == oLastUpdate) return DateTime.MinValue;
			return oLastUpdate;
		}

		//holds pairs (serialnumber(string),revocationdate(datetime))
		Hashtable ICertificateStorage.GetRevokedCerificateInCRL(CRL oCRL)
		{

			Hashtable oRet = new Hashtable();

			// -CApath makes openssl check the CRL signature against the trusted directory. Only
			// exit code 1 lets parsing continue; any other code throws.
			Process oOpenSSLProcess = StartOpenSSL("crl -CApath \"" + TRUSTED_CERTS_DIR + "\" -text -noout");
			oOpenSSLProcess.StandardInput.Write(oCRL.PEMFormat);
			oOpenSSLProcess.StandardInput.Close();

			string strOut = oOpenSSLProcess.StandardOutput.ReadToEnd();
			string strErr = oOpenSSLProcess.StandardError.ReadToEnd();
			oOpenSSLProcess.WaitForExit();
			int nResult = oOpenSSLProcess.ExitCode;
			oOpenSSLProcess.Dispose();

			switch (nResult)
			{
				case 1:
					break;
				default:
					Logger.LogMessage(LogLevel.METHOD, "SecureMail: GetRevokedCerificateInCRL (" + nResult + ")");
					Logger.LogMessage(LogLevel.METHOD, "SecureMail: Stderr: " + strErr);
					throw new StorageException(strErr);
			}

			//the CRL signature must have been verified against a trusted CA
			if (strErr == null || strErr.IndexOf("verify OK") == -1)
			{
				Logger.LogMessage(LogLevel.METHOD, "SecureMail: GetRevokedCerificateInCRL CRL signature not verified");
				Logger.LogMessage(LogLevel.METHOD, "SecureMail: Stderr: " + strErr);
				throw new StorageException(strErr);
			}

			int nStart = strOut.IndexOf("Revoked Certificates:");
			if (nStart == -1) return oRet;
			int nEnd = strOut.IndexOf("Signature Algorithm", nStart + 1);

			// Each "Serial Number:" line is remembered and paired with the "Revocation Date:" line
			// that follows it. Any other line clears the remembered serial, so a date without a
			// serial just before it is ignored.
			int nCurrent = nStart;
			int nEnd2;
			string strSerialNumber = null;
			while ((nEnd2 = strOut.IndexOf("\n", nCurrent, nEnd - nCurrent)) > -1)
			{
				if ((nStart = strOut.IndexOf("Serial Number:", nCurrent, nEnd2 - nCurrent)) > -1)
					strSerialNumber = strOut.Substring(nStart + "Serial Number:".Length, nEnd2 - nStart - "Serial Number:".Length).Trim();
				else if(((nStart = strOut.IndexOf("Revocation Date:", nCurrent, nEnd2 - nCurrent)) > -1) && strSerialNumber != null)
				{
					string strRevocationDate = strOut.Substring(nStart + "Revocation Date:".Length, nEnd2 - nStart - "Revocation Date:".Length).Trim();

					try
					{
						// The en-US culture makes English month names parse whatever the system
						// culture is. AssumeUniversal reads the text as UTC.
						IFormatProvider oProvider = new CultureInfo("en-US", false);
						string [] strFormats = {"MMM d HH\\:mm\\:ss yyyy GMT"};
						DateTime oRT = DateTime.ParseExact(strRevocationDate, strFormats,
							oProvider, DateTimeStyles.AssumeUniversal);
						// A serial already in the table makes Add throw, and the catch drops the
						// repeat. An unparsable date is dropped the same way.
						oRet.Add(strSerialNumber, oRT);
					}
					catch(Exception)
					{}

					strSerialNumber = null;
				}
				else
					strSerialNumber = null;


				nCurrent = nEnd2 + 1;
			}

			return oRet;
		}

		#endregion
	}
}
