namespace Belririo.Security.Cryptography {
    /// <summary>
    /// Delegate for defining additional PKCS#12 objects to have a WYSIWYG of what you export. 
    /// </summary>
    public delegate PKCS12 PrivateKeyCallback ( PKCS12 PreviousKey );
}
