using System;
using System.Windows;
using System.Collections;
using Belririo.Logger;

namespace Belririo.AML.Engine
{
	/// <summary>
	/// Стадия обработки сообщения для конкретного списка
	/// </summary>
	public class ListWaybill : Cached, IMessageContainer, IListContainer
	{
		/// <summary>
		/// Стадии прохождения статьи через заявки
		/// </summary>
		public enum States
		{
			/// <summary>
			/// Страница создана, обрабатывается
			/// </summary>
			Created,
			/// <summary>
			/// Ожидается одобрение модератора
			/// </summary>
			WaitingForModeration,
			/// <summary>
			/// Одобрение не получено
			/// </summary>
			Disapproved,
			/// <summary>
			/// Одобрение получено, нужно отправлять сообщения получателям
			/// </summary>
			Approved
		}

		/// <summary>
		/// Таймаут
		/// </summary>
		private DateTime	m_dTimeout;

		/// <summary>
		/// ID сообщения
		/// </summary>
		private int			m_nMessageID = -1;

		/// <summary>
		/// ID списка
		/// </summary>
		private int			m_nListID = -1;

		/// <summary>
		/// Стадия 
		/// </summary>
		private States		m_eState = States.Created;

		/// <summary>
		/// Было ли обработано успешно?
		/// </summary>
		private bool		m_bPostIncreased = false;

		/// <summary>
		/// Пустой объект.
		/// </summary>
		private ListWaybill()
		{

		}

		/// <summary>
		/// Создать объект для указанного письма и указанного списка
		/// </summary>
		/// <param name="oMessageWaybill">Объект юзера, который желает отправить статью</param>
		/// <param name="oList">Указанный список</param>
		internal ListWaybill(MessageWaybill oMessageWaybill, List oList)
		{
			// запоминаем ID
			int	nMessageID	= oMessageWaybill.Message.ID;
			// The cache key is the list ID then the message ID, each right-aligned to 10
			// characters, e.g. list 7, message 42 gives "         7        42".
			int nListID		= oList.ID;
			// ищем уже такие устройства в кэше
			if ((Cached.FindInCache("ListWaybill", ((int)oList.ID).ToString().PadLeft(10,' ')+
				((int)oMessageWaybill.Message.ID).ToString().PadLeft(10, ' '))!=null) || 
				(AML.Database.GetListWaybillInfo(nMessageID, nListID)!=null))
				// хо-хо, получается, уже создавали такой
				throw new UniqueException("The ListWaybill for the message with ID=" + nMessageID + " and the list ID=" + nListID + " yet exists");
			// все проверки прошли - создаем новую запись
			System.Collections.Hashtable oData = AML.Database.CreateListWaybill(oMessageWaybill.ID, oList.ID);
			// Init also adds the object to the cache, so later lookups by the same key return this
			// instance.
			Init(oData);
		}

		/// <summary>
		/// Инициировать объект из полученной хэш-таблицы
		/// </summary>
		/// <param name="oData">Данные</param>
		private void Init(Hashtable oData)
		{
			// запоминаем данные
			m_nMessageID		= (int)	oData[(object)"MESSAGE"];
			m_nListID			= (int)	oData[(object)"LIST"];
			m_eState			= (States)	oData[(object)"STATE"];
			m_dTimeout			= (DateTime)	oData[(object)"TIMEOUT"];
			m_bPostIncreased	= (bool) oData[(object)"POSTINCED"];
			// закачиваем в кэш
			AddToCache();
		}

		/// <summary>
		/// Одобрить или запретить статью для списка 
		/// </summary>
		/// <param name="bApprove">Если true, стадия меняется на разрешить, иначе - наоборот</param>
		/// <returns>Возвращает true, если операция выполнена, иначе - false</returns>
		internal bool Approve(bool bApprove)
		{
			lock (this)
			{
				// A waybill in a final state stays in it: approving or disapproving it again
				// returns false, so a second approval never queues the recipients twice.
				if ((State == States.Approved) || (State == States.Disapproved)) return false;
				if (bApprove)
				{
					// одобряем статью
					SetState(States.Approved);
					// добавление сообщения в очередь
					MemberWaybill.AttachToQueue(this);
				}
				else 
					SetState(States.Disapproved);
			}
			// все нормально, статья добавлена в очередь
			return true;
		}

