/*
 * Tests the S/MIME mail library: MIME parsing and building, signing, encryption, the certificate
 * store and how OpenSSL errors are reported. The static field s_strDir runs Setup once, when the
 * class is first used. Setup points OpenSSL's static store folders at a temporary folder and uses
 * the openssl tool to make a CA, certificates and PKCS#12 files there. It marks the CA trusted
 * before any test runs and deletes the folder when the AppDomain unloads. Each test loads the key
 * pairs it needs through Key, and all of them share the password "secret".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Belririo.SecureMail;
using Belririo.SecureMail.Tree;
using Belririo.Security.Cryptography;
using Xunit;

namespace SecureMail.Tests
{
    public class SecureMailTests
    {
        static readonly string s_strDir = Setup();

        // A CA (made trusted), a user certificate it signs in user.pfx (password "secret"), one for
        // web servers only that it signs in web.pfx, and an unrelated self-signed pair in
        // other.pfx; the store folders live beside them.
        static string Setup()
        {
            string strDir = Path.Combine(Path.GetTempPath(), "securemail-" + Guid.NewGuid().ToString("N"));
            foreach (string strSub in new[] { "trusted", "stored", "keys", "CRLs" })
                Directory.CreateDirectory(Path.Combine(strDir, strSub));
            OpenSSL.OPENSSL_EXE = "/usr/bin/openssl";
            OpenSSL.TRUSTED_CERTS_DIR = Path.Combine(strDir, "trusted");
            OpenSSL.STORED_CERTS_DIR = Path.Combine(strDir, "stored");
            OpenSSL.STORED_KEYS_DIR = Path.Combine(strDir, "keys");
            OpenSSL.STORED_CRLS_DIR = Path.Combine(strDir, "CRLs");
            AppDomain.CurrentDomain.DomainUnload += delegate { Directory.Delete(strDir, true); };

            // -nodes leaves the private keys unencrypted, so later openssl calls need no
            // passphrase for them.
            Run(strDir, "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 30 -subj /CN=TestCA");
            Run(strDir, "req -newkey rsa:2048 -nodes -keyout user.key -out user.csr -subj /CN=User/emailAddress=user@example.com");
            // -CAcreateserial writes a serial-number file beside ca.pem on the first signing. The
            // signing of web.csr reuses that file.
            Run(strDir, "x509 -req -in user.csr -CA ca.pem -CAkey ca.key -CAcreateserial -out user.pem -days 30");
            Run(strDir, "pkcs12 -export -in user.pem -inkey user.key -out user.pfx -passout pass:secret");
            Run(strDir, "req -newkey rsa:2048 -nodes -keyout web.key -out web.csr -subj /CN=Web -addext extendedKeyUsage=serverAuth");
            // -copy_extensions copy carries the serverAuth extended key usage from the request
            // into the signed certificate. That usage is what makes this certificate fit web
            // servers only.
            Run(strDir, "x509 -req -in web.csr -copy_extensions copy -CA ca.pem -CAkey ca.key -CAcreateserial -out web.pem -days 30");
            Run(strDir, "pkcs12 -export -in web.pem -inkey web.key -out web.pfx -passout pass:secret");
            Run(strDir, "req -x509 -newkey rsa:2048 -nodes -keyout other.key -out other.pem -days 30 -subj /CN=Other");
            Run(strDir, "pkcs12 -export -in other.pem -inkey other.key -out other.pfx -passout pass:secret");
            // Marking the CA trusted lets a signature made with the user certificate verify as OK
            // rather than as coming from an untrusted CA.
            X509Certificate.CreateFromCertFile(Path.Combine(strDir, "ca.pem")).bTrusted = true;
            return strDir;
        }

        static void Run(string strDir, string strArgs)
        {
            ProcessStartInfo oInfo = new ProcessStartInfo("/usr/bin/openssl", strArgs);
            oInfo.WorkingDirectory = strDir;
            oInfo.UseShellExecute = false;
            oInfo.RedirectStandardError = true;
            using (Process oProcess = Process.Start(oInfo))
            {
                // Standard error is read to its end before WaitForExit. If the pipe buffer filled
                // first, openssl would block on it and never exit.
                string strErr = oProcess.StandardError.ReadToEnd();
                oProcess.WaitForExit();
                // A non-zero exit code fails the setup and shows openssl's error output as the
                // message.
                Assert.True(oProcess.ExitCode == 0, strErr);
            }
        }

        static PKCS12 Key(string strName)
        {
            return new PKCS12(Path.Combine(s_strDir, strName + ".pfx"), "secret");
        }

        [Fact]
        public void MultipartMailIsParsedIntoItsTreeAndBuiltBack()
        {
            string strMail = "From: a@example.com\r\nTo: b@example.com\r\nSubject: Hi\r\nMIME-Version: 1.0\r\n" +
                "Content-Type: multipart/mixed; boundary=\"XX\"\r\n\r\n" +
                "--XX\r\nContent-Type: text/plain; charset=us-ascii\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\nHello =3D world\r\n" +
                "--XX\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: base64\r\n" +
                "Content-Disposition: attachment; filename=\"a.bin\"\r\n\r\nAAEC/w==\r\n--XX--\r\n";

            Mail oMail = new Mail(Encoding.ASCII.GetBytes(strMail));
            // The mail is checked as parsed and again after BuildSource and a second parse, so
            // building must keep the tree, the subject and both parts.
            foreach (Mail oParsed in new[] { oMail, new Mail(oMail.BuildSource()) })
            {
                Assert.IsType<AttachmentsTreeNodesContainer>(oParsed.Root);
                Assert.Equal("Hi", oParsed.Subject);
                AttachmentCollection oParts = oParsed.GetAttachments();
                Assert.Equal(2, oParts.Count);
                // The quoted-printable "=3D" decodes to "=". Trim drops the line break that ends
                // the part.
                Assert.Equal("Hello = world", oParts[0].GetBodyInString().Trim());
                // The base64 body must decode to these exact bytes, and the attachment's file name
                // comes from its Content-Disposition.
                Assert.Equal(new byte[] { 0, 1, 2, 255 }, oParts[1].GetAttachmentData());
                Assert.Equal("a.bin", oParts[1].FileName);
            }

            AlternativeAttachmentsContainer oAlternative = Assert.IsType<AlternativeAttachmentsContainer>(new Mail(Encoding.ASCII.GetBytes(
                "From: a@example.com\r\nMIME-Version: 1.0\r\nContent-Type: multipart/alternative; boundary=\"YY\"\r\n\r\n" +
                "--YY\r\nContent-Type: text/plain\r\n\r\nPlain part\r\n--YY\r\nContent-Type: text/html\r\n\r\n<p>HTML part</p>\r\n--YY--\r\n")).Root);
            // A multipart/alternative root is a container whose parts are looked up by their
            // content type.
            Assert.Contains("Plain part", oAlternative["text/plain"].GetBodyInString());
            Assert.Contains("HTML part", oAlternative["text/html"].GetBodyInString());

            // A soft line break that ends in LF alone loses no byte after it; a word with a
            // non-ASCII letter is encoded whole, spaced apart from the words around it.
            Assert.Equal("soft break", Encoding.ASCII.GetString(RFCCodes.DecodeQuotedPrintable(new MailPart(Encoding.ASCII.GetBytes("soft =\nbreak")))));
            Assert.Equal("Subject: Hi =?utf-8?Q?W=C3=B6rld?= again\r\n", Encoding.ASCII.GetString(new MailHeaderField("Subject", "Hi W\u00f6rld again", Encoding.UTF8).Build()));
        }

        [Fact]
        public void SignedMailVerifiesAndTamperedOneIsRefused()
        {
            Mail oMail = new Mail("user@example.com", new[] { "b@example.com" }, "Signed", "Signed body");
            oMail.SignWith(Key("user"));
            string strSigned = Encoding.ASCII.GetString(oMail.BuildSource());

            Mail oParsed = new Mail(Encoding.ASCII.GetBytes(strSigned));
            Assert.Equal(StateOfSignature.OK, oParsed.StateOfWholeEmailSignature());
            Assert.Contains("user@example.com", oParsed.GetCertificateOfWholeMailSignature().GetName());
            Assert.Contains("Signed body", oParsed.GetAttachments()[0].GetBodyInString());

            // Only the body text is changed after signing, so the signature no longer matches the
            // content and is reported Invalid.
            Mail oTampered = new Mail(Encoding.ASCII.GetBytes(strSigned.Replace("Signed body", "Forged body")));
            Assert.Equal(StateOfSignature.Invalid, oTampered.StateOfWholeEmailSignature());
        }

        [Fact]
        public void EncryptedMailDecryptsOnlyWithItsKey()
        {
            PKCS12 oKey = Key("user");
            Mail oMail = new Mail("a@example.com", new[] { "user@example.com" }, "Secret", "Secret body");
            oMail.Encrypt();
            // The mail is encrypted to the user's certificate. The ciphertext must not hold the
            // body text in the clear.
            byte[] aEncrypted = oMail.BuildSource(oKey.Certificate);
            Assert.DoesNotContain("Secret body", Encoding.ASCII.GetString(aEncrypted));

            Mail oWrong = new Mail();
            oWrong.SetDefaultKey(Key("other"));
            // The default key belongs to the unrelated pair, so parsing cannot decrypt the mail
            // and it stays Encrypted.
            oWrong.Parse(aEncrypted);
            Assert.Equal(StateOfEncryption.Encrypted, oWrong.StateOfWholeEmailEncryption());

            // Given the matching key pair, the parts still encrypted are decrypted after the
            // parse, and the body becomes readable.
            oWrong.DecryptNotDecryptedWithKey(oKey);
            Assert.Equal(StateOfEncryption.Decrypted, oWrong.StateOfWholeEmailEncryption());
            Assert.Contains("Secret body", oWrong.GetAttachments()[0].GetBodyInString());
        }

        [Fact]
        public void CertificateRemovedFromStorageIsNoLongerTrusted()
        {
            X509Certificate oCert = X509Certificate.CreateFromCertFile(Path.Combine(s_strDir, "other.pem"));
            oCert.bTrusted = true;
            // The certificate is marked trusted first, so a cleared flag shows that the removal
            // itself is what took the trust away.
            CertificateStorage.GetCertificateStorage().RemoveCertificateFromStorage(oCert);
            Assert.False(oCert.bTrusted);
        }

        [Fact]
        public void OpenSSLErrorsReachTheirResults()
        {
            SMIME oSMIME = new SMIME();
            byte[] aBody = Encoding.ASCII.GetBytes("Content-Type: text/plain\r\n\r\nBody\r\n"), aData = null;
            // The web certificate's CA is trusted, yet the test expects NotTrustedCA for a
            // signature from a certificate whose extended key usage allows server authentication
            // only.
            Assert.Equal(SignState.NotTrustedCA, oSMIME.VerifyMessage(oSMIME.SignMessage(Key("web"), aBody), ref aData));

            PKCS12 oUser = Key("user"), oOther = Key("other");
            oUser.Certificate.Store();
            oOther.Certificate.Store();
            // The user's key file is copied into the key store under the certificate's ID. After
            // this the stored user certificate has a private key and the stored other certificate
            // has none.
            File.Copy(oUser.KeyFileName, Path.Combine(OpenSSL.STORED_KEYS_DIR, oUser.Certificate.strCertificateID), true);
            // The user's key is present but the password is wrong.
            Assert.Throws<InvalidPasswordException>(() => oSMIME.SignMessage(oUser.Certificate, "wrong", aBody));
            // The other certificate has no stored key.
            Assert.Throws<PrivateKeyNotFoundException>(() => oSMIME.SignMessage(oOther.Certificate, "secret", aBody));
            // The message is encrypted to the user, so the other pair's key does not match it.
            Assert.Throws<PrivateKeyMismatchException>(() => oSMIME.DecryptMessage(oOther, oSMIME.EncryptMessage(oUser.Certificate, aBody)));
        }
    }
}
