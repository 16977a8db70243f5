/*
 * Declares the certificate store operations used by X509Certificate through
 * CertificateStorage.GetCertificateStorage(). These cover loading certificate bytes by ID, mapping
 * e-mail addresses and base64 sources to IDs, chain verification, trusted-store membership,
 * private keys, and CRL download records.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Specialized;
using System.Collections;

namespace Belririo.Security.Cryptography
{
    public interface ICertificateStorage
    {
        /// <summary>
        /// The returned bytes go straight to the framework X509Certificate(byte[]) constructor, so
        /// they must be in an encoding it accepts.
        /// </summary>
        byte[] GetX509Source( string CertID );
        X509CertificateCollection GetIssuersChain( X509Certificate Certificate );
	    StringCollection GetCertificateIDForEmail( string Email );
        string GetCertificateIDFromSource( string Source );
	    /// <summary>
	    /// VerifyCertificate calls this only after both date checks pass, and reads the CRL only
	    /// when this returns OK.
	    /// </summary>
	    CertificateState VerifyChainOfCerts( X509Certificate Cert );
	    void StoreCertificate( X509Certificate Certificate );
	    bool IsStoredCertificate( X509Certificate Cert );
	    void RemoveCertificateFromStorage( X509Certificate Certificate );
	    void StoreTrustedCertificate( X509Certificate Certificate );
	    bool IsTrustedCertificate( X509Certificate Certificate );
	    void RemoveCertificateFromTrustedStore( X509Certificate Certificate );
	    X509CertificateCollection GetAllTrustedCertificates();
	    void ImportKey( string strPKCS12File );
	    void ExportKey( string PKCS12File );
	    bool HasPrivateKey( X509Certificate Cert );
	    StringCollection GetCertificateCRLPoints( X509Certificate Cert );
	    string GetCRLInPEM( StringCollection URIs );
	    void SaveCRL( CRL CRL, StringCollection URIs );
	    DateTime GetLastCRLDownload( StringCollection URIs );
	    Hashtable GetRevokedCerificateInCRL( CRL CRL );
    }
}
