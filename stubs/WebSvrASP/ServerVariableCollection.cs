// Stand-in for the outside web server component's Collection (COM) as the request's
// ServerVariables: Catonet's DotNetRequest calls Item(name) on it by late binding, from the
// ASP.NET domain, so it is a MarshalByRefObject.
namespace WebSvrASP
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;

	public class ServerVariableCollection : MarshalByRefObject, Collection
	{
		private NameValueCollection m_oItems = new NameValueCollection(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The value under the name Index, or null when there is none.
		/// </summary>
		public object Item(object Index)
		{
			return m_oItems[Convert.ToString(Index)];
		}

		public int Count
		{
			get { return m_oItems.Count; }
		}

		public void Add(object Item, object Key)
		{
			m_oItems[Convert.ToString(Key)] = (string)Item;
		}

		public void Remove(object Index)
		{
			m_oItems.Remove(Convert.ToString(Index));
		}

		public IEnumerator GetEnumerator()
		{
			return m_oItems.GetEnumerator();
		}
	}
}
