/*
 * Runs a static pool of background worker threads that each take the next grouping of waybills,
 * build one mail for it and send it over SMTP, and also builds and sends system reports. The
 * static constructor sizes the pool from the configured thread count and starts a timer. The
 * timer's callback aborts any worker that has not checkpointed within the keep-alive period while
 * not waiting, rolls back its grouping and starts a new worker in the same slot. A worker holds
 * the monitor of its own ThreadInfo while busy and releases it while Waiting, so DropThread can
 * wait on that monitor for a point where stopping is harmless. SendMessages picks a builder by
 * subscribe mode and tries the recipient's addresses in turn, SendMessage adds demo text, signing
 * and encryption before handing the source to the SMTP component, and NewReport fills a template
 * context through SetReportSpecifics and sends the report to the requested address and the
 * member's other addresses.
 */
using System;
using System.Text;
using System.Collections;
using System.Threading;
using System.IO;

using QuaviTia;

using Belririo.Logger;
using Belririo.Security.Cryptography;
using Belririo.LicenceManager;
using Belririo.AML.Engine.Templates;
using Belririo.SecureMail;
using Belririo.SecureMail.Tree;

namespace Belririo.AML.Engine
{
    public partial class Transmitter
    {
        #region Thread pool

	    /// <summary>
	    /// Stages a worker passes through for one grouping. DropThread compares them with "&lt;",
	    /// so their declaration order matters.
	    /// </summary>
	    internal enum ProcessState
	    {
		    /// <summary>
		    /// Set by CreateThread before the thread runs and kept until the worker first reaches
		    /// its loop.
		    /// </summary>
		    Starting,
		    /// <summary>
		    /// Set at the top of each loop pass before the next grouping is requested. The checker
		    /// never treats a worker in this state as stuck, and SetThreadState releases the slot's
		    /// monitor on entering it.
		    /// </summary>
		    Waiting,
		    /// <summary>
		    /// Set by SendMessages before the mail is composed. A stuck worker in this state makes
		    /// the checker call SendingFailed on its grouping.
		    /// </summary>
		    Building,
		    /// <summary>
		    /// Set just before each SMTP attempt, once per address tried.
		    /// </summary>
		    Sending,
		    /// <summary>
		    /// Set after a successful send. From here on DropThread no longer puts the grouping
		    /// back for processing.
		    /// </summary>
		    Sent,
            /// <summary>
            /// Set once the worker loop has ended normally, which lets DropThread clear the slot
            /// without aborting.
            /// </summary>
            Finished 
	    }

        /// <summary>
        /// Per-slot record of one worker. The instance itself is the monitor that the worker holds
        /// while busy and that DropThread tries to take.
        /// </summary>
        private class ThreadInfo
        {
            /// <summary>
            /// Read by the checker and by DropThread without the slot monitor, and written through
            /// SetThreadState.
            /// </summary>
            public ProcessState   State = ProcessState.Starting;
            /// <summary>
            /// -1 means no grouping is assigned. It is set after a grouping is taken and reset once
            /// it has been handled.
            /// </summary>
            public int            GroupingID = -1;
            /// <summary>
            /// Kept as an int so DropThread can set it with Interlocked.Exchange. Any nonzero value
            /// ends the worker loop at its next check.
            /// </summary>
            public int            Stop = 0;
            /// <summary>
            /// The worker looks up its own slot by comparing this reference with
            /// Thread.CurrentThread.
            /// </summary>
            public System.Threading.Thread Thread;

            /// <summary>
            /// Refreshed by SetThreadState and Touch. The checker measures the keep-alive timeout
            /// from it.
            /// </summary>
            public DateTime LastCheckPoint;
            /// <summary>
            /// Only refreshes LastCheckPoint. The two arguments do not affect it.
            /// </summary>
            public void Touch(int n1, int n2)
            {
                LastCheckPoint = DateTime.Now;
            }
        }

        /// <summary>
        /// Pool slots. A slot is null once its worker has been dropped or has finished. The whole
        /// array is replaced under m_oArrayLock and set to null by Dispose.
        /// </summary>
        private static ThreadInfo[] m_aThreads = null;
        /// <summary>
        /// 30 seconds, the wait DropThread allows on each attempt to take a worker's monitor.
        /// </summary>
        private static TimeSpan m_oThreadTimeOut = new TimeSpan(0, 0, 30);
        /// <summary>
        /// Guards resizing of m_aThreads, the checker's scan and Dispose, so none of them see the
        /// array half-changed.
        /// </summary>
        private static object m_oArrayLock = new object();
        
        #endregion

	    /// <summary>
	    /// Private, so the class is used only through its static members.
	    /// </summary>
	    private Transmitter() {}

	    /// <summary>
	    /// Starts the pool of transmitting threads and the checker (Touch invokes this).
	    /// </summary>
	    static Transmitter()
	    {
		    // An empty array makes ChangeNumberOfThreads treat every slot as new and create a
		    // worker for each one.
		    m_aThreads = new ThreadInfo[0];
		    ChangeNumberOfThreads();
		    // Static field initializers run before this body, so the 15-second interval is already
		    // set here. The first check runs one interval after start, and then once per interval.
		    m_oChecker = new Timer( new TimerCallback( CheckerFunction ), null, m_dThreadCheckingInterval, m_dThreadCheckingInterval );
	    }
	    
	    /// <summary>
	    /// Resizes the pool to AML.Instance.TransmitterThreads, with at least one slot. Example:
	    /// going from 4 to 2 copies slots 0–1 and drops slots 2–3; going from 2 to 4 copies slots
	    /// 0–1 and creates workers in slots 2–3.
	    /// </summary>
	    internal static void ChangeNumberOfThreads()
        {
            lock (m_oArrayLock)
            {
                int nOldArraySize, nNewArraySize;
                ThreadInfo[] oNewArray;

                nOldArraySize = m_aThreads.Length;

                // Zero or a negative setting still gives one worker.
                if (AML.Instance.TransmitterThreads > 0)
                    oNewArray = new ThreadInfo[ AML.Instance.TransmitterThreads ];
                else
                    oNewArray = new ThreadInfo[ 1 ];

                nNewArraySize = oNewArray.Length;

                // Counts down from min(new, old) − 1 to 0. The test reads i before decrementing
                // it, so i = 2 copies slots 1 and 0.
                for (int i=Math.Min(nNewArraySize, nOldArraySize); (i--)>0;)
                    oNewArray[i] = m_aThreads[i];

                // Dropping happens before the swap because DropThread indexes m_aThreads, which
                // still holds the old, longer array here.
                for (int i=nNewArraySize; i<nOldArraySize; i++)
                    Transmitter.DropThread(i);
                    
                m_aThreads = oNewArray;

                // Creating happens after the swap because CreateThread writes into m_aThreads,
                // which must already be the longer array.
                for (int i=nOldArraySize; i<nNewArraySize; i++)
                    Transmitter.CreateThread(i);
            }
        }

        #region Threads checking

        private static Random Randomizer = new Random();

        /// <summary>
        /// Periodic health check. It also serves as the lock object for CheckerFunction and
        /// Dispose, and is set to null when the pool is disposed.
        /// </summary>
        private static Timer m_oChecker = null;
        /// <summary>
        /// A worker that is not Waiting and has not checkpointed for 5 minutes is treated as stuck.
        /// </summary>
        private static TimeSpan m_dThreadKeepAliveTimeout = new TimeSpan(0, 5, 0);
        /// <summary>
        /// 15 seconds between health checks.
        /// </summary>
        private static TimeSpan m_dThreadCheckingInterval = new TimeSpan(0, 0, 15);

