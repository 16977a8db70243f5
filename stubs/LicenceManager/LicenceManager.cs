// Stands in for the licence manager (assembly Belririo.LicenceManager), whose key check cannot be had.
// It refuses every key: AMLLicenceManager's constructor always throws InvalidLicenceKeyException, so
// no licence object ever exists, the engine keeps its licence null and runs unlicensed (Transmitter
// adds its unlicensed footer to every mail). No key is made or accepted here.
namespace Belririo.LicenceManager
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Base of the product licences.
	/// </summary>
	public abstract class LicenceManager
	{
		/// <summary>
		/// No key is ever accepted, so a licence from this stand-in is always a demo.
		/// </summary>
		public bool DemoMode
		{
			get { return true; }
		}
	}

	/// <summary>
	/// The server's licence: how many lists and members the key allows.
	/// </summary>
	public class AMLLicenceManager : LicenceManager
	{
		/// <summary>
		/// Refuses every key, empty and null included.
		/// </summary>
		public AMLLicenceManager(string strKey)
		{
			throw new InvalidLicenceKeyException("The licence key cannot be checked, so it is refused.");
		}

		/// <summary>
		/// The accepted key: none.
		/// </summary>
		public string Key
		{
			get { return null; }
		}

		/// <summary>
		/// Lists the key allows: none.
		/// </summary>
		public int Lists
		{
			get { return 0; }
		}

		/// <summary>
		/// Members the key allows: none.
		/// </summary>
		public int Members
		{
			get { return 0; }
		}

		public bool testNumberOfLists(int nLists)
		{
			return nLists <= Lists;
		}

		public bool testNumberOfMembers(int nMembers)
		{
			return nMembers <= Members;
		}
	}

	/// <summary>
	/// Thrown for a refused key. Serializable because the web UI gets it back through remoting
	/// (ServerSettings calls AML.SetLicense on the remote engine).
	/// </summary>
	[Serializable]
	public class InvalidLicenceKeyException : Exception
	{
		public InvalidLicenceKeyException(string strMessage) : base(strMessage)
		{
		}

		protected InvalidLicenceKeyException(SerializationInfo oInfo, StreamingContext oContext) : base(oInfo, oContext)
		{
		}
	}
}