		/// <summary>
		/// Получить страницу
		/// </summary>
		/// <param name="oTable">Данные</param>
		/// <returns>Объект страницы</returns>
		internal static ListWaybill GetWaybill(Hashtable oTable)
		{
			// сначала проверяем, может уже есть готовая
			ListWaybill		oWb = (ListWaybill)(Cached.FindInCache("ListWaybill", 
				oTable[(object)"LIST"].ToString().PadLeft(10, ' ') + 
				oTable[(object)"MESSAGE"].ToString().PadLeft(10, ' ')));

			if (oWb == null)
			{
				// нет, объекта нет. Создаем новый.
				oWb = new ListWaybill();
				// The row is not checked against the database here; a missing cache entry is built
				// straight from the supplied table.
				oWb.Init(oTable);
			}
			return oWb;
		}

		/// <summary>
		/// Получить готовую страницу с указанным ID
		/// </summary>
		/// <param name="nMessageWaybillID">ID страницы письма</param>
		/// <param name="nListID">ID списка</param>
		/// <returns>Объект страницы списка</returns>
		internal static ListWaybill GetWaybill(int nMessageWaybillID, int nListID)
		{
			// сначала проверяем, может уже есть готовая
			ListWaybill		oWb = (ListWaybill)(Cached.FindInCache("ListWaybill", 
				((int)nListID).ToString().PadLeft(10, ' ') + 
				((int)nMessageWaybillID).ToString().PadLeft(10, ' ')));

			if (oWb == null)
			{
				// нет, объекта нет. Создаем новый.
				oWb = new ListWaybill();
				// The instance is constructed before the lookup; when no row exists it is dropped
				// and null is returned.
				Hashtable oData = AML.Database.GetListWaybillInfo(nMessageWaybillID, nListID);
				if (oData == null) return null;
				oWb.Init(oData);
			}
			return oWb;
		}

		/// <summary>
		/// Прикрепление сообщения к очереди сообщений на обработку для каждого списка
		/// </summary>
		/// <param name="oMW">Страница, для которой нужно прикрепить сообщения в очереди</param>
		internal static void AttachToQueue(MessageWaybill oMW)
		{
			// нужно получить для указанной статьи все ListWaybill
			ArrayList	oData = AML.Database.FindListsForMessage(oMW.ID);
			// перебираем все полученные ссылки
			foreach (Hashtable oRow in oData)
			{
				ListWaybill oWb = GetWaybill(oRow);
				// проверяем, если этот список модерируемый
				if (oWb.List.Moderated(oMW.Message.Sender))
				{
					// Entering WaitingForModeration also stamps the approval deadline through
					// SetState, before any approval request goes out.
					oWb.SetState(States.WaitingForModeration);
					// проверяем, является ли модератор списка правильным, чтобы ему отправить сообщение
					bool	foundCorrectModerator = false;
					foreach (Member oMember in oWb.List.GetModerators())
					{
						// Every moderator whose report is accepted gets a request; the supervisor
						// is used only when no report was accepted.
						if (Transmitter.NewReport(Transmitter.ReportType.ModerationRequiredToModerator, oMember.MainEmailAddress, oWb.Message.BuildMessageWaybill(), oWb.List))
							foundCorrectModerator = true;
					}
					// а если не нашли для списка правильного модератора - то
					if (!foundCorrectModerator)
					{
						// лог
						Logger.Logger.LogMessage(LogLevel.Warning, "The approving for list " + oWb.List.Name + " is required, but the list has no valid moderators.");
						// отправка запроса на одобрение супервизору
						Transmitter.NewReport(Transmitter.ReportType.ModerationRequiredToModerator, oWb.List.Supervisor.MainEmailAddress, oWb.Message.BuildMessageWaybill(),oWb.List);
					}
					// отправляем юзеру сообщение о том, что все нормально
					Transmitter.NewReport(Transmitter.ReportType.ModerationRequiredToSender, oMW.Message.Sender.MainEmailAddress, oWb.Message.BuildMessageWaybill(), oWb.List);
				}
				else
				{
					// нет, сообщение одобрено автоматически
					// создай в очереди к каждому юзеру по recipientwaybill
					MemberWaybill.AttachToQueue(oWb);
				}
			}
		}