        /// <summary>
        /// Timer callback. It scans every slot under m_oArrayLock and replaces workers that look
        /// stuck.
        /// </summary>
        private static void CheckerFunction(Object o)
        {
	        // Dispose sets the timer to null, so a callback that fires afterwards does nothing.
	        if( m_oChecker != null )
	        {
		        lock( m_oChecker )
		        {
			        // Stops the timer while the scan runs so that a slow scan cannot overlap the
			        // next callback. The finally block starts it again with the same interval.
			        m_oChecker.Change( -1, -1 );
				        
			        try
			        {
				        lock( m_oArrayLock )
				        {
					        // A slot that DropThread has set to null would throw here. The
					        // exception passes through the finally and leaves the timer restarted.
					        for( int nThread = 0; nThread < m_aThreads.Length; nThread++)
					        {
						        ThreadInfo oInfo = m_aThreads[nThread];

						        // Checking avability of the thread:
						        // Look at time spent from the last chackpoint and looking
						        // if the thread is not waits. If thread waits it is okay.
							        
						        if( DateTime.Now - oInfo.LastCheckPoint > m_dThreadKeepAliveTimeout &&
                                    oInfo.State != ProcessState.Waiting )
						        {
							        // The thread should be killed

							        try
							        {
								        Logger.Logger.LogMessage( Belririo.Logger.LogLevel.Warning, 
                                            "Transmitter: The thread with no. " + nThread + " in the state "
                                            + oInfo.State + " processing the grouping with ID " +
									        oInfo.GroupingID + " not responds. The thread will be aborted a and ne thread will be started.");
								        // Any exception from aborting is ignored, so the slot is
								        // still rolled back and replaced.
								        oInfo.Thread.Abort();
							        }
							        catch
							        {
							        }
								
							        // Just roll back the grouping state
							        switch (oInfo.State)
							        {
                                        // In these two states the grouping was taken but not yet
                                        // sent, so SendingFailed returns it for a later try.
                                        case ProcessState.Building:
                                        case ProcessState.Sending:

								            // The ID stays valid here because SendMessages runs
								            // while GroupingID is still set, and the worker resets
								            // it only afterwards.
								            Grouping oGrouping = Grouping.GetGrouping( oInfo.GroupingID );
								            oGrouping.SendingFailed();
											
								            break;
											
                                        // No grouping is in progress in these states: none was
                                        // taken yet, or it has already been sent.
                                        case ProcessState.Starting:
                                        case ProcessState.Waiting:
                                        case ProcessState.Sent:
                                        case ProcessState.Finished:
                                            break;
							        }

							        // Puts a new ThreadInfo in the slot. If the old thread
							        // survives the abort, its loop condition no longer matches the
							        // slot's Thread and it leaves the loop.
							        CreateThread( nThread );
						        }
					        }
				        }
			        }
			        finally
			        {
				        m_oChecker.Change( m_dThreadCheckingInterval, 
					        m_dThreadCheckingInterval );
			        }
		        }
	        }
        }
	    #endregion

	    #region Managing functions
        /// <summary>
        /// Fills a slot with a new background worker so it does not keep the process alive. It
        /// always returns true.
        /// </summary>
        private static bool CreateThread(int nIndex)
	    {
		    m_aThreads[nIndex] = new ThreadInfo();
            // The Thread must be stored in the slot before Start, because ThreadFunction finds its
            // slot by comparing this reference.
            m_aThreads[nIndex].Thread = new Thread( new ThreadStart(Transmitter.ThreadFunction) );
		    m_aThreads[nIndex].Thread.IsBackground = true;
            m_aThreads[nIndex].Thread.Name = "The thread for transmittion no. " + nIndex;

		    // These match the field defaults and make the starting values explicit.
		    m_aThreads[nIndex].State   = ProcessState.Starting;
		    m_aThreads[nIndex].GroupingID  = -1;
		    m_aThreads[nIndex].Stop  = 0;

		    m_aThreads[nIndex].Thread.Start();

		    return true;
	    }

	    /// <summary>
	    /// Stops one worker. It asks the worker to stop, waits for a moment when the worker is idle
	    /// or done, and otherwise aborts it and requeues any grouping it had not sent. A null slot
	    /// is left as it is.
	    /// </summary>
	    private static void DropThread(int nIndex)
	    {
		    if( m_aThreads[nIndex] == null )
		    {
			    return;
		    }

		    // The worker sees the flag at its next loop check, after the current grouping is done.
		    System.Threading.Interlocked.Exchange( ref m_aThreads[nIndex].Stop , 1);
			
		    // Each pass waits up to 30 seconds for the slot's monitor, which a worker releases
		    // only while Waiting or after finishing. If TryEnter times out, the loop ends and the
		    // abort below follows.
		    while( m_aThreads[nIndex] != null && m_aThreads[nIndex].Thread.IsAlive && 
			    System.Threading.Monitor.TryEnter( m_aThreads[nIndex], m_oThreadTimeOut ) )
		    {
			    try 
			    {
				    // A Waiting worker has no grouping in progress, so it can be aborted below
				    // without losing work.
				    if( m_aThreads[nIndex].State == ProcessState.Waiting )
				    {
					    break;
				    }
				    else if ( m_aThreads[nIndex].State == ProcessState.Finished)
				    {
					    // The worker ended by itself, so nothing remains to abort or roll back.
					    m_aThreads[nIndex] = null;
					    break;
				    }
				
				    // Other status means that not finished job is here
			    }
			    finally
			    {
				    // Releases the monitor taken by TryEnter on every pass, including the passes
				    // that break.
				    System.Threading.Monitor.Exit( m_aThreads[nIndex] );
			    }
		    }

		    // Reached when the worker is idle, stuck, or could not be locked in time.
		    if( m_aThreads[nIndex] != null )
		    {
			    if( m_aThreads[nIndex].Thread.IsAlive )
			    {
				    m_aThreads[nIndex].Thread.Abort();
			    }

			    // The order Starting < Waiting < Building < Sending < Sent means "not yet sent".
			    // With a grouping assigned, it is set back to PreparedToProcess and its ID is
			    // recorded as the next grouping to process.
			    if( m_aThreads[nIndex].State < ProcessState.Sent &&
				    m_aThreads[nIndex].GroupingID > -1 )
			    {
				    Grouping.GetGrouping( m_aThreads[nIndex].GroupingID ).SetState(
					    Grouping.State.PreparedToProcess );

				    AML.Database.SetNextID( "GroupingToProcess" ,
					    Grouping.GetGrouping( m_aThreads[nIndex].GroupingID ).ID );
			    }


			    m_aThreads[nIndex] = null;
		    }
	    }

	    #endregion

	    #region Thread states

	    /// <summary>
	    /// Changes a worker's state and checkpoint and keeps its monitor held in busy states.
	    /// Example: from Waiting to Building it enters, sets, exits and enters again, so the
	    /// monitor is held once. From Sent to Waiting it exits and does not enter again, so the
	    /// monitor is free.
	    /// </summary>
	    internal static void SetThreadState( int nIndex, ProcessState eState )
	    {
		    // The monitor is not held while Waiting, so it is taken here to make the Exit below
		    // balanced.
		    if( m_aThreads[nIndex].State == ProcessState.Waiting )
		    {
			    System.Threading.Monitor.Enter( m_aThreads[nIndex] );
		    }

		    m_aThreads[nIndex].State     = eState;
		    m_aThreads[nIndex].LastCheckPoint = DateTime.Now;

		    // Drops the hold taken here or held from the previous busy state.
		    System.Threading.Monitor.Exit( m_aThreads[nIndex] );

		    if ( eState != ProcessState.Waiting &&
			    eState != ProcessState.Finished )
		    {
			    // Busy states keep the monitor so DropThread's TryEnter waits until the worker
			    // returns to Waiting.
			    System.Threading.Monitor.Enter( m_aThreads[nIndex] );

			    // Until we need lock the object, we will let it.
		    }

	    }

