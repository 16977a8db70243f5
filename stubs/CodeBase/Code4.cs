// Stand-in for CodeBase's Code4 class (the engine handle of the CodeBase xBase library) and the
// r4/e4 return codes that callers test. Settings are kept as given; lockAttempts governs how
// long a contested lock waits (-1: until it is free).
using System;
using System.Collections.Generic;

namespace CodeBase
{
	/// <summary>
	/// Return codes: r4* are conditions (zero or positive), e4* are errors (negative) that are also
	/// left in Code4.errorCode.
	/// </summary>
	public class Code4
	{
		public const int r4success = 0;
		public const int r4found = 1;
		public const int r4after = 2;
		public const int r4eof = 3;
		public const int r4bof = 4;
		public const int r4unique = 20;
		public const int r4uniqueContinue = 25;
		public const int r4locked = 50;
		public const int r4noTag = 80;

		public const int e4codeBase = -1;
		public const int e4create = -20;
		public const int e4open = -60;
		public const int e4read = -70;
		public const int e4write = -120;
		public const int e4data = -200;
		public const int e4fieldName = -210;
		public const int e4fieldType = -220;
		public const int e4append = -240;
		public const int e4tagName = -330;
		public const int e4unique = -340;
		public const int e4tagInfo = -350;
		public const int e4expr = -400;

		public Code4()
		{
			lockAttempts = -1;
		}

		/// <summary>Last error (negative), 0 when none.</summary>
		public int errorCode { get; set; }
		public int compatibility { get; set; }
		/// <summary>-1 waits until a contested lock is free; n tries n times, 100 ms apart.</summary>
		public int lockAttempts { get; set; }
		public int accessMode { get; set; }
		public int readOnly { get; set; }
		public int readLock { get; set; }
		public int lockEnforce { get; set; }

		/// <summary>
		/// Shuts the handle down: every table still open through it is closed (its locks go with
		/// it) and the error state is cleared.
		/// </summary>
		public int initUndo()
		{
			Data4[] aOpen;
			lock(m_aOpen)
			{
				aOpen = m_aOpen.ToArray();
				m_aOpen.Clear();
			}
			foreach(Data4 oData in aOpen)
				oData.CloseFromCode();
			errorCode = 0;
			return 0;
		}

		internal int Error(int nCode)
		{
			if(nCode < 0)
				errorCode = nCode;
			return nCode;
		}

		internal void Register(Data4 oData)
		{
			lock(m_aOpen)
				m_aOpen.Add(oData);
		}

		internal void Unregister(Data4 oData)
		{
			lock(m_aOpen)
				m_aOpen.Remove(oData);
		}

		private List<Data4> m_aOpen = new List<Data4>();
	}
}
