/*
 * Holds the POP3 server, port, login and password; IsUsable checks only server, login and
 * password, not the port.
 */
using System;

namespace Belririo.POP3.Client
{
	[Serializable]
	public struct POP3Structure
	{
		public string	Server;
		public int		Port;
		public string	Login;
		public string	Password;

		public bool IsUsable
		{
			get
			{
				return !(
					Belririo.Tools.IsEmpty(Server) ||
					Belririo.Tools.IsEmpty(Login)  ||
					Belririo.Tools.IsEmpty(Password));
			}
		}
	}
}