	    /// <summary>
	    /// Written without the slot monitor and read by the checker and DropThread to find the
	    /// grouping to roll back.
	    /// </summary>
	    internal static void  SetThreadGroupingID( int nIndex, int nGroupingID )
	    {
		    m_aThreads[nIndex].GroupingID = nGroupingID;
	    }

	    #endregion

	    #region Thread function

	    /// <summary>
	    /// Worker loop. It finds its own slot, then repeatedly waits for a grouping, sends it and
	    /// marks it Done, until stopped or replaced.
	    /// </summary>
	    private static void ThreadFunction()
	    {
		    int nThreadIndex = -1;
		    
		    // The slot must already hold this Thread, which CreateThread ensures by storing it
		    // before Start.
		    for( nThreadIndex = 0; nThreadIndex < m_aThreads.Length; nThreadIndex++ )
		    {
			    if( m_aThreads[nThreadIndex].Thread.Equals( Thread.CurrentThread ) )
			    {
				    break;
			    }
		    }

		    // No matching slot was found, for example because the slot was replaced before this
		    // thread ran. The thread ends without touching the pool.
		    if( nThreadIndex >= m_aThreads.Length )
		    {
			    return;
		    }

		    // Held from Starting until the first switch to Waiting, matching the protocol in
		    // SetThreadState.
		    System.Threading.Monitor.Enter( m_aThreads[nThreadIndex] );

		    try
		    {
			    // The loop ends when the pool is disposed, the slot is cleared or replaced, or
			    // Stop is set.
			    while( m_aThreads != null && m_aThreads[nThreadIndex] != null &&
				    m_aThreads[nThreadIndex].Thread.Equals( Thread.CurrentThread ) &&
				    m_aThreads[nThreadIndex].Stop == 0 )
			    {
				    // Iterate thread

				    try 
				    {
					    // Releases the monitor, so DropThread can take it while this worker waits
					    // for work.
					    SetThreadState( nThreadIndex, ProcessState.Waiting );

					    ReaderWriterLock oLock = null;
					    Grouping oGrouping = null;

					    try
					    {
						    
						    // The reader lock returned with the grouping is held during sending
						    // and released in the finally block, even when sending throws.
						    oGrouping = Grouping.GetNextGroupingIDToProcess( out oLock );

						    SetThreadGroupingID( nThreadIndex, oGrouping.ID );

						    // A false result leaves the state to SendMessages, which has already
						    // called SendingFailed for pool sends.
						    if( SendMessages( oGrouping , nThreadIndex ) )
						    {
							    oGrouping.SetState( Grouping.State.Done );
							    oGrouping.SetTime(  DateTime.Now );
						    }

						    // Cleared so the checker and DropThread no longer roll back a grouping
						    // that has been handled.
						    m_aThreads[nThreadIndex].GroupingID = -1;
					    }
					    finally
					    {
						    if ( oLock != null )
						    {
							    oLock.ReleaseReaderLock();
						    }
					    }

				    }
				    catch
				    {
				    }

			    }

			    #region Freeing of the thread resource

			    // If exited sucessfully - we finished it all
			    if( m_aThreads != null  &&
				    m_aThreads[nThreadIndex] != null &&
				    m_aThreads[nThreadIndex].Equals( Thread.CurrentThread ) )
			    {
				    // Finished lets DropThread clear the slot instead of aborting.
				    SetThreadState( nThreadIndex, ProcessState.Finished );

				    // This will make the monitor locked
				    // otherwise - thread will be terminated as
				    // locked with itself.
				    System.Threading.Monitor.Exit( m_aThreads[nThreadIndex] );

				    // Frees the slot after the worker has released its monitor.
				    m_aThreads[nThreadIndex] = null;
			    }

			    // otherwise - we should not touch data as it was changed
			    // in rntrying
			
			    #endregion
		    }
		    finally 
		    {
			    // The sanity check
			    try	
			    {
				    // Releases any hold still left after an exception or an early exit. The
				    // exception thrown when the monitor is not held, or when the array is gone, is
				    // ignored.
				    System.Threading.Monitor.Exit( m_aThreads[nThreadIndex] );
			    }
			    catch
			    {
			    }

		    }

	    }

	    #endregion

        #region Building a source
        /// <summary>
        /// Builds the mail for a digest or adaptive grouping. An adaptive grouping with a single
        /// waybill is sent as a direct mail. Otherwise the body comes from a multi-message
        /// template, each waybill's source is attached, and bSign reports whether signing is
        /// wanted.
        /// </summary>
        private static Mail GetSourceForDigestAdaptiveMode(
            Grouping oGrouping,
            bool     bAdaptive,
            string   strEmailToUse, out bool bSign)
        {
            // A one-waybill adaptive grouping is built exactly like a direct mail, including the
            // From, ReplyTo and signing rules of the list.
            if (bAdaptive &&
                oGrouping.GetWaybills().Length == 1)
                return GetSourceForDirectMode(oGrouping, strEmailToUse, out bSign);

            // Making a hashtable for adaptive mode message
            Hashtable oTable = new Hashtable();
            oTable["SubscriptionMethod"] = SubscribeMethod.Direct; 
            oTable["Grouping"] = oGrouping;
            oTable["Messages"] = oGrouping.GetWaybills();
            // Uses the first waybill. SendMessages has already returned for an empty grouping, so
            // index 0 exists here.
            oTable["Message"] = (oTable["Messages"] as MemberWaybill[])[0];
            oTable["List"] = (oTable["Message"] as MemberWaybill).FirstList;
            oTable["Recipient"] = oGrouping.Recipient;
            oTable["RecipientEmail"] = strEmailToUse;
            // The conditional binds before the concatenation. An adaptive mail gets "Adaptive",
            // and a digest of a list named News gets "Digest News".
            oTable["Subject"] = bAdaptive ? "Adaptive" : "Digest " + (oTable["List"] as List).Name;
            oTable["CompositionDateTime"] = DateTime.Now;
            oTable["ContentType"] = "text/html";
            oTable["HTML"] = "html";
            // In Adaptive mode (HTML digest)
            // the signing must be set to if possible always.
            // The signing by list is not allowed too

            Template oGeneralTemplate = null;

            // Obtaining the template
            List oList = (List)oTable["List"];

            // The starting value is overwritten in both branches below. MIMEMultiPart members get
            // MIMEMulti.html, and all other members get NormalMulti.html.
            string strTemplate = @"MIMEMulti.html";
            if (oGrouping.Recipient.MessageAggregationMethod ==
                Member.MessageAggregationMethods.MIMEMultiPart)
                strTemplate = @"MIMEMulti.html";
            else
                strTemplate = @"NormalMulti.html";

            // Stays false when the chosen mode is neither IfPossible nor Always.
            bSign=false;

            if (!bAdaptive)
            {
                // The list's own template is tried first; the general one is used when it has none.
                oGeneralTemplate = Template.GetTemplate(oList.ID + Path.DirectorySeparatorChar +
                                                strTemplate,
                                                false /* Existing only*/ );

                // Digest mails follow the list's signing mode, and IfSignedBySender is not
                // honoured here.
                bSign = (oList.Signing == SigningModes.IfPossible || oList.Signing == SigningModes.Always);
            }
            else
            {
                // Adaptive mails combine several lists, so the server-wide mode decides.
                bSign = (AML.Instance.SigningMode == SigningModes.IfPossible || AML.Instance.SigningMode == SigningModes.Always);
            }


            // Used when the list has no template of its own, and always used in adaptive mode.
            if (oGeneralTemplate == null)
                oGeneralTemplate = Template.GetTemplate(strTemplate);

            string strBody = null;
            // A missing or empty template leaves the body out, so the mail then carries only the
            // attachments.
            if (oGeneralTemplate != null &&
                !oGeneralTemplate.IsEmpty)
                strBody = oGeneralTemplate.Process(oTable);       
     
            //----------------------------------

            Mail oMail = new Mail();

            // A digest is sent from the list. ReplyTo points at the list for any ReplyTo setting
            // other than NotSet.
            if (!bAdaptive)
            {
                oMail.From = new EmailAddressTuple(oList.Name, oList.Email);
                if (oList.ReplyToField != List.ReplyToFields.NotSet)
                    oMail.ReplyTo = new EmailAddressTuple(oList.Name, oList.Email);
            }
            else
            {
                // An adaptive mail spans lists, so it is sent from the server's own identity.
                oMail.From = new EmailAddressTuple(AML.Instance.DisplayEmailName, AML.Instance.MailFromAddress);
            }
            oMail.To = new EmailAddressTupleCollection();
            // The member's full name is paired with the address currently being tried, which need
            // not be their main address.
            oMail.To.Add( new EmailAddressTuple( oGrouping.Recipient.FullName, strEmailToUse) );
            
            oMail.Subject = oTable["Subject"] as string;

            AttachmentsTreeNodesContainer oNodesContainer = new AttachmentsTreeNodesContainer();

			// The body is added first, so it comes before the message attachments.
			if( strBody != null )
			{
                oNodesContainer.AddSubnodes(
					new Attachment[]
					{
						new Attachment( oTable["ContentType"] as string, 
							TransferEncodings.Binary, 
							System.Text.Encoding.UTF8,
							strBody )
					}
				);
			}
			
			// Bodytext was attached

            if (oGrouping.Recipient.MessageAggregationMethod != Member.MessageAggregationMethods.ContinuosText)
                foreach (MemberWaybill ows in oTable["Messages"] as MemberWaybill[] )
                {
			    
				    // adding big message attachments

				    oNodesContainer.AddSubnodes(	
					    new SourceAttachment[]
					    { 
						    new SourceAttachment( 
							MessageSource.GetSourceForSending( ows.Message.ID ) )
					    }
				    );
			    }
        			
		    // The mail's root is the container even when it ends up empty.
		    oMail.Root = oNodesContainer;

		    return oMail;
        }

