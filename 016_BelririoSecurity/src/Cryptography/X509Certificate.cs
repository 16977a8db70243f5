/*
 * Wraps the framework X.509 certificate with a storage ID, and routes trust, private-key, chain,
 * CRL and e-mail lookups to the object returned by CertificateStorage.GetCertificateStorage().
 * Each factory method, for PEM or binary file data, base64 text or signed files, builds the base
 * object from raw bytes and then asks the storage for the ID of that source. VerifyCertificate
 * checks the validity dates, then the issuer chain, and only for an OK result looks the serial
 * number up in the certificate's CRL. The collection class identifies its members by storage ID
 * rather than by reference.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Collections;
using System.ComponentModel;
using Belririo.Logger;

namespace Belririo.Security.Cryptography
{
	[Serializable]
	public class X509Certificate : System.Security.Cryptography.X509Certificates.X509Certificate, ISerializable, IDeserializationCallback
	{
		/// <summary>
		/// Storage ID of this certificate, which X509CertificateCollection uses as the only
		/// identity of its members.
		/// </summary>
		private string m_strCertID;
		/// <summary>
		/// Starts as NotVerified and is otherwise set only by deserialization; VerifyCertificate
		/// returns its result without writing it here.
		/// </summary>
		private CertificateState m_eState = CertificateState.NotVerified;

		/// <summary>
		/// Rebuilds the base certificate from the base64 text written by GetObjectData under the
		/// same keys, then restores state and ID; the keys on both sides must stay identical.
		/// </summary>
		protected X509Certificate( SerializationInfo info, StreamingContext context ) : base(System.Convert.FromBase64String(info.GetString("X509Base64Source")))
		{
			m_eState = (CertificateState) info.GetInt16( "m_eState" );
			m_strCertID = info.GetString( "m_strCertID" );
		}

		void ISerializable.GetObjectData( SerializationInfo info, StreamingContext context )
		{
			info.AddValue( "m_eState", (int) m_eState );
			info.AddValue( "m_strCertID", m_strCertID );
			info.AddValue( "X509Base64Source", GetBase64Format() );
		}

		// The deserialization constructor rebuilds the whole certificate; the base class's callback
		// has nothing left to do (and throws PlatformNotSupportedException under Mono).
		void IDeserializationCallback.OnDeserialization( object sender )
		{
		}

		/// <summary>
		/// Fetches the encoded certificate from storage by ID and hands it straight to the base
		/// constructor.
		/// </summary>
		public X509Certificate( string strCertID ) : base( CertificateStorage.GetCertificateStorage().GetX509Source( strCertID ))
		{
			m_strCertID = strCertID;
		}

		/// <summary>
		/// Leaves m_strCertID null; each caller of this constructor assigns it immediately
		/// afterwards.
		/// </summary>
		private X509Certificate( byte [] aSource ) : base( aSource )
		{
		}

		public static X509Certificate CreateFromCertFile( string strFileName )
		{
			FileInfo oInfo = new FileInfo ( strFileName );
			FileStream oFile = File.OpenRead ( strFileName );
			byte [] aData = new byte [oInfo.Length];
			oFile.Read ( aData, 0, (int)oInfo.Length );
			oFile.Close ();
			return CreateFromCertFileData ( aData );
		}

		/// <summary>
		/// Treats data as PEM if either begin marker appears anywhere in it; anything else goes
		/// down the binary path.
		/// </summary>
		private static bool IsInPEMFormat ( byte [] aData )
		{
			string strData = Convert.ByteArray2String ( aData );
			if ( strData.IndexOf ( "-----BEGIN CERTIFICATE-----" ) > -1 ||
				strData.IndexOf ( "-----BEGIN TRUSTED CERTIFICATE-----" ) > -1 )  
					return true;
			else 
				return false;
		}

		public static X509Certificate CreateFromCertFileData ( byte [] aData )
		{
			if ( IsInPEMFormat ( aData ))
			{
				try
				{				
					string strData = Convert.ByteArray2String ( aData );
					// Finds the begin marker, skips past the next newline and cuts up to the end
					// marker; for "-----BEGIN CERTIFICATE-----\nMIIB...\n-----END
					// CERTIFICATE-----" the body is "MIIB...\n", whose line breaks
					// System.Convert.FromBase64String ignores.
					int nBeginning = strData.IndexOf ( "-----BEGIN CERTIFICATE----" );
					if ( nBeginning == -1 ) nBeginning = strData.IndexOf ( "-----BEGIN TRUSTED CERTIFICATE----" );
					nBeginning = strData.IndexOf("\n",nBeginning)+"\n".Length;
					int nEnd = strData.IndexOf( "-----END CERTIFICATE-----",nBeginning);
					if ( nEnd == -1 ) nEnd = strData.IndexOf("-----END TRUSTED CERTIFICATE-----",nBeginning);
					strData = strData.Substring ( nBeginning, nEnd - nBeginning );

					return GetFromSource( strData );
				}
				catch (Win32Exception e)
				{
					throw e;
				}
				catch ( Exception ) 
				{
					return null;
				} 	
			}
			else	// Binary format
			{
				try
				{
					// Any failure while building the certificate or looking up its ID is logged
					// and yields null.
					X509Certificate oCert = new X509Certificate( aData );
					oCert.m_strCertID =CertificateStorage.GetCertificateStorage().GetCertificateIDFromSource(  oCert.GetBase64Format()  ); 
					return oCert;
				}
				catch ( Exception e )
				{
					Logger.Logger.LogMessage(LogLevel.Error,"X509Certificate: Cannot open file. " + e.Message);
					return null;
				}
			}
		}

		/// <summary>
		/// Lets the framework extract the signer's certificate, then re-creates it from raw bytes
		/// so it becomes this type and gets a storage ID; exceptions are not caught.
		/// </summary>
		public static X509Certificate CreateFromSignedFile ( string strFileName )
		{
			System.Security.Cryptography.X509Certificates.X509Certificate oFromAPI =
				System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile( strFileName );
			X509Certificate oCert = new X509Certificate ( oFromAPI.GetRawCertData() );
			oCert.m_strCertID = CertificateStorage.GetCertificateStorage().GetCertificateIDFromSource( oCert.GetBase64Format() ); 
			return oCert;
		}

		public static X509Certificate GetFromSource( string strBase64Source )
		{
			X509Certificate oCert = new X509Certificate( System.Convert.FromBase64String(strBase64Source));
			// The ID is looked up for exactly the text passed in, not for a re-encoding of it.
			oCert.m_strCertID =CertificateStorage.GetCertificateStorage().GetCertificateIDFromSource( strBase64Source ); 
			return oCert;
		}

		/// <summary>
		/// Returns trusted certificates whose CRL was last downloaded before now minus oNotOlder,
		/// plus those whose download time cannot be read.
		/// </summary>
		public static X509CertificateCollection InvalidCRLs ( TimeSpan oNotOlder  )		 
		{
			X509CertificateCollection oResult = new X509CertificateCollection();
			DateTime oTimeLimit = DateTime.Now - oNotOlder;
			foreach ( X509Certificate oCert in CertificateStorage.GetCertificateStorage().GetAllTrustedCertificates() )
			{
				try 
				{
					DateTime oTime = oCert.LastChangeOfCRL;
					// Example: with oNotOlder of one day, a CRL fetched two days ago lies before
					// the limit, CompareTo is positive and the certificate is included.
					if ( oTimeLimit.CompareTo(oTime) > 0 )
						oResult.Add ( oCert );	
				}
				catch ( Exception )
				{
					oResult.Add ( oCert );	// Not founded...
				}
			}
			return oResult;	
		}
		
		/// <summary>
		/// Builds one certificate per ID the storage maps to the address, each loading its bytes
		/// from storage in turn.
		/// </summary>
		public static X509CertificateCollection GetCertificatesForEmail( string strEmail )
		{
			StringCollection oIDs = CertificateStorage.GetCertificateStorage().GetCertificateIDForEmail(strEmail);
			X509CertificateCollection oResult = new X509CertificateCollection();
			foreach ( string strID in oIDs )			
				oResult.Add(new X509Certificate ( strID ));	
			return oResult;
		}
		
		public static X509Certificate GetCertificateForEmail( string strEmail, SelectingCertificate oMultipleCertificateSolving, bool bWithPrivateKey )
		{
			return GetCertificateForEmail( strEmail, oMultipleCertificateSolving, bWithPrivateKey, true );
		}

		// Throws CertificateNotFoundException if no valid certificate is found. Otherwise, the certificate is returned.
		public static X509Certificate GetCertificateForEmail( string strEmail, SelectingCertificate oMultipleCertificateSolving, bool bWithPrivateKey, bool bSolveMultiple )
		{		  
			X509CertificateCollection oCerts = X509Certificate.GetCertificatesForEmail ( strEmail );
			X509CertificateCollection oOKCerts = new X509CertificateCollection(); 
			// The private-key test runs first, so when bWithPrivateKey is true, certificates
			// without a key are never verified.
			foreach ( X509Certificate oCert in oCerts )
				if ( (!bWithPrivateKey || oCert.HasPrivateKey()) )
					if ( oCert.VerifyCertificate() == CertificateState.OK )
						oOKCerts.Add ( oCert );	

			if ( oOKCerts.Count == 0 )  
				throw new CertificateNotFoundException( Operation.ForEmailFinding, strEmail );
			
			// The first usable certificate is the default; the delegate is consulted only when
			// bSolveMultiple is set, it is non-null and there are several candidates, and its
			// result is returned as is.
			X509Certificate oRecipientCert = (X509Certificate) oOKCerts[0];
			if ( bSolveMultiple && oOKCerts.Count > 1 && oMultipleCertificateSolving != null )
				oRecipientCert = oMultipleCertificateSolving( oOKCerts );
			return oRecipientCert;
		}


		#region Public members
		public string strCertificateID { get { return m_strCertID; } }
		public CertificateState eStateOfCertificate { get { return m_eState; } }
		/// <summary>
		/// Keys the download time by the URIs from GetCRLPoints; InvalidCRLs treats an exception
		/// here as a missing CRL.
		/// </summary>
		public DateTime LastChangeOfCRL { get { return CertificateStorage.GetCertificateStorage().GetLastCRLDownload(this.GetCRLPoints()); }}
		public bool bTrusted 
		{ 
			get 
			{ 
				return CertificateStorage.GetCertificateStorage().IsTrustedCertificate ( this );  
			} 

			// True adds this certificate to the trusted store and false removes it; the getter
			// always asks the storage.
			set 
			{
				if  ( value )
					CertificateStorage.GetCertificateStorage().StoreTrustedCertificate ( this );
				else
					CertificateStorage.GetCertificateStorage().RemoveCertificateFromTrustedStore ( this );
			}
		}

		#endregion

		#region Alias z X509Certificate tiez v C#
		/// <summary>
		/// The trailing newline lets GetInPEMFormat put the end marker on its own line.
		/// </summary>
		public string GetBase64Format()
		{
			return Convert.ToBase64String ( GetRawCertData(), 63 ) + "\n";		
		}

		public string GetInPEMFormat()
		{
			return "-----BEGIN CERTIFICATE-----\n" + GetBase64Format() + "-----END CERTIFICATE-----\n";		
		}

		/// <summary>
		/// Verify status (expired, revoked...) of certificate.      
		/// </summary>
		/// <returns>Result of verification.</returns>
		public CertificateState VerifyCertificate()
		{
			return VerifyCertificate( DateTime.Now ); 
		}

		/// <summary>
		/// The first failing check wins: not yet effective, then expired, then the storage's chain
		/// check.
		/// </summary>
		public CertificateState VerifyCertificate( DateTime dTestedTime )
		{			  
			CertificateState eResult = CertificateState.NotVerified;
			if ( GetEffectiveDate() > dTestedTime ) 
				eResult = CertificateState.NotEffective;
			else
				if ( GetExpirationDate() < dTestedTime ) 
					eResult = CertificateState.Expirated;
				else
					eResult = CertificateStorage.GetCertificateStorage().VerifyChainOfCerts(this);

			if ( eResult == CertificateState.OK )
			{
				try
				{
					// A missing CRL keeps the OK result; any other exception from building or
					// reading the CRL propagates.
					CRL oCRL = new CRL(this);
					// GetSerialNumber returns the least significant byte first, so reversing puts
					// the bytes in the usual reading order for the hex key.
					byte [] aSerial = GetSerialNumber();
					System.Array.Reverse(aSerial);
					string strSerial = "";
					// Leading zero bytes are dropped, and only the first emitted byte may be a
					// single digit; reversed bytes 00 0A 05 1F give "A", then "05", then "1F", so
					// the key is "A051F".
					foreach ( byte b in aSerial ) 
					{
						string strHex = b.ToString("X");
						if ( !strHex.Equals("0") || strSerial.Length != 0 )
						{
							string strAppend = strHex;
							if ( strHex.Length == 1 && strSerial.Length != 0 )
								strAppend = "0" + strHex;							
							strSerial += strAppend;							
						}
					}

					Hashtable oRevoked = oCRL.GetRevoked();
					object oDate = oRevoked[strSerial];

					// A listed certificate counts as revoked only from its revocation date on, so
					// verifying an earlier time still returns OK.
					if ( oDate != null )
						if ( ((DateTime)oDate).CompareTo(dTestedTime) <= 0 )
							eResult = CertificateState.Revoked;

				}
				catch ( CRLNotFoundException) {} // If CRL is not found, we asume, that certificate is OK
			}			
			return eResult; 
		}

		public StringCollection GetCRLPoints() { return CertificateStorage.GetCertificateStorage().GetCertificateCRLPoints ( this ); }

		
		/// <summary>
		/// Return collection of certificates containing of chain to the root CA.
		/// </summary>
		/// <returns>Collection of certificates containing of chain to the root CA.     </returns>
		public X509CertificateCollection GetIssuersChain() 
		{  
			return CertificateStorage.GetCertificateStorage().GetIssuersChain( this );	  		
		}

		public void Store()
		{
			CertificateStorage.GetCertificateStorage().StoreCertificate ( this );
		}

		public DateTime GetEffectiveDate()
		{
			return DateTime.Parse(GetEffectiveDateString());			
		}

		public DateTime GetExpirationDate()
		{   
			return DateTime.Parse(GetExpirationDateString());			
		}

		public bool HasPrivateKey()
		{
			return CertificateStorage.GetCertificateStorage().HasPrivateKey ( this );			
		}

		/// <summary>
		/// Matches key=value pairs of a distinguished name; a quoted value is captured without its
		/// quotes and may contain commas, while an unquoted value runs to the next comma.
		/// </summary>
		private static Regex SubjectInHash = new Regex( "(^|,)\\s*(?<Key>[^=,]*)\\s*=((?<Value>[^\"][^,]*)|(\"(?<Value>[^\"]*)\"))(,|$)", RegexOptions.Compiled );

		public Hashtable GetSubjectInHash()
		{
			Hashtable oHash = new Hashtable();
			foreach ( Match oMatch in SubjectInHash.Matches( GetName() ) )
			{
				string strKey = oMatch.Groups["Key"].Value;
				string strVal = oMatch.Groups["Value"].Value;
				// A repeated key keeps the value of its last match.
				oHash[strKey] = strVal;
			}
			return oHash;
		}


		#endregion //Alias z X509Certificate tiez v C#
	}

	/// <summary>
	/// Collection of X.509 certificates.
	/// </summary>
	[Serializable]
	public class X509CertificateCollection : System.Collections.ArrayList
	{
		public X509CertificateCollection () {}

		#region Indexers & methods (+-)

		/// <summary>
		/// An absent ID gives index -1, which the base indexer rejects with
		/// ArgumentOutOfRangeException.
		/// </summary>
		public X509Certificate this [ string strCertID ] { get { return this[IndexOf ( strCertID )]; }}
		public new X509Certificate this [ int nIndex ] { get { return (X509Certificate) base [ nIndex ]; }}
		public bool Contains ( X509Certificate oCert ) { return !(-1 == IndexOf ( oCert ));}
		public int IndexOf ( string strCertID ) { int nResult = 0; foreach ( X509Certificate oCert in this ) {if ( oCert.strCertificateID.Equals ( strCertID ) ) return nResult; else nResult++;}  return -1; }
		/// <summary>
		/// Distinct objects with the same ID count as the same entry, here and in Contains and
		/// RemoveAt.
		/// </summary>
		public int IndexOf ( X509Certificate oCert ) { return IndexOf ( oCert.strCertificateID  ); }
		/// <summary>
		/// Removing a certificate that is not present passes -1 to the base RemoveAt, which throws.
		/// </summary>
		public void RemoveAt ( X509Certificate oCert ) { RemoveAt( IndexOf ( oCert )); }

		/// <summary>
		/// Routes untyped adds through the typed overload, so adding any other type throws
		/// InvalidCastException.
		/// </summary>
		public override int Add ( object value ) 
		{ 
			return Add ((X509Certificate)value); 
		}

		public int Add ( X509Certificate value ) 
		{ 
			return base.Add ( value ); 
		}

		#endregion
	}
}