		/// <summary>
		/// Вызывается, когда сообшение упешно обработано и можно записать, какие списки прошло удачно.
		/// </summary>
		internal void SuccessfulyPosted()
		{
			// фиксируем в конфигурации
			try
			{
				lock(this)
				{
					// The flag is stored in the database, so the successful-post counter is raised
					// at most once per list and message, even across reloads.
					if (!PostIncreased)
					{
						Message.Sender.GetSubsriptionSettings(List).IncreaseSuccessfulPosts();
						// Set only after the counter call returns, so an exception there leaves
						// the flag false and a later call tries again.
						PostIncreased = true;
					}
				}
			}
			catch{}
		}

		/// <summary>
		/// Сообщение
		/// </summary>
		public Message	Message
		{
			get 
			{
				return Message.GetMessage(m_nMessageID);
			}
		}

		/// <summary>
		/// Список
		/// </summary>
		public List		List
		{
			get
			{
				return Engine.List.GetList(m_nListID);
			}
		}

		/// <summary>
		/// Стадия обработки списка
		/// </summary>
		public States	State
		{
			get
			{
				return m_eState;
			}
		}

		/// <summary>
		/// ID страницы
		/// </summary>
		public string	ID
		{
			// This string is both the cache key and the database key, so its format must stay the
			// same as the lookups in the constructor and GetWaybill.
			get { return ((int)m_nListID).ToString().PadLeft(10, ' ') + 
					  ((int)m_nMessageID).ToString().PadLeft(10, ' '); }
		}

		/// <summary>
		/// Было ли обработано успешно?
		/// </summary>
		private bool	PostIncreased
		{
			get { return m_bPostIncreased; }
			set 
			{
				lock(this)
				{
					// The database is written first, so a failed write leaves the in-memory flag
					// unchanged.
					AML.Database.ChangeMember(Tables.ListWaybill, ID, "PostInced", value?"1":"0");
					m_bPostIncreased = value;
				}
			}
		}

		/// <summary>
		/// Установка стадии
		/// </summary>
		/// <param name="eState">Стадия</param>
		protected void SetState(States eState)
		{
			// The database is written before the field, so if the write fails the object keeps its
			// previous state.
			AML.Database.ChangeMember(Tables.ListWaybill, ID, "State", ((int)eState).ToString());
			m_eState = eState;
			// если ждем модератора
			if (eState == States.WaitingForModeration) SetTimeout();
		}

		/// <summary>
		/// Установка таймаута
		/// </summary>
		protected void SetTimeout()
		{
			DateTime	oTime = DateTime.Now;
			List	oList = List;
			// Zero on the list means never expire; a negative list value defers to
			// AML.Instance.ListWaybillTimeout, where zero also means never.
			if ((oList.ApprovalTimeout == 0) || (oList.ApprovalTimeout < 0 && AML.Instance.ListWaybillTimeout == 0))
				// никогда
				oTime = DateTime.MaxValue;
			else
				oTime = oTime.AddHours((oList.ApprovalTimeout>=0)?oList.ApprovalTimeout:(Math.Abs(AML.Instance.ListWaybillTimeout)));
			AML.Database.ChangeMember(Tables.ListWaybill, ID, "Timeout", oTime);
			m_dTimeout = oTime;
		}

		/// <summary>
		/// ID для кэширования
		/// </summary>
		protected override string ItemID
		{
			get { return ID; }
		}

		/// <summary>
		/// Выдает строку - ID таблицы кэша
		/// </summary>
		protected override string TableID
		{
			get { return "ListWaybill"; }
		}
	}
}