        /// <summary>
        /// Builds the mail for a single message. The list's template wraps it when one exists;
        /// otherwise the original message source is sent as the whole mail. It returns null when
        /// the grouping has no waybills.
        /// </summary>
        private static Mail GetSourceForDirectMode( Grouping oGrouping,
            string strEmailToUse, out bool  bSign)
        {
            bSign = false;

            // Making a hashtable for direct-mode message
            Hashtable oTable = new Hashtable();
            oTable["SubscriptionMethod"] = SubscribeMethod.Direct; 
            oTable["Grouping"] = oGrouping;
            oTable["Messages"] = oGrouping.GetWaybills();
            // The null return happens before any field of the mail is set.
            if( (oTable["Messages"] as MemberWaybill[]).Length < 1 ) 
            {
                return null; 
            }
            oTable["Message"] = (oTable["Messages"] as MemberWaybill[])[0];
            oTable["List"] = (oTable["Message"] as MemberWaybill).FirstList;
            oTable["Recipient"] = oGrouping.Recipient;
            oTable["RecipientEmail"] = strEmailToUse;
            // The mail keeps the subject of the original message.
            oTable["Subject"] = oGrouping.GetWaybills()[0].Message.Subject;
            oTable["CompositionDateTime"] = DateTime.Now;
            oTable["ContentType"] = "text/html";
            oTable["HTML"] = "html";

            // Obtaining the template
            List oList = (List)oTable["List"];
            string strTemplate;

            // MIMEMultiPart members get MIMESingle.html, and all others get NormalSingle.html.
            if (oGrouping.Recipient.MessageAggregationMethod ==
                Member.MessageAggregationMethods.MIMEMultiPart)
                strTemplate = @"MIMESingle.html";
            else
                strTemplate = @"NormalSingle.html";

            // The list-specific template is tried first, and the general one is the fallback.
            Template oGeneralTemplate = Template.GetTemplate(oList.ID + 
                    Path.DirectorySeparatorChar + strTemplate,
                false /* Existing only*/  );
            if( oGeneralTemplate == null )
                oGeneralTemplate = Template.GetTemplate(strTemplate);

            string strBody = null;
            // An empty template counts as none and leads to the raw-source branch below.
            if (oGeneralTemplate != null &&
                !oGeneralTemplate.IsEmpty)
                strBody = oGeneralTemplate.Process(oTable);       
      

            //----------------------------------
            bSign = oList.Signing == SigningModes.IfPossible || oList.Signing == SigningModes.Always ||
                (oList.Signing == SigningModes.IfSignedBySender && (oTable["Message"] as MemberWaybill).Message.SMIMESignatureState == StateOfSignature.OK);

            // With IfSignedBySender, signing is requested only when the first message's S/MIME
            // signature checked OK.
            Mail oMail = new Mail();
            
            // FromField picks the sender shown: the list, the original author, or the server
            // identity for any other value.
            switch ((((oTable["List"]as List).FromField)))
            {
                case List.FromFields.List:
                    oMail.From = new EmailAddressTuple((oTable["List"] as List).Name, (oTable["List"] as List).Email);
                    break;

                case List.FromFields.Sender:
                   oMail.From= new EmailAddressTuple((oTable["Message"] as IMessageContainer).Message.Sender.FullName, (oTable["Message"] as IMessageContainer).Message.Sender.MainEmailAddress);
                    break;

                default:
                    oMail.From=new EmailAddressTuple( AML.Instance.DisplayEmailName, AML.Instance.MailFromAddress);
                    break;
            }                
                
            // Only List and Sender set a ReplyTo. Any other value leaves it unset.
            switch ((((oTable["List"]as List).ReplyToField)))
            {
                case List.ReplyToFields.List:
                    oMail.ReplyTo = new EmailAddressTuple((oTable["List"] as List).Name, (oTable["List"] as List).Email);
                    break;

                case List.ReplyToFields.Sender:
                    oMail.ReplyTo=new EmailAddressTuple((oTable["Message"] as IMessageContainer).Message.Sender.FullName, (oTable["Message"] as IMessageContainer).Message.Sender.MainEmailAddress);
                    break;
            }


            oMail.To = new EmailAddressTupleCollection();
            oMail.To.Add( new EmailAddressTuple( oGrouping.Recipient.FullName, strEmailToUse) );
            
            oMail.Subject = oTable["Subject"] as string;

			// With a body, the mail is the body plus the message sources. Without one, the first
			// message's source becomes the whole mail.
			if( strBody != null )
			{
				AttachmentsTreeNodesContainer oNodesContainer = 
					new AttachmentsTreeNodesContainer();

					oNodesContainer.AddSubnodes(
						new Attachment[]
						{
							new Attachment( oTable["ContentType"] as string, 
								TransferEncodings.Binary, 
								System.Text.Encoding.UTF8,
								strBody )
						}
					);
				
				// Bodytext was attached
                if (oGrouping.Recipient.MessageAggregationMethod != Member.MessageAggregationMethods.ContinuosText)
                    foreach (MemberWaybill ows in oTable["Messages"] as MemberWaybill[])
                    {
                        
                        // adding big message attachments

                        oNodesContainer.AddSubnodes(
                            new SourceAttachment[]
					    { 
						    new SourceAttachment( 
							MessageSource.GetSourceForSending( ows.Message.ID ) )
					    }
				        );
				    }

				oMail.Root = oNodesContainer;
			}
			else
			{
				// Only the first waybill is used in this branch, even if the grouping holds more.
				oMail.Root =  
					new SourceAttachment( 
						MessageSource.GetSourceForSending( 
						(oTable["Messages"] as MemberWaybill[])[0].Message.ID ) );
			}

            return oMail;
        }
        #endregion

