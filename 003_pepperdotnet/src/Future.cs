/*
 * Converts a pending native operation into managed results and translates option lists between
 * managed and native forms. A Future keeps the instance, operation and output-list handles, polls
 * or waits on the operation's status, and caches readiness once it is reached. Its get waits for
 * completion and then hands the output handle to Helper.listToMap. Each native call returns a
 * result code, where zero means success, and its output is then read by a matching OutResult
 * accessor that takes the same key. Any nonzero code becomes a PepperException.
 */
using System;
using System.Collections.Generic;

namespace pepperdotnet
{
	public class Future
	{
		nint m_hInstance;
		nint m_hOperation;
		nint m_hOutputOptions;
		/// <summary>
		/// Once true, this flag stops any further native status queries.
		/// </summary>
		bool m_bReady;

		public Future(nint p_hInstance, nint p_hOperation, nint p_hOutputOptions)
		{
			m_hInstance = p_hInstance;
			m_hOperation = p_hOperation;
			m_hOutputOptions = p_hOutputOptions;
			m_bReady = false;
		}

		public bool
		isReady()
		{
			if(m_bReady)
				return true;
			// Passes false to the status query, while waitCompletion passes true; either way
			// m_bReady reflects the status read back.
			_waitReady(false);
			return m_bReady;
		}

		public OptionList
		get()
		{
			// Blocks until completion, so the output options are read only after the operation
			// reports finished.
			waitCompletion();
			return Helper.listToMap(m_hOutputOptions);
		}

		public nint
		getOperationId()
		{
			return m_hOperation;
		}

		public void
		waitCompletion()
		{
			if(m_bReady)
			{
				return;
			}
			_waitReady(true);

		}


		private void
		_waitReady(bool p_bWait)
		{
			// On a nonzero code this throws before m_bReady is touched, so a failed query never
			// marks the operation ready.
			long l_iRes = PepperDotNet.pepOperationStatus(m_hInstance, m_hOperation, p_bWait);
			if(0 != l_iRes)
			{
				throw new PepperException("Error in pepOperationStatus");
			}
			m_bReady = PepperDotNet.pepOperationStatus_OutResult_GetStatus(m_hOperation);

		}
	}

	class Helper
	{
		/// <summary>
		/// Shared by all callers; Interlocked.Increment gives each mapToList call its own id for
		/// fetching the created list's handle.
		/// </summary>
		static int m_iCounter;

		/**
		* Map the OptionList to the native memory list
		*
		* @public
		*/
		public static nint mapToList(OptionList p_cList)
		{
			/* Get a permanent id number */
			int l_iId = System.Threading.Interlocked.Increment(ref m_iCounter);

			nint l_hList;

			/* Null option list : create a new one */
			if(IntPtr.Zero == p_cList.getNativeHandle())
			{
				long l_iRes = PepperDotNet.pepOptionListCreate(l_iId);
				if(0 != l_iRes)
				{
					throw new PepperException("Could not create an option list", l_iRes);
				}
				l_hList = PepperDotNet.pepOptionListCreate_OutResult_GetListHandle(l_iId);
			}
			/* Existing option list element */
			else
			{
				// Elements are appended to the list already behind this handle instead of a fresh
				// one.
				l_hList = p_cList.getNativeHandle();
			}

			foreach(KeyValuePair<string, Option> l_cElement in p_cList)
			{
				long l_iRes = -1;
				string l_sName = l_cElement.Key;

				// The key's first character picks the element type. An empty key throws
				// IndexOutOfRangeException, and any other prefix leaves l_iRes at -1, so the check
				// below throws.
				switch(l_sName[0])
				{
					/* a child option list */
					case 'h':
						// Recurses so the child list is built and its handle obtained before it is
						// attached here.
						l_iRes = PepperDotNet.pepOptionListAddChildOptionListElement(
							l_hList, l_sName, mapToList(l_cElement.Value.getList())
						);
						break;
					/* an signed integer element */
					case 'i':
						l_iRes = PepperDotNet.pepOptionListAddIntElement(l_hList, l_sName, l_cElement.Value.getInt());
						break;
					/* a string element */
					case 's':
						l_iRes = PepperDotNet.pepOptionListAddStringElement(l_hList, l_sName, l_cElement.Value.getString());
						break;
					default:
						break;
				}

				/* Check Errors */
				if(0 != l_iRes)
				{
					throw new PepperException("Could not add option " + l_sName + " to the list", l_iRes);
				}

			}

			return l_hList;
		}

		/**
		* Build a option map from a native option list
		*
		* @public
		*/
		public static OptionList
		listToMap(nint p_hList)
		{
			// Keeping the native handle lets a later mapToList reuse this list instead of creating
			// another.
			OptionList l_cOptions = new OptionList(p_hList);

			long l_iRes = PepperDotNet.pepOptionListGetElementList(p_hList);

			if(0 != l_iRes)
			{
				throw new PepperException("Failed to read the option list", l_iRes);
			}

			string l_sList = PepperDotNet.pepOptionListGetElementList_OutResult_GetElementList(p_hList);

			// Element names come back comma-separated. For example, "iA,sB" yields an int option
			// "iA" and a string option "sB".
			string[] l_cList = l_sList.Split(new char[]{','});
			foreach(string l_sElement in l_cList)
			{
				// An empty element list splits into one empty string, which is skipped here, so
				// the result is an empty OptionList.
				if("" == l_sElement)
					continue;

				switch(l_sElement[0])
				{
					/* A child option list */
					case 'h':
						l_iRes = PepperDotNet.pepOptionListGetChildOptionListElement(p_hList, l_sElement);
						if(0 != l_iRes)
						{
							throw new PepperException("Failed to get the option from the list", l_iRes);
						}
						l_cOptions.Add(l_sElement, new Option(
								listToMap(PepperDotNet.pepOptionListGetChildOptionListElement_OutResult_GetHandleElement(p_hList))
						));
						break;

					/* an signed integer element */
					case 'i':
						l_iRes = PepperDotNet.pepOptionListGetIntElement(p_hList, l_sElement);
						if(0 != l_iRes)
						{
							throw new PepperException("Failed to get the option from the list", l_iRes);
						}
						l_cOptions.Add(l_sElement, new Option(PepperDotNet.pepOptionListGetIntElement_OutResult_GetIntElement(p_hList)));
						break;

					/* a string element */
					case 's':
						l_iRes = PepperDotNet.pepOptionListGetStringElement(p_hList, l_sElement);
						if(0 != l_iRes)
						{
							throw new PepperException("Failed to get the option from the list", l_iRes);
						}
						l_cOptions.Add(l_sElement, new Option(PepperDotNet.pepOptionListGetStringElement_OutResult_GetStringElement(p_hList)));
						break;

					default:
						// Unlike mapToList, an unrecognised prefix here always throws, using the
						// fixed code -1100.
						throw new PepperException("Failed to get the option from the list", -1100);
				}
			}
			return l_cOptions;
		}
	}
}
