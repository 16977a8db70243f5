using System;
using System.Threading;
using System.Data;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using Belririo.Logger;

namespace Belririo.AML.Engine
{
	/// <summary>
	/// Base class for cached objects.
	/// </summary>
	public abstract class Cached : MarshalByRefObject
	{
		/// <summary>
		/// Holds references on the cached objects.
		/// </summary>
		private static Hashtable m_oCachedObjects = new Hashtable();
		/// <summary>
		/// Method (about how is the object cached) setting for a table.
		/// </summary>
		private static Hashtable m_oMethods = new Hashtable();

		/// <summary>
		/// Holds if the object is loaded from the cache or not.
		/// </summary>
		private bool m_bCached = false;

		/// <summary>
		/// Gets the ItemID of the cached item.
		/// </summary>
		protected abstract string ItemID
		{
			get;
		}
		/// <summary>
		/// Gets the TableID of the cached item.
		/// </summary>
		protected abstract string TableID
		{
			get;
		}
		/// <summary>
		/// Method parameters.
		/// </summary>
		private struct MethodParams
		{
			/// <summary>
			/// Default setting.
			/// </summary>
			public static MethodParams Defaults;
			/// <summary>
			/// Caching method.
			/// </summary>
			public Methods Method;
			/// <summary>
			/// Method's arguments.
			/// </summary>
			public object[] Arguments;
			/// <summary>
			/// Static constructor.
			/// </summary>
			static MethodParams()
			{
				// Before the configuration is read, tables default to FIFO holding 100 objects.
				Defaults.Method = Methods.FIFO;
				Defaults.Arguments = new object[] {100};
			}
			/// <summary>
			/// Sets defaults.
			/// </summary>
			public void SetDefaults()
			{
				// Each table gets its own new queue; only the capacity is copied from the
				// defaults.
				if (Defaults.Method == Methods.FIFO)
				{
					this.Method = Methods.FIFO;
					// Room for one more than the limit, because an object is queued before the
					// oldest is removed.
					this.Arguments = new object[] {Defaults.Arguments[0], new Queue(1 + (int)Defaults.Arguments[0])};
				}
			}
		}
		/// <summary>
		/// Method for caching.
		/// </summary>
		private enum Methods
		{
			/// <summary>
			/// FIFO.
			/// </summary>
			FIFO
		}
		/// <summary>
		/// Gets MethodParams struct for a table.
		/// </summary>
		private MethodParams GetMethodParams()
		{
			// The settings are stored in the table on first use, so later calls share the same
			// queue.
			object oResult;
			if ((oResult = m_oMethods[this.TableID]) == null)
			{
				MethodParams oDefaults = new MethodParams();
				oDefaults.SetDefaults();
				m_oMethods[TableID] = oDefaults;
				return oDefaults;
			}
			// MethodParams is a struct, but its Arguments array is shared, so queues put into it
			// stay visible to all copies.
			return (MethodParams)oResult;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		protected Cached()
		{
		}
		/// <summary>
		/// Static constructor.
		/// </summary>
		static Cached()
		{
			// Runs once before first use of the class; a missing file keeps the defaults.
			LoadFromConfig(AML.ApplicationPath + "Cache.config");
		}
		/// <summary>
		/// Loads the cache settings form the configuration file (format './table/*').
		/// </summary>
		public static void LoadFromConfig(string strConfigName)
		{
			lock (m_oCachedObjects)
			{
				//	Clear current cache.
				string[] aCachedObjects = new string[m_oCachedObjects.Keys.Count];
				m_oCachedObjects.Keys.CopyTo(aCachedObjects, 0);
				foreach(string strKey in aCachedObjects)
				{
					ClearTableCache(strKey);
				}
				//	Settings.
				try
				{
					DataSet oSettings = new DataSet();
					oSettings.ReadXml(strConfigName);
					// Rows are read only when the file has table elements nested inside a cache
					// element.
					if (oSettings.Tables["table"].ParentRelations["cache_table"] != null)
					{
						foreach (DataRow oRow in oSettings.Tables["table"].Rows)
						{
							MethodParams oMethod = new MethodParams();
							oMethod.SetDefaults();
							string strMethod = oMethod.Method.ToString();
							if (oRow.Table.Columns.Contains("cachingMethod") && !System.DBNull.Value.Equals(oRow["cachingMethod"]))
							{
								strMethod = oRow["cachingMethod"] as string;
							}
							string strTableID = "";
							if (!System.DBNull.Value.Equals(oRow["id"]))
							{
								strTableID = oRow["id"] as string;
							}
							switch (strMethod)
							{
								case "FIFO":
									oMethod.Method = Methods.FIFO;
									if (!System.DBNull.Value.Equals(oRow["objectsToCache"]))
									{
										// The count read from the XML is converted to int; the
										// queue has room for one extra.
										oMethod.Arguments = new object[] {Convert.ToInt32(oRow["objectsToCache"]), new Queue(Convert.ToInt32(oRow["objectsToCache"]) + 1)};
									}
									else if (MethodParams.Defaults.Method != Methods.FIFO)
									{
										oMethod.Arguments = new object[] {100, new Queue(101)};
									}
									break;
							}
							// A row without an id replaces the defaults for tables that have no
							// settings yet.
							if (Tools.IsEmpty(strTableID))
							{
								MethodParams.Defaults = oMethod;
							}
							else
							{
								m_oMethods[strTableID] = oMethod;
							}
						}
					}
				}
				catch (FileNotFoundException)
				{
				
				}
				catch
				{
					Belririo.Logger.Logger.LogMessage(LogLevel.Warning, "Cache: Invalid format of " + strConfigName);
				}
			}
		}
		/// <summary>
		/// Adds a new object to the cache.
		/// </summary>
		protected void AddToCache()
		{
			bool bLocked = false;
			bool bGlobalLocked = false;
			Hashtable oCachedObjects = null;
			try
			{
				// The outer lock is held for the whole add and taken before the table's own
				// lock, so the locks are always taken in the same order.
				Monitor.Enter(m_oCachedObjects);
				bGlobalLocked = true;
				if ((oCachedObjects = m_oCachedObjects[this.TableID] as Hashtable) == null)
				{
					m_oCachedObjects[this.TableID] = oCachedObjects = new Hashtable();
				}
				Monitor.Enter(oCachedObjects);
				bLocked = true;
				//	Check if the objects already exists or not
				if (oCachedObjects[ItemID] != null)
				{
					// Adding the same object again changes neither the table nor the queue.
					if (oCachedObjects[ItemID].Equals(this))
					//	Item has already been added to cache
					{
						return;
					}
					//	Another object with the same key.
					(oCachedObjects[ItemID] as Cached).RemoveFromCache();
				}
				oCachedObjects[ItemID] = this;
				//	Set flag IsCached.
				m_bCached = true;
				//	Method.
				MethodParams oMethod = this.GetMethodParams();
				(oMethod.Arguments[1] as Queue).Enqueue(this);
				// With a limit of 100, adding the 101st object removes the first one added.
				if ((int)oMethod.Arguments[0] < (oMethod.Arguments[1] as Queue).Count)
				{
					(((oMethod.Arguments[1]) as Queue).Peek() as Cached).RemoveFromCache();
				}
			}
			finally
			{
				if (bLocked)
				{
					Monitor.Exit(oCachedObjects);
				}
				if (bGlobalLocked)
				{
					Monitor.Exit(m_oCachedObjects);
				}
			}
		}
		/// <summary>
		/// Removes an object from the cache.
		/// </summary>
		protected void RemoveFromCache()
		{
			bool bLocked = false;
			Hashtable oCachedObjects = null;
			try
			{
				lock (m_oCachedObjects)
				{
					if ((oCachedObjects = m_oCachedObjects[this.TableID] as Hashtable) == null)
					{
						return;
					}
				}
				Monitor.Enter(oCachedObjects);
				bLocked = true;
				//	Set flag IsCached.
				m_bCached = false;
				//	Remove
				oCachedObjects[ItemID] = null;
				//	Method.
				MethodParams oMethod = this.GetMethodParams();
				// The usual case, the oldest object, is dequeued directly; otherwise the queue is
				// rebuilt without this object.
				if (((Queue)oMethod.Arguments[1]).Peek().Equals(this))
				{
					((Queue)oMethod.Arguments[1]).Dequeue();
				}
				else if (((Queue)oMethod.Arguments[1]).Contains(this))
				{
					Queue oNewQueue = new Queue(1 + (int)oMethod.Arguments[0]);
					foreach (object oQueuedObject in (Queue)oMethod.Arguments[1])
					{
						if (!this.Equals(oQueuedObject))
						{
							oNewQueue.Enqueue(oQueuedObject);
						}
					}
					// The new queue is stored in the shared array, so every copy of the settings
					// sees it.
					oMethod.Arguments[1] = oNewQueue;
				}
			}
			finally
			{
				if (bLocked)
				{
					Monitor.Exit(oCachedObjects);
				}
			}
		}
		/// <summary>
		/// Removes a specified from the cache.
		/// </summary>
		public static void RemoveFromCache(string strTableID, string strID)
		{
			// Errors for an unknown table or ID are swallowed, so removing something not cached
			// does nothing.
			try
			{
				((m_oCachedObjects[strTableID] as Hashtable)[strID] as Cached)
				.RemoveFromCache();
			}
			catch
			{
			}
		}
		/// <summary>
		/// Clears a table from the cache.
		/// </summary>
		protected void ClearTableCache()
		{
			ClearTableCache(this.TableID);
		}
		/// <summary>
		/// Clear a table from the cache.
		/// </summary>
		public static void ClearTableCache(string strTableID)
		{
			lock (m_oCachedObjects)
			{
				if (m_oCachedObjects[strTableID] != null)
				{
					// The values are copied because each removal changes the table while it is
					// looped over.
					object[] aObjectsToRemove = new object[(m_oCachedObjects[strTableID] as Hashtable).Values.Count];
					(m_oCachedObjects[strTableID] as Hashtable).Values.CopyTo(aObjectsToRemove, 0);

					foreach(Cached oCachedItem in aObjectsToRemove)
					{
						if (oCachedItem != null)
						{
							oCachedItem.RemoveFromCache();
						}
					}
				}
				// The table's entry is set to null, so a later add starts a new table.
				m_oCachedObjects[strTableID] = null;
			}
		}
		/// <summary>
		/// Finds an object in the cache.
		/// </summary>
		protected static Cached FindInCache(string strTableID, string strID)
		{
			// Read without a lock; an unknown table or ID gives null.
			if (m_oCachedObjects[strTableID] == null)
			{
				return null;
			}
			return (m_oCachedObjects[strTableID] as Hashtable)[strID] as Cached;
		}
		/// <summary>
		/// Gets if the object is loaded form the cache.
		/// </summary>
		public bool IsCached
		{
			get
			{
				// Set by AddToCache and cleared by RemoveFromCache.
				return m_bCached;
			}
		}
	}
}