        #region Sending a grouping
        /// <summary>
        /// Builds the grouping's mail for its subscribe mode and sends it to the recipient: to the
        /// main address first, then to the member's other addresses in their order until one
        /// accepts it. nThreadIndex is the pool slot whose state follows the work, or -1 for a send
        /// outside the pool, which leaves the grouping's state as it is. It returns true when the
        /// mail was sent or the grouping holds no waybills; a grouping that failed in the pool is
        /// set for a later try.
        /// </summary>
        internal static bool SendMessages(Grouping oGrouping, int nThreadIndex)
        {
            // A pool send moves to Building, which under the monitor protocol keeps the slot's
            // monitor held.
            if (nThreadIndex > -1)
                SetThreadState(nThreadIndex, ProcessState.Building);

            try
            {
                MemberWaybill[] aWaybills = oGrouping.GetWaybills();
                // An empty grouping counts as sent, so the worker marks it Done.
                if (aWaybills.Length == 0)
                    return true;

                Member oRecipient = oGrouping.Recipient;
                // Addresses are tried in this list's order: the main address first, then the
                // member's other addresses. Duplicates that differ only in letter case are skipped
                // through the lowered keys in oSeen.
                ArrayList aEmails = new ArrayList();
                Hashtable oSeen = new Hashtable();
                if (!Tools.IsEmpty(oRecipient.MainEmailAddress))
                {
                    aEmails.Add(oRecipient.MainEmailAddress);
                    oSeen[oRecipient.MainEmailAddress.ToLower()] = 1;
                }
                foreach (Member.MembersEmailInfo oInfo in oRecipient.GetMembersEmails())
                    if (!Tools.IsEmpty(oInfo.Email) && oSeen[oInfo.Email.ToLower()] == null)
                    {
                        aEmails.Add(oInfo.Email);
                        oSeen[oInfo.Email.ToLower()] = 1;
                    }

                // Like signing: an adaptive mail of several waybills follows the server's mode,
                // any other mail the mode of its first list.
                EncryptingModes eEncrypt = oGrouping.SubscribeMode == SubscribeMethod.Adaptive && aWaybills.Length > 1
                    ? AML.Instance.EncryptingMode
                    : aWaybills[0].FirstList.Encrypting;
                // May be null, in which case SendMessage skips signing.
                PKCS12 oSigningKey = AML.GetSigningKey();

                // The mail is rebuilt for each address because the address is used in the To
                // header and in the template context.
                foreach (string strEmail in aEmails)
                {
                    bool bSign;
                    Mail oMail;
                    switch (oGrouping.SubscribeMode)
                    {
                        case SubscribeMethod.Digest:
                            oMail = GetSourceForDigestAdaptiveMode(oGrouping, false, strEmail, out bSign);
                            break;
                        case SubscribeMethod.Adaptive:
                            oMail = GetSourceForDigestAdaptiveMode(oGrouping, true, strEmail, out bSign);
                            break;
                        default:
                            oMail = GetSourceForDirectMode(oGrouping, strEmail, out bSign);
                            break;
                    }

                    // Set again for each address tried, which also refreshes the checkpoint the
                    // checker looks at.
                    if (nThreadIndex > -1)
                        SetThreadState(nThreadIndex, ProcessState.Sending);

                    // The first address that is accepted ends the loop. Later addresses are not
                    // tried.
                    if (SendMessage(strEmail, oMail, oSigningKey, eEncrypt, oRecipient, bSign, null))
                    {
                        if (nThreadIndex > -1)
                            SetThreadState(nThreadIndex, ProcessState.Sent);
                        return true;
                    }
                }
            }
            catch (Exception theException)
            {
                // A failure while building or sending stops all remaining addresses and falls
                // through to the failure path.
                Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Warning,
                    "Transmitter: The grouping with ID " + oGrouping.ID + " was not sent: " + theException.Message);
            }

            // Only pool sends roll the grouping back. A send with index -1 leaves its state
            // unchanged.
            if (nThreadIndex > -1)
                oGrouping.SendingFailed();
            return false;
        }
        #endregion

        #region Building the reports
        /// <summary>
        /// Sends one mail over SMTP, blocking until done. It returns true only if solmenixSmtp accepted
        /// it. The result is reported to oRecipient when one is given, and exceptions are logged
        /// and turned into false.
        /// </summary>
        private static bool SendMessage( string strTo, Mail oMail, PKCS12 oSigningKey, 
            EncryptingModes eEncrypt, Member oRecipient, bool bSign, _IwodSmtpComEvents_ProgressEventHandler oProgressHandler)
        {
            // Without a licence, or in demo mode, an HTML notice is added as an extra part of
            // every mail.
            if ((AML.Instance.License == null) ||
                (AML.Instance.License as Belririo.LicenceManager.LicenceManager).DemoMode)
            {
                Attachment oDemoAttachment = new Attachment( "text/html",
				        TransferEncodings.Bit8, 
				        System.Text.Encoding.UTF8,
				        "<a href=\"http://www.belririo.example/AML\"><img src=\"http://www.belririo.example/images/LogoAML.gif\" border=\"0\"></a><br>"+
                        "This email was sent using an unlicensed copy of <a href=\"http://www.belririo.example/AML\">Adaptive Mailing List</a> software." );

                // A container root gets the notice as one more part. Any other root is wrapped
                // with the notice in a new container.
                if (oMail.Root is AttachmentsTreeNodesContainer)
                    (oMail.Root as AttachmentsTreeNodesContainer).AddSubnodes(oDemoAttachment);
                else
                    oMail.Root = new AttachmentsTreeNodesContainer(oMail.Root, oDemoAttachment);
            }

            // Signing happens only when the certificate's lowercased name contains the server's
            // From address. The From header is then replaced by the server identity, and any
            // failure leaves the mail unsigned.
            if( bSign && oSigningKey != null )
            {
                try
                {
                    if (oSigningKey.Certificate.GetName().ToLower().IndexOf(AML.Instance.MailFromAddress) > -1)
                    {
                        oMail.From = new EmailAddressTuple(AML.Instance.DisplayEmailName, AML.Instance.MailFromAddress);
                        oMail.SetDefaultKey(oSigningKey);
                        oMail.Sign();
                    }
                }
                catch
                { // Just not sign this message.
                }
            }

            // IfPossible encrypts just like Always here, and Never skips encryption.
            if( eEncrypt == EncryptingModes.Always || 
                eEncrypt == EncryptingModes.IfPossible )
            {
                oMail.Encrypt();
            }

            // Now let's send it
            try
            {
                // The recipient's address picks the certificate that an encrypted mail is built for.
                byte[] oSource = oMail.BuildSource(strTo);

                // A new SMTP component is created for each mail and disconnected after a
                // successful send.
                QuaviTia.solmenixSmtpComClass oMailSender = new
                    QuaviTia.solmenixSmtpComClass();
                                
                oMailSender.LicenseKey = "YOUR-WODSMTP-LICENSE-KEY";
                // The handler is attached only when a caller supplies one; the callers in this
                // class pass null.
                if (oProgressHandler != null)
                {
                    oMailSender.Progress += oProgressHandler;
                }
                    

                oMailSender.Timeout = 10*13;

                // The whole built source, including headers, is passed as the message body.
                oMailSender.Message.Body = Convert.ByteArray2String(oSource);
                oSource = null;

                // The envelope sender is always the server address, whatever the From header says.
                oMailSender.MailFrom = "<"+AML.Instance.MailFromAddress+">"; 
                oMailSender.MailTo   = "<"+strTo+">"; 

                // Blocking mode makes SendMessage return only once the transfer has finished or
                // failed, so the result below reflects the actual send.
                oMailSender.Blocking = true;
		// The greeting host name is set only when one is configured.
		if (!Tools.IsEmpty(AML.Instance.HostName))
                    oMailSender.MyHostname = AML.Instance.HostName;

                oMailSender.SendMessage();
                // Success is reported to the member before the connection is closed.
                if (oRecipient != null)
                    oRecipient.SendingEmailResult(strTo, true);

                oMailSender.Disconnect();
		return true;
            }

            catch( Exception theException )
            {
                // Any exception, from building the source or from SMTP, is logged and reported to
                // the member as a failed send.
                Logger.Logger.LogMessage( Belririo.Logger.LogLevel.Warning, 
                "AMLEngine: Email was not sent to address " + strTo + ". The exception was thrown: " 
                    + theException.Message + "\n" + theException.StackTrace );

                if (oRecipient != null)
                    oRecipient.SendingEmailResult(strTo, false);
                return false;
            }
        }

