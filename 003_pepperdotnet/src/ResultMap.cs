/*
 * Stores values by key in a Dictionary guarded by a single Mutex, so each read and write runs
 * while holding that lock. Set overwrites an existing key, getAndRemove hands a value out and
 * drops it, and getAndKeep leaves it for later readers. A missing key surfaces as PepperException
 * with code -1 rather than KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace pepperdotnet
{
	/// <summary>
	/// This class is a ListMap used to reference operation result caches.
	/// It is used by PEPPER to access the result of an operation based
	/// on a source.
	/// </summary>
	public class ResultMap<KEY, VALUE>
	{
		/// <summary>
		/// Map "CACHE-KEY" -> "CACHE-VALUE".
		/// </summary>
		private Dictionary<KEY, VALUE> m_mapCache = new Dictionary<KEY, VALUE>();
		/// <summary>
		/// Mutex lock fot the cache.
		/// </summary>
		private Mutex m_cMutex = new Mutex();

		/// <summary>Sets a value within this instance. </summary>
		/// <param name="p_lKey">	The key. </param>
		/// <param name="p_cValue">	The value. </param>
		public void Set (KEY p_lKey, VALUE p_cValue) {
			this.m_cMutex.WaitOne();
			// The indexer replaces an existing entry for the same key instead of throwing as Add
			// would.
			this.m_mapCache[p_lKey] = p_cValue;
			this.m_cMutex.ReleaseMutex ();
		}

		/// <summary> Removes the value with the given key and returns the removed value. </summary>
		/// <exception cref="PepperException"></exception>
		/// <param name="p_lKey">	The key. </param>
		/// <returns> Value based on the give key if it exists, otherwise throws an exception. </returns>
		public VALUE getAndRemove (KEY p_lKey) {
			try {
				this.m_cMutex.WaitOne ();
				// A missing key makes the indexer throw; the catch releases the mutex and rethrows
				// as PepperException, so the lock is not left held after a failed lookup.
				VALUE cTmp = this.m_mapCache[p_lKey];
				this.m_mapCache.Remove(p_lKey);
				this.m_cMutex.ReleaseMutex();
				return cTmp;
			} catch (Exception) {
				this.m_cMutex.ReleaseMutex ();
				throw new PepperException ("Invalid access to inexisting member (JNI)", -1L);
			}

		}

		/// <summary> Gets a value with the given key but keeps the value in the cache. </summary>
		/// <exception cref="PepperException"></exception>
		/// <param name="p_lKey">	The key. </param>
		/// <returns> Value if the key exists, otherwise an exception is thrown. </returns>
		public VALUE getAndKeep (KEY p_lKey) {
			try {
				this.m_cMutex.WaitOne ();
				// Same lookup as getAndRemove, but the entry stays, so repeated calls with one key
				// return the same value.
				VALUE cTmp = this.m_mapCache[p_lKey];
				this.m_cMutex.ReleaseMutex();
				return cTmp;
			} catch (Exception) {
				this.m_cMutex.ReleaseMutex ();
				throw new PepperException ("Invalid access to inexisting member (JNI)", -1L);
			}
		}

	}
}
