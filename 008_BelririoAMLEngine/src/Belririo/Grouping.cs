/*
 * Tracks a grouping's processing state, recipient, attempt count and retry time in the database,
 * and hands groupings out to worker threads. GetNextGroupingIDToProcess serialises callers with a
 * static lock. It first walks a stored cursor through newly registered groupings, then falls back
 * to failed groupings that are due again. Each grouping it returns is marked Processing and has
 * its attempt count raised. After a send, SendingFailed schedules a retry from SENDING_STEPS or
 * gives up, and Resent puts a grouping back into the queue. Every setter writes the database
 * column before updating its field.
 */
using System;
using System.Collections;
using System.Threading;
using System.Diagnostics;

namespace Belririo
{
	namespace AML
	{
		namespace Engine
		{
			/// <summary>
			/// Summary description for Grouping.
			/// </summary>
			public class Grouping
			{
				/// <summary>
				/// Retry delays in minutes, indexed by attempt number minus one: 5 minutes, 15
				/// minutes, 1 hour, 12 hours, 1 day, then 4 days.
				/// </summary>
				static internal int[] SENDING_STEPS = new int[] {
					5,
					15,
					60,
					12*60,
					24*60,
					4*24*60};

				#region Grouping errors constants
				public enum Error
				{
					None = 0
				}
				#endregion

				#region Grouping states constants
				public enum State{
					Created = 0,
					PreparedToProcess = 1,
					Processing = 2,
					TemporarilyNotSent = 3,
					NotSent = 4,
					Done = 5};
				#endregion

				private SubscribeMethod m_eSubscribeMode;
				private DateTime m_dTime;
				private State m_eState = State.Created;
				private Error m_eError = Error.None;
				private int m_nID = -1;
				private int m_nRecipientID = -1;
				private int m_nAttempt = -1;

				/// <summary>
				/// Creates a new grouping row and loads it. The long overload creates one with a
				/// given ID, and the private int overload only reads an existing row.
				/// </summary>
				public Grouping()
				{
					Init(AML.Database.CreateGrouping());
				}

				internal Grouping(long nID)
				{
					Init(AML.Database.CreateGrouping((int)nID));
				}

				private Grouping(int nID)
				{
					Init(AML.Database.GetGroupingInfo(nID));
				}
			
				/// <summary>
				/// The row must contain every key below with the matching boxed type, or the
				/// unboxing casts throw.
				/// </summary>
				private void Init(Hashtable oTable)
				{
					m_nID = (int)oTable["ID"];
					m_eState = (State)oTable["STATE"];
					m_eError = (Error)oTable["ERRORTYPE"];
					m_nRecipientID = (int)oTable["RECIPIENT"];
					m_eSubscribeMode = (SubscribeMethod)oTable["SUBSMODE"];
					m_nAttempt = (int)oTable["ATTEMPT"];
					m_dTime = (DateTime)oTable["TIME"];
				}

				internal static Grouping GetGrouping(int nID)
				{
					return new Grouping(nID);
				}

				public MemberWaybill[] GetWaybills()
				{	      
					ArrayList oWaybills = AML.Database.GetWaybillsInGroup(ID);	       
					MemberWaybill[] oRetWaybills = new MemberWaybill[oWaybills.Count];
					int nRowPosition = 0;
					foreach (Hashtable oTable in oWaybills)
					{
						oRetWaybills[nRowPosition++] = MemberWaybill.GetWaybill(oTable);
					}
					return oRetWaybills;
				}

				#region Modification of globals

				static private object m_oNextGroupingLocker = new object();

				static private PerformanceCounter m_oMemoryPerformance = new PerformanceCounter("Memory", "% Committed Bytes In Use");