        /// <summary>
        /// Kinds of system report. NewReport looks up templates named after the value followed by
        /// ".html", so renaming a value changes which template file is used.
        /// </summary>
        public enum ReportType
        {
            TooBigEmail,
            ExtensionsForbidden,
            MessageEncrypted,
            PostingAuthenticationNotReached,
            SelfModerationRequired,
            ModerationRequiredToModerator,
            ModerationRequiredToSender,
            CannotPost,
            InvalidCommandFormat,
            AuthenticationByResentCodeFailed,
            UnknownCommand,
            CommandAuthenticationFailed,
            CommandAuthenticationByResendCodeRequired,
            SubscriptionApproving,
            UnsubscriptionApproving,
            SubscriptionForbidden,
            UnsubscriptionForbidden,
            SubscribingOthersForbidden,
            UnsubscribingOthersForbidden,
            WeakListPositionForCommand,
            InvalidParameter,
            MessageNotFoundInList,
            CallingDisapproveOnApproved,
            CallingApproveOnDisapproved,
            SendPassword,
            SendMemberInfo,
            MemberIsNotSubscribed,
            SenderHasNoRightToGetMessage,
            SendRequiredMessage,
            InvalidMemberToConfirm,
            ConfirmationNotAllowed,
            ListWithRecipientsEmailNotFound,
            TooManyListsForCommand,
            TemplateTestingForbidden,
            GroupingForTestingNotExists,
            AuthorizationFailed,
            ChangeModeApproving,
            CannotEncryptMessage,
            CannotEncryptSystemMessage,
            PostingAuthenticationResendCode,
            SubscriptionWelcome,
            UnsubscriptionGoodbye,
            SendDownloadURL,
            ResendEmailWrongGroupOrGroupingIsExpired
        }

