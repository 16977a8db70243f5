/*
 * Tests S/MIME handling of list posts, using the openssl command line both to build a small
 * certificate set and to sign, encrypt, decrypt and verify mails. Setup runs once through the
 * static field initializer. It points the engine's OpenSSL directories into the engine folder,
 * makes a CA and certificates for the server and for ann, exports the server's key to
 * SigningKey.pfx and sets the server to always sign and encrypt. Each test makes a list with its
 * own signing, encrypting and author-authentication modes and drops a mail into pickup. Open then
 * waits for ann's mail, decrypts it with her key and verifies the server's signature.
 */
using System;
using System.Diagnostics;
using System.IO;
using Belririo.AML.Engine;
using Belririo.Security.Cryptography;
using Microsoft.Win32;
using Tests.Shared;
using Xunit;

namespace SMIME.Tests
{
	public class SMIMETests
	{
		/// <summary>
		/// Setup reads EngineRun.Folder first, so the engine is started before any S/MIME settings
		/// are made.
		/// </summary>
		static readonly string s_strDir = Setup();

		// A trusted CA signs the server's SigningKey.pfx (its password in the AML registry key) and
		// the member ann's certificate, which goes into the certificate storage. The server signs
		// and encrypts its reports.
		static string Setup()
		{
			// The path ends in a separator, so subfolder names can be appended directly.
			string strDir = EngineRun.Folder + "SecureMail" + Path.DirectorySeparatorChar;
			foreach (string strSub in new[] { "trusted", "stored", "keys", "CRLs" })
				Directory.CreateDirectory(strDir + strSub);
			OpenSSL.OPENSSL_EXE = "openssl";
			OpenSSL.TRUSTED_CERTS_DIR = strDir + "trusted";
			OpenSSL.STORED_CERTS_DIR = strDir + "stored";
			OpenSSL.STORED_KEYS_DIR = strDir + "keys";
			OpenSSL.STORED_CRLS_DIR = strDir + "CRLs";
			// A self-signed CA with an unencrypted key (-nodes), valid for nine days; files land
			// in the working directory strDir.
			Run(strDir, "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 9 -subj /CN=CA");
			foreach (string strWho in new[] { "lists@server.test", "ann@smime.test" })
			{
				// Each pass overwrites the same x.csr, and the emailAddress field carries the mail
				// address into each certificate.
				Run(strDir, "req -newkey rsa:2048 -nodes -keyout " + strWho + ".key -out x.csr -subj /CN=X/emailAddress=" + strWho);
				// -CAcreateserial creates the serial file on the first pass; the second pass
				// reuses it.
				Run(strDir, "x509 -req -in x.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 9 -out " + strWho + ".pem");
			}
			// "../" puts SigningKey.pfx in the engine folder, one level above SecureMail; its
			// password, pfxpass, is the one written to the registry below.
			Run(strDir, "pkcs12 -export -in lists@server.test.pem -inkey lists@server.test.key -out ../SigningKey.pfx -passout pass:pfxpass");
			// The CA is marked trusted, and ann's certificate goes into the certificate storage as
			// a member's certificate.
			X509Certificate.CreateFromCertFile(strDir + "ca.pem").bTrusted = true;
			X509Certificate.CreateFromCertFile(strDir + "ann@smime.test.pem").Store();
			// Software is created first so that the nested AML key can be created beneath it.
			Registry.LocalMachine.CreateSubKey("Software");
			Registry.LocalMachine.CreateSubKey(@"Software\Belririo\AML").SetValue("SigningKeyPass", "pfxpass");
			AML.Instance.MailFromAddress = "lists@server.test";
			// With both modes on Always, the server's own notices to ann also come signed and
			// encrypted, which is what Open expects.
			AML.Instance.SigningMode = SigningModes.Always;
			AML.Instance.EncryptingMode = EncryptingModes.Always;
			return strDir;
		}

		/// <summary>
		/// Runs openssl in strDir and sends it strInput, or nothing. Standard input is closed so
		/// openssl reads no further input. It asserts a zero exit code with stderr as the message
		/// and returns stdout.
		/// </summary>
		static string Run(string strDir, string strArgs, string strInput = null)
		{
			ProcessStartInfo oInfo = new ProcessStartInfo("openssl", strArgs) { WorkingDirectory = strDir, UseShellExecute = false,
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process oProcess = Process.Start(oInfo))
			{
				oProcess.StandardInput.Write(strInput ?? "");
				oProcess.StandardInput.Close();
				string strOut = oProcess.StandardOutput.ReadToEnd(), strErr = oProcess.StandardError.ReadToEnd();
				oProcess.WaitForExit();
				Assert.True(oProcess.ExitCode == 0, strErr);
				return strOut;
			}
		}

