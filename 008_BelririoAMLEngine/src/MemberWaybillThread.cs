/*
 * Runs a background thread that, once a minute, asks the database to build due digests and then
 * due adaptive deliveries. Each build runs under a reader lock on the engine's m_oStopProcess. The
 * static constructor starts the thread on first use of the class, which is all calling Touch does;
 * Dispose aborts the thread.
 */
using System;
using System.Threading;
using Belririo.Logger;

namespace Belririo.AML.Engine
{
	#region MemberWaybillThread
	public class MemberWaybillThread
	{
		private MemberWaybillThread() { }

		/// <summary>
		/// Starts the thread that builds the due digests and adaptives once a minute.
		/// </summary>
		static MemberWaybillThread()
		{
			m_oInterval = new TimeSpan(0, 1, 0);
			m_oThread = new Thread(new ThreadStart(Start));
			m_oThread.IsBackground = true;
			m_oThread.Name = "Building of digests and adaptives";
			m_oThread.Start();
		}

		private static void Start()
		{
			while (!m_bCancel)
			{
				DoCheck();
				Thread.Sleep (m_oInterval);
			}
		}

		/// <summary>
		/// Taking the reader lock separately for each build lets a writer on m_oStopProcess get in
		/// between them. Any exception is swallowed so the loop keeps running.
		/// </summary>
		private static void DoCheck()
		{
			try
			{
				AML.m_oStopProcess.AcquireReaderLock(-1);
				try
				{
					AML.Database.BuildDigests (new NextDelegate (MemberListSettings.NextDigestCalculation));
				}
				finally
				{
					AML.m_oStopProcess.ReleaseReaderLock();
				}

				AML.m_oStopProcess.AcquireReaderLock(-1);
				try
				{
					AML.Database.BuildAdaptives();
				}
				finally
				{
					AML.m_oStopProcess.ReleaseReaderLock();
				}
			}
			catch
			{}
		}

		public static void Touch()
		{}
	
		public static void Dispose()
		{
			try
			{
				lock (m_oThread)
				{
					while (m_oThread.ThreadState == ThreadState.Unstarted)
					{
						Thread.Sleep (10);
					}
					m_oThread.Abort();
					m_oThread = null;
				}
			}
			catch {}
		}

		// Variables

		private static Thread m_oThread;
		private static bool m_bCancel;
		private static TimeSpan m_oInterval;
	}
	#endregion
}
