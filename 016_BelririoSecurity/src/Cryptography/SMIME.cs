/*
 * Signs, verifies, encrypts and decrypts S/MIME messages by running the openssl command-line
 * tool's smime command once or more per operation and reading its output, exit code and standard
 * error. Public overloads take a PKCS12 object, an e-mail address or an X509Certificate and reduce
 * it to a certificate path, a key path and a password for one private worker per data type. Each
 * operation has a string form and a byte-array form. Paths are built from OpenSSL.STORED_CERTS_DIR
 * and STORED_KEYS_DIR plus the certificate's strCertificateID. Failures are logged and mapped to
 * exceptions from the number that OpenSSL.ParseForErrorNumber finds in standard error.
 */
namespace Belririo.Security.Cryptography
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Runtime.Remoting.Lifetime;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;
	using Belririo.Logger;

	/// <summary>
	/// Derives from MarshalByRefObject, so remoting callers use an instance by reference and its
	/// lifetime is governed by the lease set up in InitializeLifetimeService at the end of the
	/// class.
	/// </summary>
	public class SMIME :
		MarshalByRefObject
	{
		/// <summary>
		/// Passed to every single-certificate e-mail lookup here (signing, encryption and
		/// EncryptCertificatesTest). The decryption e-mail overloads call GetCertificatesForEmail
		/// instead and do not use it.
		/// </summary>
		public SelectingCertificate MultipleCertsSolving;

		/// <summary>
		/// Quotes a value for a Windows-style command line where the caller wraps it in double
		/// quotes.
		/// </summary>
		private static string EscapeArgument(string strValue)
		{
			// Null is returned unchanged, so the caller's concatenation puts nothing between the
			// quotes.
			if (strValue == null)
				return strValue;
			// Doubles any run of backslashes in front of a quote and escapes the quote itself. For
			// example a\"b becomes a\\\"b, which the command-line parser reads back as a\"b.
			strValue = Regex.Replace(strValue, "(\\\\*)\"", "$1$1\\\"");
			// Doubles trailing backslashes so they cannot escape the closing quote the caller
			// appends. For example C:\keys\ becomes C:\keys\\, which is read back as C:\keys\.
			return Regex.Replace(strValue, "(\\\\+)$", "$1$1");
		}

		public string SignMessage(
			PKCS12 oPKCS12,
			string strMessage)
		{
			// A PKCS12 that has not been unlocked is rejected before any file or process is
			// touched.
			if (!oPKCS12.IsAuthenticated)
				throw new InvalidPasswordException(Operation.PKCS12);
			return SignMessage(oPKCS12.CertificateFileName, oPKCS12.KeyFileName, oPKCS12.Password, strMessage);
		}


		public string SignMessage(
			string strEmail,
			string strKeyPassword,
			string strMessage)
		{
			// The third argument here is true; the encryption lookups pass false.
			return SignMessage(X509Certificate.GetCertificateForEmail(strEmail, MultipleCertsSolving, true), strKeyPassword, strMessage);
		}

		public string SignMessage(
			X509Certificate oCert,
			string strKeyPassword,
			string strMessage)
		{
			return SignMessage(
					OpenSSL.STORED_CERTS_DIR + Path.DirectorySeparatorChar + oCert.strCertificateID,
					OpenSSL.STORED_KEYS_DIR + Path.DirectorySeparatorChar + oCert.strCertificateID,
					strKeyPassword,
					strMessage);
		}

		private string SignMessage(
			string strCertFile,
			string strKeyFile,
			string strKeyPassword,
			string strMessage)
		{
			// Collapses CRLF to LF first, then expands every LF to CRLF. Mixed input such as
			// "a\r\nb\nc" ends as "a\r\nb\r\nc" and never gains "\r\r\n".
			strMessage = strMessage.Replace("\r\n","\n");
			strMessage = strMessage.Replace("\n", "\r\n");

			string strChain = "";
			
			StreamReader oReader;
			try
			{
				// Only a missing file is turned into CertificateNotFoundException; other I/O
				// errors propagate as they are.
				oReader = File.OpenText(strCertFile);
			}
			catch (FileNotFoundException)
			{
				throw new CertificateNotFoundException(Operation.Sign, strCertFile);
			}
			string strCert = oReader.ReadToEnd();
			oReader.Close();
			// Drops the first and last line of the certificate file. For "H\nAAA\nBBB\nF\n",
			// searching back from Length-2 skips the final newline and lands on the one before F,
			// so iLastNL is the index of F. The substring then keeps "AAA\nBBB\n".
			int iFirstNL = strCert.IndexOf('\n');
			int iLastNL = strCert.LastIndexOf('\n', strCert.Length-2) + 1;
			strCert = strCert.Substring(iFirstNL+1, iLastNL-iFirstNL-1);
			X509Certificate oCert = X509Certificate.GetFromSource(strCert);
			// Every issuer returned by GetIssuersChain adds one -certfile argument naming its
			// stored file, so openssl is given the issuers along with the signer. A null chain
			// adds nothing.
			X509CertificateCollection oChain = oCert.GetIssuersChain();
			if (oChain != null)
			{
				foreach (X509Certificate oCertificate in oChain)
				{
					strChain +=
						" -certfile \"" +
						OpenSSL.STORED_CERTS_DIR +
						Path.DirectorySeparatorChar +
						oCertificate.strCertificateID + "\"";
				}
			}

			// Thread hash plus a fresh GUID keeps concurrent callers from sharing a temporary file
			// name.
			string strTmpMessageFile = Path.GetTempPath() + Thread.CurrentThread.GetHashCode().ToString() + Guid.NewGuid().ToString("N") + ".msg";
			StreamWriter oWriter = File.CreateText(strTmpMessageFile);
			oWriter.Write(strMessage);
			oWriter.Close();

			// -passin env:KEY_PASSWORD makes openssl read the key password from that environment
			// variable; the password itself is handed to StartOpenSSL as its second argument. The
			// message is read from the temporary file, so standard input carries nothing.
			Process osslProcess = OpenSSL.StartOpenSSL(
				"smime -sign -inkey \"" + EscapeArgument(strKeyFile) + "\" -signer \"" + EscapeArgument(strCertFile) + 
				"\"" + strChain + " -passin env:KEY_PASSWORD" +
				" -in \"" + strTmpMessageFile + "\"", strKeyPassword
				);
			// Standard input is closed at once because the data goes through -in; openssl gets
			// end-of-input straight away.
			osslProcess.StandardInput.Flush();
			osslProcess.StandardInput.Close();

			// The signed MIME text comes from standard output. Both streams are read to the end
			// before waiting for exit, and the exit code is captured before Dispose.
			string strData = osslProcess.StandardOutput.ReadToEnd();
			string strError = osslProcess.StandardError.ReadToEnd();
			osslProcess.WaitForExit();
			int iExitCode = osslProcess.ExitCode;
			osslProcess.Dispose();
			// The temporary message is deleted before the exit code is examined, so it is removed
			// whether signing succeeded or failed.
			File.Delete(strTmpMessageFile);


			if (iExitCode == 0)
			{
				// The same LF-to-CRLF normalisation as on input, applied to openssl's output.
				strData = strData.Replace("\r\n","\n");
				strData = strData.Replace("\n", "\r\n");
				return strData;
			}
			else
			{
				// The number parsed from stderr selects the exception: 277 gives
				// InvalidPasswordException, 245 gives PrivateKeyNotFoundException, and anything
				// else gives StorageException carrying the raw stderr text.
				int iErrorNumber = OpenSSL.ParseForErrorNumber(strError);
				Logger.LogMessage(LogLevel.ERROR, "SMIME: SignMessage ("+iExitCode+","+iErrorNumber+")");
				Logger.LogMessage(LogLevel.ERROR, "SMIME: Stderr: "+strError);
				switch (iErrorNumber)
				{
					case 277:
						Logger.LogMessage(LogLevel.INFORMATION, "SMIME: The signing process failed for an invalid password");
						throw new InvalidPasswordException(Operation.Sign, strKeyPassword);
					case 245:
						Logger.LogMessage(LogLevel.INFORMATION, "SMIME: In PKCS12 file can't be found a private key");
						throw new PrivateKeyNotFoundException();
					default:
						throw new StorageException(strError);
				}
			}
		}

		public byte[] SignMessage(
			PKCS12 PKCS12,
			byte[] Message)
		{
			// Locks the PKCS12 so that the authentication check and the reads of its file names
			// and password happen together for any other code locking the same object.
			lock (PKCS12)
			{
				if (!PKCS12.IsAuthenticated)
					throw new InvalidPasswordException(Operation.PKCS12);
				return SignMessage(PKCS12.CertificateFileName, PKCS12.KeyFileName, PKCS12.Password, Message);
			}
		}

		public byte[] SignMessage(
			string Email,
			string KeyPassword,
			byte[] Message)
		{
			return SignMessage(X509Certificate.GetCertificateForEmail(Email, MultipleCertsSolving, true), KeyPassword, Message);
		}

		public byte[] SignMessage(
			X509Certificate Cert,
			string KeyPassword,
			byte[] Message)
		{
			return SignMessage(
					OpenSSL.STORED_CERTS_DIR + Path.DirectorySeparatorChar + Cert.strCertificateID,
					OpenSSL.STORED_KEYS_DIR + Path.DirectorySeparatorChar + Cert.strCertificateID,
					KeyPassword,
					Message);
		}

		/// <summary>
		/// Works like the string worker but never decodes the message as text. The input goes in
		/// from a temporary file and the signed result comes back through an -out temporary file
		/// instead of standard output.
		/// </summary>
		private byte[] SignMessage(
			string CertFile,
			string KeyFile,
			string KeyPassword,
			byte[] Message)
		{
			string strChain = "";

			StreamReader Reader;
			try
			{
				Reader = File.OpenText(CertFile);
			}
			catch (FileNotFoundException)
			{
				throw new CertificateNotFoundException(Operation.Sign, CertFile);
			}
			string strCert = Reader.ReadToEnd();
			Reader.Close();
			int iFirstNL = strCert.IndexOf('\n');
			int iLastNL = strCert.LastIndexOf('\n', strCert.Length-2) + 1;
			strCert = strCert.Substring(iFirstNL+1, iLastNL-iFirstNL-1);
			X509Certificate oCert = X509Certificate.GetFromSource(strCert);
			X509CertificateCollection oChain = oCert.GetIssuersChain();
			if (oChain != null)
			{
				foreach (X509Certificate Certificate in oChain)
				{
					strChain +=
						" -certfile \"" +
						OpenSSL.STORED_CERTS_DIR +
						Path.DirectorySeparatorChar +
						Certificate.strCertificateID + "\"";
				}
			}


			// Process id plus a fresh GUID for each of the two files, so the input and output
			// names differ and concurrent calls do not collide.
			string strTmpMessageFile = Path.GetTempPath() + Process.GetCurrentProcess().Id.ToString() + Guid.NewGuid().ToString("N") + ".msg";
			string strTmpOutFile = Path.GetTempPath() + Process.GetCurrentProcess().Id.ToString() + Guid.NewGuid().ToString("N") + ".out";

			FileStream oTmpMessageFileStream = File.Create(strTmpMessageFile);
			oTmpMessageFileStream.Write(Message, 0, Message.Length);
			oTmpMessageFileStream.Close();


			Process osslProcess = OpenSSL.StartOpenSSL(
				"smime -sign -inkey \"" + EscapeArgument(KeyFile) + "\" -signer \"" + EscapeArgument(CertFile) +
				"\"" + strChain + " -passin env:KEY_PASSWORD" +
				" -in \"" + strTmpMessageFile + "\" -out \"" + strTmpOutFile + "\"", KeyPassword);

			osslProcess.StandardInput.Flush();
			osslProcess.StandardInput.Close();

			string strData = osslProcess.StandardOutput.ReadToEnd();
 			string strError = osslProcess.StandardError.ReadToEnd();

			osslProcess.WaitForExit();

			int iExitCode = osslProcess.ExitCode;
			byte[] arrSigned = null;
			// The output file is read only when openssl exited with 0; a single Read of its full
			// length fills arrSigned.
			if (iExitCode == 0)
			{
				FileStream oTempOutFileStream = File.OpenRead(strTmpOutFile);
				arrSigned = new byte[oTempOutFileStream.Length];
				oTempOutFileStream.Read(arrSigned, 0, arrSigned.Length);
				oTempOutFileStream.Close();
			}
			

			// Both temporary files are deleted before the result is returned or an exception is
			// thrown.
			osslProcess.Dispose();
			File.Delete(strTmpMessageFile);
			File.Delete(strTmpOutFile);

			if (iExitCode == 0)
			{
				// openssl ends its own lines with LF only outside Windows; mail needs CRLF, as in
				// the string form above.
				return Belririo.Convert.String2ByteArray(Belririo.Convert.ByteArray2String(arrSigned).Replace("\r\n","\n").Replace("\n", "\r\n"));
			}
			else
			{
				int iErrorNumber = OpenSSL.ParseForErrorNumber(strError);
				Logger.LogMessage(LogLevel.ERROR, "SMIME: SignMessage ("+iExitCode+","+iErrorNumber+")");
				Logger.LogMessage(LogLevel.ERROR, "SMIME: Stderr: "+strError);
				switch (iErrorNumber)
				{
					case 277:
						Logger.LogMessage(LogLevel.INFORMATION, "SMIME: The signing process failed for an invalid password");
						throw new InvalidPasswordException(Operation.Sign, KeyPassword);
					case 245:
						Logger.LogMessage(LogLevel.INFORMATION, "SMIME: In PKCS12 file can't be found a private key");
						throw new PrivateKeyNotFoundException();
					default:
						throw new StorageException(strError);
				}
			}
		}

		public SignState VerifyMessage(
			string strMimeMessage,
			ref string strSignedData)
		{
			// Checks the certificates as of the current time rather than a supplied received time.
			return VerifyMessage(strMimeMessage, DateTime.Now, ref strSignedData);
		}

		public X509Certificate GetCertificateOfSign(
			string strMimeMessage)
		{
			// smime -pk7out takes the MIME message on standard input and writes out the PKCS#7
			// structure it carries. A non-zero exit is treated as a message without usable
			// certificates.
			Process osslProcess = OpenSSL.StartOpenSSL("smime -pk7out");
			osslProcess.StandardInput.Write(strMimeMessage);
			osslProcess.StandardInput.Close();
			string strPKCS7 = osslProcess.StandardOutput.ReadToEnd();
			string strError = osslProcess.StandardError.ReadToEnd();
			osslProcess.WaitForExit();
			int iExitCode = osslProcess.ExitCode;
			osslProcess.Dispose();

			if (iExitCode != 0)
			{
				Logger.LogMessage(LogLevel.ERROR, "SMIME: The sign contains no certificates");
				throw new StorageException(strError);
			}
			else
			{
				PKCS7 oPKCS7 = new PKCS7(strPKCS7);
				// GetAndStoreCertificates returns the embedded certificates; its name says it also
				// stores them.
				X509CertificateCollection oCollection = oPKCS7.GetAndStoreCertificates();
						
				X509Certificate oSignCertificate = null;
				// Picks among certificates not flagged bTrusted. The first such certificate is
				// taken, and a later one replaces it only when its name contains "@". The result
				// is therefore the last untrusted certificate with "@" in its name, else the first
				// untrusted one, else null. For [intermediate, alice@…] the second is returned.
				foreach (X509Certificate oCert in oCollection)
				{
					if (!oCert.bTrusted)
					{
						if (oSignCertificate == null || oCert.GetName().IndexOf("@") > -1)
						{
							oSignCertificate = oCert;
						}
					}
				}
				return oSignCertificate;
			}
		}

		public SignState VerifyMessage(
			string strMimeMessage,
			DateTime dRecieved,
			ref string strSignedData)
		{
			// Starts as OK and is lowered by any embedded certificate that fails its own check; it
			// decides whether the full verify at the end is run at all.
			SignState iLegal = SignState.OK;
			
			Process osslProcess = OpenSSL.StartOpenSSL("smime -pk7out");
			osslProcess.StandardInput.Write(strMimeMessage);
			osslProcess.StandardInput.Close();
			string strPKCS7 = osslProcess.StandardOutput.ReadToEnd();
			string strError = osslProcess.StandardError.ReadToEnd();
			osslProcess.WaitForExit();
			int iExitCode = osslProcess.ExitCode;
			osslProcess.Dispose();

			if (iExitCode != 0)
			{
				Logger.LogMessage(LogLevel.ERROR, "SMIME: VerifyMessage ("+iExitCode+")");
				Logger.LogMessage(LogLevel.ERROR, "SMIME: Stderr: "+strError);
				throw new StorageException(strError);
			}
			else
			{
				PKCS7 oPKCS7 = new PKCS7(strPKCS7);
				X509CertificateCollection oCollection = oPKCS7.GetAndStoreCertificates();
						
				CertificateState state;
				// Each certificate is checked as of dRecieved. A later failure overwrites an
				// earlier one, so the last failing certificate decides between NotTrustedCA and
				// CertificateNotValid.
				foreach (X509Certificate oCert in oCollection)
				{
					if ((state = oCert.VerifyCertificate(dRecieved)) != CertificateState.OK)
					{
						Logger.LogMessage(LogLevel.INFORMATION, "SMIME: The sign is no valid for invalid certificate ("+state+")");
						switch (state)
						{
							case CertificateState.SignedByNotTrusted:
								iLegal = SignState.NotTrustedCA;
								break;
							default:
								iLegal = SignState.CertificateNotValid;
								break;
						}
					}
				}


				// -noverify -verify skips chain checking and only extracts the signed content,
				// which is stored into the ref parameter. The caller therefore gets the content
				// even when a non-OK state is returned below.
				osslProcess = OpenSSL.StartOpenSSL(
							"smime -noverify -verify -CApath \"" +
							OpenSSL.TRUSTED_CERTS_DIR + "\""
							);
				osslProcess.StandardInput.Write(strMimeMessage);
				osslProcess.StandardInput.Close();
				strSignedData = osslProcess.StandardOutput.ReadToEnd();
				osslProcess.WaitForExit();
				osslProcess.Dispose();
				// Empty output here means openssl found no signed content, and the input is
				// rejected as an argument error rather than returned as a state.
				if (strSignedData == null || strSignedData.Length == 0)
				{
					Logger.LogMessage(LogLevel.INFORMATION, "SMIME: This messages is not signed message.");
					throw new ArgumentException("Argument (SMIME message) is not a signed message.");
				}
				
				// A certificate failure found above is returned without running the full signature
				// verification.
				if (iLegal != SignState.OK)
					return iLegal;

				// Full verification against the trusted CA directory; only the exit code and
				// stderr are used, and the output is not.
				osslProcess = OpenSSL.StartOpenSSL(
							"smime -verify -CApath \"" +
							OpenSSL.TRUSTED_CERTS_DIR + "\""
							);
				osslProcess.StandardInput.Write(strMimeMessage);
				osslProcess.StandardInput.Close();
				string strOutput = osslProcess.StandardOutput.ReadToEnd();
				strError = osslProcess.StandardError.ReadToEnd();
				osslProcess.WaitForExit();
				iExitCode = osslProcess.ExitCode;
				osslProcess.Dispose();

				// A positive exit code is replaced by the error number parsed from stderr, while 0
				// stays 0. So 213 and 808 are matched against parsed numbers, not raw exit codes.
				if (iExitCode>0)
					iExitCode =OpenSSL.ParseForErrorNumber(strError);
				switch (iExitCode)
				{
					case 0:
						return SignState.OK;
					case 213:
						return SignState.NotTrustedCA;
					case 808:
						return SignState.WrongSign;
					default:
						Logger.LogMessage(LogLevel.ERROR, "SMIME: VerifyMessage 2 ("+iExitCode+")");
						Logger.LogMessage(LogLevel.ERROR, "SMIME: Stderr: "+strError);
						throw new StorageException(strError);
				}
			}
		}

		public SignState VerifyMessage(
			byte[] MimeMessage,
			ref byte[] SignedData)
		{
			return VerifyMessage(MimeMessage, DateTime.Now, ref SignedData);
		}

		public X509Certificate GetCertificateOfSign(
			byte[] MimeMessage)
		{
			Process osslProcess = OpenSSL.StartOpenSSL("smime -pk7out");
			// Bytes are written to the underlying stream so that no text encoding is applied to
			// the message.
			osslProcess.StandardInput.BaseStream.Write(MimeMessage,0,MimeMessage.Length);
			osslProcess.StandardInput.Close();
			string strPKCS7 = osslProcess.StandardOutput.ReadToEnd();
			string strError = osslProcess.StandardError.ReadToEnd();
			osslProcess.WaitForExit();
			int iExitCode = osslProcess.ExitCode;
			osslProcess.Dispose();

			if (iExitCode != 0)
			{
				Logger.LogMessage(LogLevel.ERROR, "SMIME: The sign contains no certificates");
				throw new StorageException(strError);
			}
			else
			{
				PKCS7 oPKCS7 = new PKCS7(strPKCS7);
				X509CertificateCollection oCollection = oPKCS7.GetAndStoreCertificates();
						
				X509Certificate oSignCertificate = null;
				foreach (X509Certificate oCert in oCollection)
				{
					if (!oCert.bTrusted)
					{
						if (oSignCertificate == null || oCert.GetName().IndexOf("@") > -1)
						{
							oSignCertificate = oCert;
						}
					}
				}
				return oSignCertificate;
			}
		}

		/// <summary>
		/// Same three-step verification as the string form, except the extraction step uses -in and
		/// -out temporary files so the signed content comes back as raw bytes.
		/// </summary>
		private SignState VerifyMessage(
			byte[] MimeMessage,
			DateTime dRecieved,
			ref byte[] SignedData)
		{
			SignState iLegal = SignState.OK;
			
			Process osslProcess = OpenSSL.StartOpenSSL("smime -pk7out");
			osslProcess.StandardInput.BaseStream.Write(MimeMessage,0,MimeMessage.Length);
			osslProcess.StandardInput.Close();
			string strPKCS7 = osslProcess.StandardOutput.ReadToEnd();
			string strError = osslProcess.StandardError.ReadToEnd();
			osslProcess.WaitForExit();
			int iExitCode = osslProcess.ExitCode;
			osslProcess.Dispose();

			if (iExitCode != 0)
			{
				Logger.LogMessage(LogLevel.ERROR, "SMIME: VerifyMessage ("+iExitCode+")");
				Logger.LogMessage(LogLevel.ERROR, "SMIME: Stderr: "+strError);
				throw new StorageException(strError);
			}
			else
			{
				PKCS7 oPKCS7 = new PKCS7(strPKCS7);
				X509CertificateCollection oCollection = oPKCS7.GetAndStoreCertificates();
						
				CertificateState state;
				foreach (X509Certificate oCert in oCollection)
				{
					if ((state = oCert.VerifyCertificate(dRecieved)) != CertificateState.OK)
					{
						Logger.LogMessage(LogLevel.INFORMATION, "SMIME: The sign is no valid for invalid certificate ("+state+")");
						switch (state)
						{
							case CertificateState.SignedByNotTrusted:
								iLegal = SignState.NotTrustedCA;
								break;
							default:
								iLegal = SignState.CertificateNotValid;
								break;
						}
					}
				}


				// Separate GUIDs give the input and output files different names within this
				// process's temporary files.
				string strTmpOutFile = Path.GetTempPath() + Process.GetCurrentProcess().Id.ToString() + Guid.NewGuid().ToString("N") + ".out";
				string strTmpInFile = Path.GetTempPath() + Process.GetCurrentProcess().Id.ToString() + Guid.NewGuid().ToString("N") + ".in";
				FileStream oTmpInFile = File.Create(strTmpInFile);
				oTmpInFile.Write(MimeMessage, 0, MimeMessage.Length);
				oTmpInFile.Close();

				// This run uses only files, so no standard input is written; the output file is
				// opened only after WaitForExit returns.
				osslProcess = OpenSSL.StartOpenSSL(
							"smime -noverify -verify -CApath \"" +
							OpenSSL.TRUSTED_CERTS_DIR + "\" -in \"" +
							strTmpInFile + "\" -out \"" + strTmpOutFile+ "\""
							);
				osslProcess.WaitForExit();
				FileStream oTempOutFileStream = File.OpenRead(strTmpOutFile);
				SignedData = new byte[oTempOutFileStream.Length];
				oTempOutFileStream.Read(SignedData, 0, SignedData.Length);
				oTempOutFileStream.Close();
				// Temporary files are removed before the emptiness check, so they are gone even
				// when the ArgumentException follows.
				File.Delete(strTmpInFile);
				File.Delete(strTmpOutFile);

				if (SignedData == null || SignedData.Length == 0)
				{
					Logger.LogMessage(LogLevel.INFORMATION, "SMIME: This messages is not signed message.");
					throw new ArgumentException("Argument (SMIME message) is not a signed message.");
				}

				osslProcess.Dispose();
				if (iLegal != SignState.OK)
					return iLegal;

				osslProcess = OpenSSL.StartOpenSSL(
							"smime -verify -CApath \"" +
							OpenSSL.TRUSTED_CERTS_DIR + "\""
							);
				osslProcess.StandardInput.BaseStream.Write(MimeMessage, 0, MimeMessage.Length);
				osslProcess.StandardInput.Close();
				string strOutput = osslProcess.StandardOutput.ReadToEnd();
				strError = osslProcess.StandardError.ReadToEnd();
				osslProcess.WaitForExit();
				iExitCode = osslProcess.ExitCode;
				osslProcess.Dispose();

				// As in the string form, a positive exit code is swapped for the parsed error
				// number before the switch.
				if (iExitCode>0)
					iExitCode =OpenSSL.ParseForErrorNumber(strError);
				switch (iExitCode)
				{
					case 0:
						return SignState.OK;
					case 213:
						return SignState.NotTrustedCA;
					case 808:
						return SignState.WrongSign;
					default:
						Logger.LogMessage(LogLevel.ERROR, "SMIME: VerifyMessage 2 ("+iExitCode+")");
						Logger.LogMessage(LogLevel.ERROR, "SMIME: Stderr: "+strError);
						throw new StorageException(strError);
				}
			}
		}

		public string EncryptMessage(
			string strEmail,
			string strMessage)
		{
			return EncryptMessage(X509Certificate.GetCertificateForEmail(strEmail, MultipleCertsSolving, false), strMessage);
		}

		public string EncryptMessage(
			X509Certificate oCert,
			string strMessage)
		{
			// The stored certificate file of the recipient is the single recipient argument, and
			// the plaintext goes in on standard input. Standard output is returned as the
			// encrypted MIME text without line-ending changes.
			Process osslProcess = OpenSSL.StartOpenSSL("smime -encrypt \"" +
				OpenSSL.STORED_CERTS_DIR + Path.DirectorySeparatorChar +
				oCert.strCertificateID + "\"");
			
			osslProcess.StandardInput.Write(strMessage);
			osslProcess.StandardInput.Close();

			string strData = osslProcess.StandardOutput.ReadToEnd();
			string strError = osslProcess.StandardError.ReadToEnd();

			osslProcess.WaitForExit();
			int iExitCode = osslProcess.ExitCode;
			osslProcess.Dispose();

			if (iExitCode == 0)
			{
				return strData;
			}
			else
			{
				Logger.LogMessage(LogLevel.ERROR, "SMIME: EncryptMessage ("+iExitCode+")");
				Logger.LogMessage(LogLevel.ERROR, "SMIME: Stderr: "+strError);
				throw new StorageException(strError);
			}
		}

		/// <summary>
		/// Runs the four-argument lookup for each address and discards the result. Its only outcome
		/// is any exception a lookup raises, which ends the loop at that address.
		/// </summary>
		public void EncryptCertificatesTest(System.Collections.Specialized.StringCollection oEmails)
		{
			foreach (string strEmail in oEmails)
			{
				X509Certificate.GetCertificateForEmail(strEmail, MultipleCertsSolving, false, false);
			}
		}

		public byte[] EncryptMessage(
			string Email,
			byte[] Message)
		{
			return EncryptMessage(X509Certificate.GetCertificateForEmail(Email, MultipleCertsSolving, false), Message);
		}

		public byte[] EncryptMessage(
			X509Certificate Cert,
			byte[] Message)
		{
			// Store is called before openssl is given the path under STORED_CERTS_DIR built from
			// the same strCertificateID.
			Cert.Store();

			Process osslProcess = OpenSSL.StartOpenSSL("smime -encrypt \"" +
				OpenSSL.STORED_CERTS_DIR + Path.DirectorySeparatorChar +
				Cert.strCertificateID + "\"");
			
			osslProcess.StandardInput.BaseStream.Write(Message, 0, Message.Length);
			osslProcess.StandardInput.Close();

			// Output is read as text, converted to CRLF line endings and then encoded back to
			// bytes with the encoding the output reader used.
			string strData = osslProcess.StandardOutput.ReadToEnd().Replace("\r\n","\n").Replace("\n", "\r\n");
			byte[] arrData = osslProcess.StandardOutput.CurrentEncoding.GetBytes(strData);
			string strError = osslProcess.StandardError.ReadToEnd();

			osslProcess.WaitForExit();
			int iExitCode = osslProcess.ExitCode;
			osslProcess.Dispose();

			if (iExitCode == 0)
			{
				return arrData;
			}
			else
			{
				Logger.LogMessage(LogLevel.ERROR, "SMIME: EncryptMessage ("+iExitCode+")");
				Logger.LogMessage(LogLevel.ERROR, "SMIME: Stderr: "+strError);
				throw new StorageException(strError);
			}
		}

		public string DecryptMessage(
			PKCS12 oPKCS12,
			string strMessage)
		{
			if (!oPKCS12.IsAuthenticated)
				throw new InvalidPasswordException(Operation.PKCS12);
			return DecryptMessage(oPKCS12.CertificateFileName, oPKCS12.KeyFileName, oPKCS12.Password, strMessage);
		}


		public string DecryptMessage(
			string strEmail,
			string strKeyPassword,
			string strMessage)
		{
			// Keeps only certificates that have a private key and pass VerifyCertificate; the
			// first survivor, in collection order, is used. If none survive,
			// CertificateNotFoundException is raised for the address.
			X509CertificateCollection oColl = X509Certificate.GetCertificatesForEmail(strEmail);
			X509CertificateCollection oColl2 = new X509CertificateCollection();

			foreach (X509Certificate oCert in oColl)
			{
				if (oCert.HasPrivateKey() && oCert.VerifyCertificate() == CertificateState.OK)
					oColl2.Add(oCert);
			}

			if (oColl2.Count == 0)
				throw new CertificateNotFoundException(Operation.ForEmailFinding, strEmail);

			return DecryptMessage(oColl2[0], strKeyPassword, strMessage);
		}

		public string DecryptMessage(
			X509Certificate oCert,
			string strKeyPassword,
			string strMessage)
		{
			return DecryptMessage(
					OpenSSL.STORED_CERTS_DIR + Path.DirectorySeparatorChar + oCert.strCertificateID,
					OpenSSL.STORED_KEYS_DIR + Path.DirectorySeparatorChar + oCert.strCertificateID,
					strKeyPassword,
					strMessage);
		}

		public string DecryptMessage(
			string strCertFile,
			string strKeyFile,
			string strKeyPassword,
			string strMessage)
		{
			// -recip names the recipient certificate and -inkey its key. The password is passed
			// through the KEY_PASSWORD environment variable as in signing, and the ciphertext goes
			// in on standard input.
			Process osslProcess = OpenSSL.StartOpenSSL(
				"smime -decrypt -recip \"" + EscapeArgument(strCertFile) +
				"\" -inkey \"" + EscapeArgument(strKeyFile) +
				"\" -passin env:KEY_PASSWORD", strKeyPassword);
			
			osslProcess.StandardInput.Write(strMessage);
			osslProcess.StandardInput.Close();

			string strData = osslProcess.StandardOutput.ReadToEnd();
			string strError = osslProcess.StandardError.ReadToEnd();
			osslProcess.WaitForExit();
			int iExitCode = osslProcess.ExitCode;
			osslProcess.Dispose();

			if (iExitCode == 0)
			{
				return strData;
			}
			else
			{
				int iErrorNumber = OpenSSL.ParseForErrorNumber(strError);
				Logger.LogMessage(LogLevel.ERROR, "SMIME: DecryptMessage("+iExitCode+","+iErrorNumber+")");
				Logger.LogMessage(LogLevel.ERROR, "SMIME: Stderr: "+strError);
				// Besides the password (277) and missing-key (245) cases shared with signing, 411
				// is mapped to PrivateKeyMismatchException.
				switch (iErrorNumber)
				{
					case 277:
						throw new InvalidPasswordException(Operation.Decrypt, strKeyPassword);
					case 245:
						throw new PrivateKeyNotFoundException();
					case 411:
						throw new PrivateKeyMismatchException();
					default:
						throw new StorageException(strError);
				}
			}
		}

		public byte[] DecryptMessage(
			PKCS12 PKCS12,
			byte[] Message)
		{
			if (!PKCS12.IsAuthenticated)
				throw new InvalidPasswordException(Operation.PKCS12);
			return DecryptMessage(PKCS12.CertificateFileName, PKCS12.KeyFileName, PKCS12.Password, Message);
		}


		public byte[] DecryptMessage(
			string Email,
			string KeyPassword,
			byte[] Message)
		{
			// Same filter as the string form: a private key is required and the certificate must
			// verify; the first match is used.
			X509CertificateCollection oColl = X509Certificate.GetCertificatesForEmail(Email);
			X509CertificateCollection oColl2 = new X509CertificateCollection();

			foreach (X509Certificate oCert in oColl)
			{
				if (oCert.HasPrivateKey() && oCert.VerifyCertificate() == CertificateState.OK)
					oColl2.Add(oCert);
			}

			if (oColl2.Count == 0)
				throw new CertificateNotFoundException(Operation.ForEmailFinding, Email);

			return DecryptMessage(oColl2[0], KeyPassword, Message);
		}

		public byte[] DecryptMessage(
			X509Certificate Cert,
			string KeyPassword,
			byte[] Message)
		{
			return DecryptMessage(
					OpenSSL.STORED_CERTS_DIR + Path.DirectorySeparatorChar + Cert.strCertificateID,
					OpenSSL.STORED_KEYS_DIR + Path.DirectorySeparatorChar + Cert.strCertificateID,
					KeyPassword,
					Message);
		}

		public byte[] DecryptMessage(
			string CertFile,
			string KeyFile,
			string KeyPassword,
			byte[] Message)
		{
			Process osslProcess = OpenSSL.StartOpenSSL(
				"smime -decrypt -recip \"" + EscapeArgument(CertFile) +
				"\" -inkey \"" + EscapeArgument(KeyFile) +
				"\" -passin env:KEY_PASSWORD", KeyPassword);
			
			osslProcess.StandardInput.BaseStream.Write(Message,0,Message.Length);
			osslProcess.StandardInput.Close();

			// The decrypted output is read as text and turned back into bytes with the output
			// reader's encoding, so the bytes returned depend on that encoding.
			byte[] arrData = osslProcess.StandardOutput.CurrentEncoding.GetBytes(osslProcess.StandardOutput.ReadToEnd());
 			string strError = osslProcess.StandardError.ReadToEnd();
			osslProcess.WaitForExit();
			int iExitCode = osslProcess.ExitCode;
			osslProcess.Dispose();

			if (iExitCode == 0)
			{
				return arrData;
			}
			else
			{
				int iErrorNumber = OpenSSL.ParseForErrorNumber(strError);
				Logger.LogMessage(LogLevel.ERROR, "SMIME: DecryptMessage("+iExitCode+","+iErrorNumber+")");
				Logger.LogMessage(LogLevel.ERROR, "SMIME: Stderr: "+strError);
				switch (iErrorNumber)
				{
					case 277:
						throw new InvalidPasswordException(Operation.Decrypt, KeyPassword);
					case 245:
						throw new PrivateKeyNotFoundException();
					case 411:
						throw new PrivateKeyMismatchException();
					default:
						throw new StorageException(strError);
				}
			}
		}

		/// <summary>
		/// Метод, който се застъпва за това даден обект да не бъде разрушен след 5 мин.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// The settings apply only while the lease is still in its Initial state. The object
			// then lives 100 minutes at first, each call renews it to at least 200 seconds
			// remaining, and sponsors get 200 minutes to answer.
			ILease oLease = (ILease)base.InitializeLifetimeService();
			if (oLease.CurrentState == LeaseState.Initial)
			{
				oLease.InitialLeaseTime = TimeSpan.FromMinutes(100);
				oLease.SponsorshipTimeout = TimeSpan.FromMinutes(200);
				oLease.RenewOnCallTime = TimeSpan.FromSeconds(200);
			}
			return oLease;
		}
	}
}
