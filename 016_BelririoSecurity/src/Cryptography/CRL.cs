/*
 * Gets a certificate revocation list (CRL) and holds it as PEM text. The constructors read a copy
 * already held by the store that CertificateStorage returns, for the given distribution-point
 * URIs. All GetLatest overloads lead to the StringCollection version, which tries each URI in turn
 * and returns the first successful download after saving it back to the store. GetRevoked and
 * PEMFormat work on whichever text was loaded.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Collections.Specialized;

using Belririo.IO;
using Belririo.Logger;
using Belririo.Collections;

namespace Belririo.Security.Cryptography {
	public class CRL {
		private string m_strSource;

		#region Construction
		/// <summary>
		/// Used only by GetLatest, which assigns m_strSource itself instead of reading it from the
		/// store.
		/// </summary>
		private CRL() { }

		public CRL(X509Certificate oCert) {
			this.Init(oCert.GetCRLPoints());
		}

		public CRL(string URI) {
			StringCollection oURIs = new StringCollection();
			oURIs.Add(URI);
			this.Init(oURIs);
		}
		
		public CRL(StringCollection URIs) {
			this.Init(URIs);
		}

		private void Init(StringCollection oURIs) {
			// Fails with CRLNotFoundException when the store has no PEM for these URIs, so no
			// instance is created without text.
			this.m_strSource = CertificateStorage.GetCertificateStorage().GetCRLInPEM(oURIs);						
			if (this.m_strSource == null)
				throw new CRLNotFoundException();
		}

		static public CRL GetLatest(X509Certificate oCert) {
			return GetLatest(oCert, null);
		}

		static public CRL GetLatest(X509Certificate oCert, WebProxy oProxy) {			
			return GetLatest(oCert.GetCRLPoints(), oProxy);
		}

		static public CRL GetLatest(string URI) {
			return GetLatest(URI, null);
		}

		static public CRL GetLatest(string URI, WebProxy oProxy) {
			StringCollection oURIs = new StringCollection();
			oURIs.Add(URI);
			return GetLatest(oURIs, oProxy);
		}

		static public CRL GetLatest(StringCollection URIs) {
			return GetLatest(URIs, null);
		}

		static public CRL GetLatest(StringCollection URIs, WebProxy oProxy) {
			byte[] oBytes = null;
			// DateTime.MinValue here makes Download send an unconditional request.
			DateTime dLastModified = CertificateStorage.GetCertificateStorage().GetLastCRLDownload(URIs);

			foreach (string i in URIs) {
				try {
					// A null result moves on to the next URI.
					if ((oBytes =  Download(i, dLastModified, oProxy)) == null) {
						continue;
					}

					CRL oCRL = new CRL();
					oCRL.m_strSource = CRL.DER2PEM(oBytes);
					// Saved under the whole URI set, so a later constructor call or
					// GetLastCRLDownload with the same set finds it.
					CertificateStorage.GetCertificateStorage().SaveCRL(oCRL, URIs);
					return oCRL;					

				} catch (WebException e) {
					// An unchanged list surfaces as a WebException and is recognised by its
					// status code. Any other web error moves on to the next URI.
					if (e.Status == WebExceptionStatus.ProtocolError && e.Response is HttpWebResponse && ((HttpWebResponse) e.Response).StatusCode == HttpStatusCode.NotModified) {
						Logger.Logger.LogMessage(LogLevel.DEBUG, "CRL: CRL didn't change");
						// Reloads the stored copy for this single URI; this throws
						// CRLNotFoundException if the store has nothing under it.
						return new CRL(i);
					}
				}
			}
			
			// Reached when every URI returned null or failed with a web error other than
			// NotModified.
			return null;
		}

		#endregion

		/// <summary>
		/// Base64-encodes the DER bytes between X509 CRL PEM markers.
		/// </summary>
		private static string DER2PEM(byte[] aInDer) {
			return "-----BEGIN X509 CRL-----\n" +					
				   Convert.ToBase64String(aInDer, 64) + 
				   "-----END X509 CRL-----\n";
		}

		static private byte[] Download(string strURI, DateTime dLastModified, WebProxy oProxy) {
			HttpWebRequest oRequest = (HttpWebRequest) WebRequest.Create(strURI);
			// Timeout is in milliseconds.
			oRequest.Timeout = 15000; // 15 Secs
			
			if (oProxy != null) {
				oRequest.Proxy = oProxy;				
			}

			// The If-Modified-Since header is set only when an earlier download is known.
			if (! dLastModified.Equals(DateTime.MinValue)) {
				oRequest.IfModifiedSince = dLastModified;
			}
			
			using (WebResponse oWebResp = oRequest.GetResponse()) {
				// The response's ContentLength is passed to ReadToEnd as the expected length.
				return StreamExts.ReadToEnd(oWebResp.GetResponseStream(), (int) oWebResp.ContentLength);						
			}
		}

		public Hashtable GetRevoked() {
			return CertificateStorage.GetCertificateStorage().GetRevokedCerificateInCRL(this);
		}

		public string PEMFormat {
			get {
				return m_strSource;
			}
		}
	}
}
