using System;
using System.Runtime.Serialization;

namespace Belririo.AML.Engine
{
	/// <summary>
	/// Summary description for UniqueException.
	/// </summary>
	[Serializable]
	public class UniqueException : Exception
	{
		//*******************************************************************
		protected UniqueException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		//*******************************************************************
		public UniqueException(string strMessage) : base(strMessage)
		{
		}
		//*******************************************************************
		
	} //Class
}
