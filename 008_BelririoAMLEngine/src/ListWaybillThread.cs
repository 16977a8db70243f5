using System;
using System.Collections;
using System.Threading;

namespace Belririo.AML.Engine
{
	/// <summary>
	/// Переодическая проверка на то, не вышел ли таймаут для модерирования статей
	/// </summary>
	public class ListWaybillThread
	{
		/// <summary>
		/// Поток, который проверяет сообщения по таймауту
		/// </summary>
		static private Thread		m_oThread;
		/// <summary>
		/// Прекращать ли работу потока?
		/// </summary>
		static private bool			m_bCancel;
		/// <summary>
		/// Интервал вызовов проверки таймаутов по сообщениям
		/// </summary>
		static private TimeSpan		m_oInterval;

		/// <summary>
		/// Пустой объект
		/// </summary>
		private ListWaybillThread()
		{

		}

		/// <summary>
		/// Starts the thread that checks the moderation timeouts once a minute.
		/// </summary>
		static ListWaybillThread()
		{
			m_oInterval = new TimeSpan(0, 1, 0);
			m_oThread = new Thread(new ThreadStart(Start));
			m_oThread.IsBackground = true;
			m_oThread.Name = "Checking of moderation timeouts";
			m_oThread.Start();
		}

		/// <summary>
		/// Стартует поток, который проверяет сообщения по таймауту
		/// </summary>
		static private void Start()
		{
			// m_bCancel is only read here, so the loop ends only when the thread is aborted; a
			// pass that throws is swallowed inside DoCheck, so the loop keeps running.
			while (!m_bCancel)
			{
				DoCheck();
				Thread.Sleep(m_oInterval);
			}
		}

		/// <summary>
		/// Провести процедуру проверки таймаутов
		/// </summary>
		static private void DoCheck()
		{
			try
			{
				// блокировка остановки процесса: читатель
				ReaderWriterLock oStopProcess = AML.m_oStopProcess;
				// Holding the reader side of AML.m_oStopProcess lets several checks run together
				// while any writer waits until this pass has finished approving.
				oStopProcess.AcquireReaderLock(-1);
				try
				{
					// получить все статьи у которых наступил таймаут и завершить им обработку - выдать сообщения всем остальным
					ArrayList	oData = AML.Database.GetListWaybillsReachedTimeout();
					// перебираем их
					foreach (Hashtable oRow in oData)
					{
						// получаем страницу
						ListWaybill			oWb = ListWaybill.GetWaybill(oRow);
						// An expired message is approved rather than rejected; a waybill that was
						// disapproved meanwhile makes Approve return false and is left as it is.
						oWb.Approve(true);
					}
				}
				finally
				{
					oStopProcess.ReleaseReaderLock();
				}
			}
			catch
			{}
		}

		/// <summary>
		/// Толкнуть таймер - он сработает немедленно
		/// </summary>
		static public void Touch()
		{

		}

		/// <summary>
		/// Закончить работу и освободить ресурсы
		/// </summary>
		static public void Dispose()
		{
			try
			{
				// прекращаем работу
				lock(m_oThread)
				{
					while (m_oThread.ThreadState == ThreadState.Running) Thread.Sleep(10);
					// Waits while the thread is Running and aborts it once it leaves that state,
					// which normally means during Thread.Sleep.
					m_oThread.Abort();
					m_oThread = null;
				}
			}
			catch
			{}
		}
	}
}