        /// <summary>
        /// Fills the template context from the caller's parameters. aParams[0] picks the general
        /// shape: a Command, a MessageWaybill with lists, or a single List. The report type then
        /// adds or overrides specific fields. aParams[0] is read even when the array is empty.
        /// </summary>
        private static void SetReportSpecifics( ReportType eReportType, object[] aParams, Hashtable oContext )
        {
            // Setting up the default specifics

            if ( aParams.Length > 0 )
                oContext["DynamicParameters"] = aParams;

            // For a command, the context describes the incoming command mail and the lists it
            // named.
            if( aParams[0] != null &&
                aParams[0] is Commands.Command )
            {
                Commands.Command oCommand = aParams[0] as Commands.Command;

                oContext["Messages"] = new Message[]{ oCommand.IncomingMessage };
				oContext["Message"] = (oContext["Messages"] as Message[])[0];
                oContext["Lists"] = oCommand.Lists;
                // A command with no lists leaves List null.
                oContext["List"] = oCommand.Lists.Length > 0 ? oCommand.Lists[0] : null;
                oContext["Command"] = oCommand;
            }
            else if( aParams[0] != null &&
                aParams[0] is MessageWaybill )
            {
                // For a waybill, the second parameter may be a List[], a single List or an
                // ArrayList of lists.
                oContext["Messages"] = new MessageWaybill[]{ aParams[0] as
                    MessageWaybill };
                
                oContext["Message"] = aParams[0];

                try
                {
                    // A missing or other-typed second parameter throws inside this try block, and
                    // the Lists entry is left unset.
                    if( aParams[1] is List[] )
                    {
                        List[] aLists;
                        
                        aLists = aParams[1] as List[];

                        oContext["Lists"] = aLists;
                        oContext["List"] = aLists[0];
                    }
                    else if (aParams[1] is List)
                    {
                        List[] lists = new List[] { aParams[1] as List };
                        oContext["Lists"] = lists;
                        oContext["List"] = lists[0];
                    }
                    else
                    {
                        // must be ArrayList
                        List[] aLists;
                        
                        aLists = new List[ (aParams[1] as ArrayList).Count ];

                        int i = 0;

                        
                        foreach( List oList in aParams[1] as ArrayList )
                        {
                            aLists[i++] = oList;
                        }

                        oContext["Lists"] = aLists;
                        oContext["List"] = aLists[0]; // WE TOOK THE FIRST LIST
                    }
                }
                catch
                {
                }
            }
            else if( aParams[0] != null && 
                aParams[0] is List )
            {
				// A List given alone sets only List, not Lists.
				oContext["List"] = aParams[0];
            }


            // Report-specific fields are set after the defaults above, so they override them.
            switch( eReportType )
            {
				#region Authentication failed
				// When the third parameter is a Member, the parameters are the command text, the
				// lists and the author. Otherwise the first parameter is the Command that failed.
				case ReportType.CommandAuthenticationFailed:
					// Expecting this in the order they are given
					// AuthenticationCommand authcommand
					// List authenticationOriginList
					// Member authenticationOriginMember
					
					if( aParams[2] is Member )
					{
						// Authentication failed by the direct commands - first case
						oContext["MessageAuthor"] = aParams[2] as Member;
                        
                        // The first of the given lists becomes List, so the array must not be
                        // empty here.
                        oContext["Lists"] = aParams[1] as List[];
                        oContext["List"] = (aParams[1] as List[])[0];
						oContext["CommandToCheck"] = aParams[0] as string;
					}
					else 
					{
						// In this case List keeps whatever the Command branch above put there.
						oContext["Lists"] = (aParams[0] as Commands.Command).Lists;
						
						// Authentication failed by the not direct commands - second case
						oContext["CommandToCheck"] = 
							(aParams[0] as Commands.Command).ToString();
					}

                    // Now the lists could be empty lists[]

					// If the returnaddress is not set in the lists
					// Use the AML email
                    if( (oContext["Lists"] as List[]).Length == 0 )
                    {
						// With no lists, the single return address is the server identity.
						oContext["ReturnRecipients"] = new 
							EmailAddressTuple( AML.Instance.DisplayEmailName, AML.Instance.MailFromAddress);
                    }
					else // gather all the addresses in one address
					{
						// With lists, every list's name and address go into one collection.
						EmailAddressTupleCollection oTupleCollection = new EmailAddressTupleCollection();

						foreach( List oList in oContext["Lists"] as List[] )
						{
							oTupleCollection.Add( new EmailAddressTuple( oList.Name,
								oList.Email) );
						}
        					
						oContext["ReturnRecipients"] = oTupleCollection;
					}

					break;
				#endregion

				#region Weak position for command
                // Same layout as the failed-authentication case, except that the text to check
                // comes from a CommandCollection passed as the third parameter.
                case ReportType.CommandAuthenticationByResendCodeRequired:
					// AuthenticationCommand authcommand
					// List authenticationOriginList
					// Member authenticationOriginMember

					if( aParams[2] is Member )
					{
						// Authentication failed by the direct commands - first case
						oContext["MessageAuthor"] = aParams[2] as Member;
                        
                        oContext["Lists"] = aParams[1] as List[];
                        oContext["List"] = (aParams[1] as List[])[0];
						oContext["CommandToCheck"] = aParams[0] as string;
					}
					else 
					{
						// Lists come from the Command in the first parameter, while the text comes
						// from the third.
						oContext["Lists"] = (aParams[0] as Commands.Command).Lists;
                        		
						// Authentication failed by the not direct commands - second case
						oContext["CommandToCheck"] = 
							(aParams[2] as Commands.CommandCollection).ToString();
					}
                    
                    // Now the lists could be empty lists[]

					// If the returnaddress is not set in the lists
					// Use the AML email
                    if( (oContext["Lists"] as List[]).Length == 0 )
                    {
						// No lists means the server identity is the return address.
						oContext["ReturnRecipients"] = new 
							EmailAddressTuple( AML.Instance.DisplayEmailName, AML.Instance.MailFromAddress);
                    }
					else // gather all the addresses in one address
					{
						// One return entry per list, in list order.
						EmailAddressTupleCollection oTupleCollection = new EmailAddressTupleCollection();

						foreach( List oList in oContext["Lists"] as List[] )
						{
							oTupleCollection.Add( new EmailAddressTuple( oList.Name,
								oList.Email) );
						}
        					
						oContext["ReturnRecipients"] = oTupleCollection;
					}

                    break;

				#endregion

				// The message asked for is the one attached, not the command mail.
				case ReportType.SendRequiredMessage:
					// Overrides the Message set from the first parameter.
					oContext["Message"] = aParams[1];
					break;

				#region Unknown command
				// The third parameter carries the unrecognised command's source.
				case ReportType.UnknownCommand:

					// Source of the unknown command should be passed
					oContext["Command"] = aParams[2];

                    break;
  				#endregion

				#region Subscription approving
                // Only a third Member parameter changes the context. Without it, the general
                // context from above stays as it is.
                case ReportType.SubscriptionApproving:
                case ReportType.UnsubscriptionApproving:
				{
					if( aParams.Length > 2 && aParams[2] is Member )
					{
                        // Result of command made by another user
						oContext["MessageAuthor"] = aParams[2] as Member;
                        // Subscription made by this user
						oContext["Lists"] = new List[]{ 
							aParams[1] as List };
						// Replaces the lists taken from the second parameter with just that one
						// list.
						oContext["List"] = aParams[1] as List;
                    }
                } break;
                #endregion
            }
        }