				/// <summary>
				/// The returned grouping comes with the stop-process lock still held as a reader,
				/// handed out through oRetLock. The caller owns that lock and has to release it
				/// after processing. When no grouping is handed out, each finally releases the lock
				/// itself. The method loops until it finds work, sleeping one second between
				/// rounds.
				/// </summary>
				static public Grouping GetNextGroupingIDToProcess(out ReaderWriterLock oRetLock)
				{
					Grouping oRetGrouping = null;
					oRetLock = null;

					lock(m_oNextGroupingLocker)
					{
						while(true)
						{
							// To sleep if the computer react slowly.
							while (m_oMemoryPerformance.NextValue() > 90)
							{
								Thread.Sleep(1000);
							}

							ReaderWriterLock oLock = AML.m_oStopProcess;
							oLock.AcquireReaderLock(Timeout.Infinite);
							try 
							{
								// The "GroupingToProcess" ID acts as a cursor over the grouping
								// table. Work remains while it is behind the last registered
								// grouping ID.
								int nLastIDReaded = AML.Database.GetLastID("GroupingToProcess");
								int nLastIDRegistered = AML.Database.GetLastID(Tables.Grouping);

								if (nLastIDReaded < nLastIDRegistered)
								{
									Hashtable oTable = AML.Database.GetGroupingInfo(nLastIDReaded + 1);
									if (oTable != null)
									{
										// Groupings already past PreparedToProcess, and missing
										// rows, are stepped over by advancing the cursor. A
										// grouping still in Created does not advance the cursor,
										// so the scan waits on it and checks failed groupings
										// instead.
										if ((State)oTable["STATE"] > State.PreparedToProcess)
										{
											AML.Database.GetNextID("GroupingToProcess");
											// This continue passes through the finally, which
											// releases the reader lock before the next round takes
											// it again.
											continue;
										}
										else if ((State)oTable["STATE"] == State.PreparedToProcess)
										{
											oRetGrouping = GetGrouping(AML.Database.GetNextID("GroupingToProcess"));
										
											oRetGrouping.SetState(State.Processing);
											oRetGrouping.AddAttempt();
											oRetLock = oLock;
											return oRetGrouping;
										}
									}
									else
									{
										AML.Database.GetNextID("GroupingToProcess");
									}
								}
							}
							finally
							{
								if (oRetLock == null)
								{
									oLock.ReleaseReaderLock();
								}
							}

							oLock.AcquireReaderLock(Timeout.Infinite);
							try 
							{
								int nFailedGroupingID = AML.Database.GetNextFailedGroupingToSend();
								if (nFailedGroupingID > 0)
								{
									oRetGrouping = GetGrouping(nFailedGroupingID);
									oRetGrouping.SetState(State.Processing);
									oRetGrouping.AddAttempt();
									oRetLock = oLock;
									return oRetGrouping;
								}
							}
							finally						
							{
								if (oRetLock == null)
								{
									oLock.ReleaseReaderLock();
								}
							}
							Thread.Sleep(1000);
						}
					}
				}
				#endregion

				#region Members modification

				internal void UntieMessages()
				{
					Recipient.RecountNextAdaptive(10);
					AML.Database.UntieGroupingMessage(ID);
				}

				/// <summary>
				/// If the cursor has already passed this grouping, it is moved back to this ID so
				/// the scan can pick the grouping up again.
				/// </summary>
				public void Resent()
				{
					SetState(State.PreparedToProcess);
					if (AML.Database.GetLastID("GroupingToProcess") >= ID)
					{
						AML.Database.SetNextID("GroupingToProcess", ID);
					}
				}

				/// <summary>
				/// m_nAttempt has already been raised when the grouping was handed out. Example:
				/// after the first attempt m_nAttempt is 1, so the retry comes after
				/// SENDING_STEPS[0] = 5 minutes. Once m_nAttempt reaches 6, the grouping becomes
				/// NotSent.
				/// </summary>
				internal void SendingFailed()
				{
					if (m_nAttempt < SENDING_STEPS.Length)
					{
						SetState(State.TemporarilyNotSent);
						SetTime(DateTime.Now+new TimeSpan(0,
							SENDING_STEPS[m_nAttempt-1],
							0));
					}
					else
					{
						SetState(State.NotSent);
						SetTime(DateTime.Now);
					}
				}

				internal void AddAttempt()
				{
					AML.Database.ChangeMember(Tables.Grouping, ID, "Attempt", m_nAttempt+1);
					m_nAttempt++;
				}

				internal void SetState(State eState)
				{
					AML.Database.ChangeMember(Tables.Grouping, ID, "State", (int)eState);
					m_eState = eState;
				}

				internal void SetRecipient(int nID)
				{
					AML.Database.ChangeMember(Tables.Grouping, ID, "Recipient", nID);
					m_nRecipientID = nID;
				}

				internal void SetTime(DateTime nNewDate)
				{
					AML.Database.ChangeMember(Tables.Grouping, ID, "Time", nNewDate);
					m_dTime = nNewDate;
				}

				internal void SetSubscibeMode(SubscribeMethod eMode)
				{
					AML.Database.ChangeMember(Tables.Grouping, ID, "SubsMode",
						((int)eMode).ToString());
					m_eSubscribeMode = eMode;
				}
				#endregion

				#region Members accessed
				public int ID
				{
					get {return m_nID;}
				}

				public State CurrentState
				{
					get {return m_eState;}
				}

				public Error ErrorType
				{
					get
					{
						return m_eError;
					}
				}

				public Member Recipient
				{
					get {return Member.GetMember(m_nRecipientID);}
				}

				public SubscribeMethod SubscribeMode
				{
					get {return m_eSubscribeMode;}
				}
				#endregion
			}
		}
	}
}
