/*
 * Exposes member and list lookups as one object that .NET Remoting can hand out across processes.
 * The server calls the internal Init to load WebServer.config; clients set the folder with the
 * public Init if needed, then read Remote, which loads WebClient.config and caches a proxy.
 * Instance methods only pass through to static members of Member, List, AML and
 * MemberListSettings, so through the proxy they run where the server object lives.
 */
using System;
using Belririo.AML;

namespace Belririo.AML.Engine
{
	public class RemoteController : MarshalByRefObject
	{
		/// <summary>
		/// File names are appended with no separator, so the folder must end with one: "app\" gives
		/// "app\WebClient.config".
		/// </summary>
		static private string m_strAppFolder = AppDomain.CurrentDomain.BaseDirectory;
		static private RemoteController m_oRemote;
		static private bool m_bClientInit = false;
		static public bool DoInit = true;

		public RemoteController()
		{
		}

		internal static void Init(string strApplicationPath,bool bReserved)
		{
			m_strAppFolder = strApplicationPath;
			// Setting DoInit to false beforehand leaves the folder set but skips loading the
			// server configuration.
			if(DoInit)
				System.Runtime.Remoting.RemotingConfiguration.Configure(strApplicationPath+"WebServer.config");
		}

		public static void Init(string strAppFolder)
		{
			m_strAppFolder = strAppFolder;
		}

		public static RemoteController Remote
		{
			get
			{
				// Up to ten passes are made; a pass that finds no registered client entry for this
				// type, or gets a local object instead of a proxy, starts over.
				for(int i=0;i<10;i++)
				{
					if(!m_bClientInit)
					{
						try
						{
							System.Runtime.Remoting.RemotingConfiguration.Configure(m_strAppFolder+"WebClient.config");
						}
						catch(Exception ex)
						{
							ex.GetType();
						}
						bool bClientConfigured = false;
						foreach (System.Runtime.Remoting.WellKnownClientTypeEntry item in System.Runtime.Remoting.RemotingConfiguration.GetRegisteredWellKnownClientTypes())
						{
							try
							{
								if(item.TypeName.Equals( typeof(RemoteController).FullName))
								{
									bClientConfigured=true;
									break;
								}
							}
							catch(Exception ex)
							{
								ex.GetType();
							}
						}
						if(!bClientConfigured)
							continue;

						m_bClientInit = true;
					}
					if(m_oRemote!=null)
					{
						break;
					}
					m_oRemote = new RemoteController();
					// With the client entry registered, new returns a transparent proxy to the
					// server object; a plain local object means redirection did not take, so the
					// cache and flag are cleared for another pass.
					if(System.Runtime.Remoting.RemotingServices.IsTransparentProxy(m_oRemote))
						break;
					else
					{
						m_oRemote = null;
						m_bClientInit=false;
					}
				}
				if(m_oRemote==null)
				{
					throw new System.Runtime.Remoting.RemotingException("The configurations are not correct. Check the WebClient.config and the WebServer.config in the directory "+m_strAppFolder);
				}
				return m_oRemote;
			}
		}

		public AML AML { get { return AML.Instance; } }
		public Member FindMemberByEmail(String strEmail){ return Member.FindByEmail(strEmail);}
		public Member FindOrCreateMemberByEmail(String Email){
			Belririo.SecureMail.EmailAddressTuple tuple = Belririo.SecureMail.EmailAddressTuple.Parse(Email);
			return Member.FindOrCreateByEmail(tuple);
		}

		public bool CheckMemberPassword(String strMembersEmail, String strPassword)
		{
			try
			{
				// Any exception from the lookup or the check is reported as false rather than
				// thrown.
				return Member.FindByEmail(strMembersEmail).CheckPassword(strPassword);
			}
			catch
			{
				return false;
			}
		}

		// The pages take null for an ID that names no member (Member.GetMember throws there).
		public Member GetMember(int nID){ return AML.Database.GetMemberInfo(nID) == null ? null : Member.GetMember(nID); }

		public Member[] GetMembers(){ return Member.GetMembers(); }

		public int CountMembers(){ return Member.CountMembers(); }

		public int CountLists(){ return List.CountLists(); }

		public int CountPublicLists(){ return List.CountPublicLists(); }

		public Member[] GetMembers(int nStartIndex, int nCount){ return Member.GetMembers(nStartIndex,nCount); }

		public List[] GetLists(){ return List.GetLists(); }
		
		public List[] GetLists(int nStartIndex, int nCount){ return List.GetLists(nStartIndex,nCount); }
		
		public List[] GetPublicLists(){ return List.GetPublicLists(); }
		
		public List[] GetPublicLists(int nStartIndex, int nCount){ return List.GetPublicLists(nStartIndex,nCount); }
		
		public List CreateNewList(string strEmail){ return new List(strEmail); }

		public List GetList(int nLID){ return List.GetList(nLID); }
		
		public List FindListByEmail(string strEmail){ return List.FindByEmail(strEmail); }

		public MemberListSettings GetMemberListSettings(string strID){ return MemberListSettings.GetSettings(strID); }

		public static void Dispose()
		{
			System.Runtime.Remoting.RemotingConfiguration.Configure(null);
		}
	}
}