		/// <summary>
		/// strId serves as both the file name and the Message-ID; strMail supplies the rest of the
		/// headers and the body. This drop neither locks nor checks Processed.
		/// </summary>
		static string Drop(string strFrom, string strTo, string strId, string strMail)
		{
			string strFolder = EngineRun.Folder + "Pickup";
			Directory.CreateDirectory(strFolder);
			File.WriteAllText(Path.Combine(strFolder, strId + ".eml"), "x-sender: " + strFrom + "\r\nx-receiver: " + strTo + "\r\nFrom: " + strFrom
				+ "\r\nTo: " + strTo + "\r\nMessage-ID: <" + strId + "@smime.test>\r\n" + strMail);
			AML.GetNewMessagesFromFolder(strFolder);
			return strId;
		}

		static List NewList(string strList, SigningModes eSign, EncryptingModes eEncrypt, AuthenticationMethod eAuthor)
		{
			RemoteController oRemote = new RemoteController();
			List oList = oRemote.CreateNewList(strList);
			oRemote.FindOrCreateMemberByEmail("ann@smime.test").AttachToList(oList.ID, false).SubscriptionMethod = SubscribeMethod.Direct;
			oList.ModerationMode = List.ModerationModes.NotModerated;
			oList.Signing = eSign;
			oList.Encrypting = eEncrypt;
			oList.AuthorAuthentication = eAuthor;
			return oList;
		}

		/// <summary>Waits for an S/MIME mail to ann and gives its text decrypted with her key and verified as signed by the server.</summary>
		static string Open(string strText)
		{
			SmtpSink.Mail oMail = EngineRun.Sink.WaitFor("ann@smime.test", strText);
			Assert.NotNull(oMail);
			// Decrypting with ann's certificate and key gives the signed inner mail. Verifying it
			// against the CA writes the signer's certificate to signer.pem, whose address must be
			// the server's. Run fails the test if either step fails.
			string strSigned = Run(s_strDir, "smime -decrypt -recip ann@smime.test.pem -inkey ann@smime.test.key", oMail.Data);
			string strBody = Run(s_strDir, "smime -verify -CAfile ca.pem -signer signer.pem", strSigned);
			Assert.Equal("lists@server.test", Run(s_strDir, "x509 -in signer.pem -noout -email").Trim());
			return strBody;
		}

		[Fact]
		public void UnsignedPostIsRefusedWhereTheListRequiresSigning()
		{
			NewList("signed@lists.test", SigningModes.Never, EncryptingModes.Never, AuthenticationMethod.SMIMESignature);
			Drop("ann@smime.test", "signed@lists.test", "unsigned", "Subject: Unsigned\r\nContent-Type: text/plain\r\n\r\nUnsigned body\r\n");
			// The refusal notice is encrypted and signed under the server's Always modes, so Open
			// can read it.
			Assert.Contains("take only messages signed", Open("needs an S/MIME signature"));
		}

		[Fact]
		public void SignedPostIsSentSignedByTheServerAndEncryptedToTheMember()
		{
			NewList("sealed@lists.test", SigningModes.IfSignedBySender, EncryptingModes.Always, AuthenticationMethod.SMIMESignature);
			// -crlfeol keeps CRLF line ends, and openssl's output starts with its own MIME
			// headers, which follow the Subject line.
			string strSigned = Run(s_strDir, "smime -sign -crlfeol -signer ann@smime.test.pem -inkey ann@smime.test.key", "Content-Type: text/plain\r\n\r\nSealed body\r\n");
			Drop("ann@smime.test", "sealed@lists.test", "sealed", "Subject: Sealed\r\n" + strSigned);
			Assert.Contains("Sealed body", Open("Subject: Sealed"));
		}

		[Fact]
		public void EncryptedPostIsRefused()
		{
			NewList("locked@lists.test", SigningModes.Never, EncryptingModes.Never, AuthenticationMethod.EmailAddress);
			// The mail is encrypted to ann's certificate, not to the server's, so the server
			// cannot decrypt it.
			string strEncrypted = Run(s_strDir, "smime -encrypt -aes256 -crlfeol ann@smime.test.pem", "Content-Type: text/plain\r\n\r\nLocked body\r\n");
			Drop("ann@smime.test", "locked@lists.test", "locked", "Subject: Locked\r\n" + strEncrypted);
			Assert.Contains("encrypted with a key the server does not hold", Open("could not be decrypted"));
		}

		[Fact]
		public void UnsignedPostGoesOutUnsignedWhereTheListSignsOnlySignedPosts()
		{
			NewList("plain@lists.test", SigningModes.IfSignedBySender, EncryptingModes.Never, AuthenticationMethod.EmailAddress);
			Drop("ann@smime.test", "plain@lists.test", "plain", "Subject: Plain\r\nContent-Type: text/plain\r\n\r\nPlain body\r\n");
			// The list is not encrypted, so the raw data is read directly; no "pkcs7" in it means
			// no S/MIME signature was added.
			Assert.DoesNotContain("pkcs7", EngineRun.Sink.WaitFor("ann@smime.test", "Plain body").Data);
		}
	}
}