        /// <summary>
        /// Creates and sends the report. Parameters list is ALWAYS(!!!) should be END(!!!) adjusted as following
        /// For Commands: Command order in the list (List[] Lists) (object SubscribeMethod)
        /// For Messages: MessageWaybill Ord.of the list approved (List[] Lists) (object SubscribeMethod)
        /// Else : every necessary piece of data has be to found explicitly
        /// </summary>
        public static bool NewReport( ReportType eReportType, string strSendTo, params object[] aParams )
        {
            // Despite the name, this only tracks whether any copy was sent.
            bool bSubscriptionMade = false;

			// Fetched once and reused for every address.
			PKCS12 oSigningKey = AML.GetSigningKey();

			// When signing is required and no key exists, no report is sent and the result is
			// false.
			if (AML.Instance.SigningMode == SigningModes.Always && oSigningKey == null)
			{
				return false;
			}

            // Build an email for the parameters supplied

            Member.MembersEmailInfo [] aMemberEmails;

            // Any failure, such as an unparsable address or an unknown member, leaves only
            // strSendTo to send to.
            try
            {
                // Building the array of the addresses that are associated with mail recipient
                aMemberEmails = Member.FindByEmail(EmailAddressTuple.Parse(strSendTo).EmailAddress).GetMembersEmails();
            }
            catch
            {
                // With an empty array the loop below runs only for strSendTo.
                aMemberEmails = new Member.MembersEmailInfo[0];
            }
            // Checking the availability of the certificate for the recipients addresses
            
            bool bExpectCertificates = false;
            
            try
            {
                Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Info,
                    "Engine: The new report requested: " + eReportType + 
                    "for address:" + strSendTo);

                string strCurrentRecepient = strSendTo;

                int nCurrentIndex;

                // Index -1 stands for strSendTo itself, and 0 and up are the member's addresses.
                // Example: a member with three addresses, one of them the requested one, gets the
                // requested address first and then the other two.
                for( nCurrentIndex = -1; nCurrentIndex < aMemberEmails.Length; nCurrentIndex++)
                {
                    if( nCurrentIndex > -1 )
                    {
                        strCurrentRecepient = aMemberEmails[ nCurrentIndex ].Email;
                        // The member's copy of the requested address is skipped, without regard to
                        // case, so it does not get a second report.
                        if (strCurrentRecepient.Equals(EmailAddressTuple.Parse(strSendTo).EmailAddress, StringComparison.OrdinalIgnoreCase))
                            continue;
                    }


                    //for each email address to send this report to...
                    if ( (AML.Instance.EncryptingMode == EncryptingModes.Always) && 
				        eReportType != ReportType.CannotEncryptMessage &&
				        eReportType != ReportType.CannotEncryptSystemMessage &&
				        X509Certificate.GetCertificatesForEmail( strCurrentRecepient ).Count < 1 )
                    {
				        // Sending of the report to the user withoud required encryption
				        // Should not be done
				        bExpectCertificates = true;
				        // This address gets no report. The flag makes one
				        // CannotEncryptSystemMessage report go to strSendTo after the loop.
				        continue;
			        }

                    // A new context is built for each address, so changes made by
                    // SetReportSpecifics do not carry over to the next one.
                    Hashtable oParameters = new Hashtable();

		            #region Filling the hashtable fields

			        // default fields
		            oParameters["CompositionDateTime"] = DateTime.Now;
		            oParameters["ReportType"] = eReportType;
		            oParameters["ContentType"] = "text/html";
		            oParameters["HTML"] = "html";
		            // Strongest fields
		            oParameters["From"] = new EmailAddressTuple( 
				        AML.Instance.DisplayEmailName, 
				        AML.Instance.MailFromAddress );
		            
		            // Read back below as the SMTP recipient, so every address gets its own
		            // envelope.
		            oParameters["To"] = strCurrentRecepient;
			        // Null when no member owns the address. Templates see it as the Recipient.
			        oParameters["Recipient"] = Member.FindByEmail( strCurrentRecepient );

		            oParameters["RecipientEmail"] = strCurrentRecepient;
				
		            // The message subject might be changed by the SetReportSpecifics function
		            oParameters["Subject"] = "System report: " + eReportType;

		            // Default setting of the context
		            SetReportSpecifics( eReportType,
                                    aParams, 
		            oParameters );

		            #endregion	
            
			        // Executing template
			        Template oGeneralTemplate = null; 
			
                    // The && binds before the ||: a list template is used when there is exactly
                    // one list, or when there is no Lists entry but a List is set.
                    if (oParameters["Lists"] != null && (oParameters["Lists"] as List[]).Length == 1 || oParameters["Lists"] == null && oParameters["List"] != null )
                        oGeneralTemplate = Template.GetTemplate((oParameters["List"] as IListContainer).List.ID + Path.DirectorySeparatorChar +
                            (eReportType).ToString() + ".html",
                            false /* Existing only*/ );
                    // The fallback order is the list's report template, then the general report
                    // template, then SystemReport.html.
                    if (oGeneralTemplate == null)
                        oGeneralTemplate = Template.GetTemplate( 
                            (eReportType).ToString() + ".html",
                            false /* Existing only*/ );
                    if( oGeneralTemplate == null )
				        oGeneralTemplate = Template.GetTemplate( "SystemReport.html" );
                   
                    // Processing the template
			        string strBody = oGeneralTemplate.Process( oParameters );    

		            // Thats nice now we have all that we want and
		            // we only need to get an email for composing
		            // and give it to the

                    // Building new report
                    string strRecepient;
                    Member oRecepient;

                    strRecepient = oParameters["To"] as string;
		            // A missing To address throws here, which ends the whole report with false.
		            if( Tools.IsEmpty( oParameters["To"] as string ) )
		            {
				        throw new Exception( "Building of the report doesn't set To address" );
		            }



                    // The address is parsed again so that a display-name form still finds the
                    // member.
                    oRecepient = Member.FindByEmail(EmailAddressTuple.Parse(strRecepient).EmailAddress);
                    
                    // We did not find the receiver - we must work with the email
                    Mail oReport = new Mail();

			        oReport.From = oParameters["From"] as EmailAddressTuple;
			        oReport.To = new EmailAddressTupleCollection();
                    // A known member gets their main address in the To header, even when the
                    // envelope goes to one of their other addresses.
                    if (oRecepient == null)
                        oReport.To.Add(strRecepient);
                    else
                        oReport.To.Add( 
				            new EmailAddressTuple( 
                                oRecepient.FullName, oRecepient.MainEmailAddress ) );

			        oReport.Subject = oParameters["Subject"] as string;

			        Attachment oTextAttachment = new Attachment( oParameters["ContentType"] as string, 
				        TransferEncodings.Binary, 
				        System.Text.Encoding.UTF8,
				        strBody );


                    // The related message is attached after the report text, as its stored email
                    // source or as the source used for sending.
                    if (oParameters["Message"] != null)
                    {
				        Attachment oOriginalEmail;

                        if ((oParameters["Message"] as IMessageContainer).Message is EmailMessage)
                            oOriginalEmail = new Attachment("text/rfc822",
                                                TransferEncodings.Binary,
                                                ((MessageSource.GetSourceFor((oParameters["Message"] as IMessageContainer).Message)) as EmailSource).Source);
                        else
                            oOriginalEmail = new Attachment("text/rfc822",
                                                 TransferEncodings.Binary,
                                                 MessageSource.GetSourceForSending((oParameters["Message"] as IMessageContainer).Message.ID));

				        // The report text comes first and the original message second.
				        oReport.Root= new AttachmentsTreeNodesContainer(
					        oTextAttachment,
					        oOriginalEmail );

			        }
			        else
			        {
				        oReport.Root = oTextAttachment;
			        }

                    // CannotEncrypt reports are never encrypted. Other reports follow the server
                    // encryption mode, and signing follows the server signing mode.
                    if (SendMessage(strRecepient, oReport, oSigningKey, 
                                        eReportType == ReportType.CannotEncryptMessage ||
                                        eReportType == ReportType.CannotEncryptSystemMessage
                                         ? EncryptingModes.Never
                                         : AML.Instance.EncryptingMode,
                                        oRecepient,
                                        (AML.Instance.SigningMode == SigningModes.IfPossible || AML.Instance.SigningMode == SigningModes.Always),
                                            null))
                    {
                        Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Info,
                                        "Engine: The report \"" + eReportType + "\" was sent to " + strRecepient + "!");
                        // One accepted copy is enough for a true result.
                        bSubscriptionMade = true;
                        continue;
                    }
				    else
				    {
					    // A failure for the exact requested string ends the report with false.
					    // Failures for other addresses only skip that address.
					    if( strSendTo.Equals( strRecepient ) )
					    {
						    // The report were not sent and it was
						    // explicitly required to send this message
						    return false;
					    }
					    else
					    {
						    // Other user than requested...
						    continue;
					    }
				    }
			    }
            }
            catch(Exception theException)
            {
                // Any exception while building or sending stops all remaining addresses and
                // returns false, and the certificate report below is not sent.
                Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Debug,
                                    "Engine: The report \"" + eReportType + "\" was not sent!");

	    		Belririo.Logger.Logger.LogMessage( Belririo.Logger.LogLevel.Warning, 
	    			"Report sending: Exception thrown: " + theException.Message );

			    Belririo.Logger.Logger.LogMessage( Belririo.Logger.LogLevel.Debug, 
					"Report sending: Stack: " + theException.StackTrace);

                return false;
		    }

			// Runs only when at least one address was skipped for lack of a certificate. The
			// nested call's result does not change the return value.
			if (bExpectCertificates)
			{
				// The nested report is exempt from the certificate check above, so it cannot itself
				// start another CannotEncrypt report.
				NewReport(ReportType.CannotEncryptSystemMessage, strSendTo, (object)eReportType);
			}

            // True if at least one copy was sent. False if no address was sent to, for example
            // when every address was skipped for lack of a certificate.
            return bSubscriptionMade;
        }
        #endregion

	    #region Tools
	    /// <summary>
	    /// Has no body. Calling it only makes sure the static constructor, and with it the pool and
	    /// the timer, has run.
	    /// </summary>
	    public static void Touch()
	    {
	    }
	    #endregion

        #region Object destruction

	    /// <summary>
	    /// Stops the timer and every worker, then removes the pool. Exceptions are ignored. A
	    /// second call fails when it locks the null timer, so it changes nothing.
	    /// </summary>
	    public static void Dispose()
	    {
		    try
		    {
			    // Taking the same lock as CheckerFunction means the timer is not disposed in the
			    // middle of a scan.
			    lock( m_oChecker )
			    {
				    m_oChecker.Change( -1, -1 );

				    m_oChecker.Dispose();
				    // A callback already queued sees null and returns without scanning.
				    m_oChecker = null;
			    }

			    lock( m_oArrayLock )
			    {
				    for( int nIndex = 0; nIndex < m_aThreads.Length; nIndex++ )
				    {
					    // Each drop may wait up to 30 seconds per attempt before aborting a busy
					    // worker.
					    DropThread( nIndex );
				    }			

				    // Workers still in their loop see the null array and stop.
				    m_aThreads = null;
			    }
		    }
		    catch
		    {
		    }
	    }

	    #endregion
    }
}
