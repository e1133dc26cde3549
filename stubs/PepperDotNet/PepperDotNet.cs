/*
 * Stand-in for the native PEPPER library, a payment terminal's driver that can't be had here. It
 * is compiled into the pepperdotnet assembly and keeps instances, operations and option lists in
 * memory under handles. Each call returns 0 or a non-zero code; its result is then read by the
 * matching _OutResult_ getter with the same key. An operation step finishes as soon as it runs and
 * its output options are a copy of its input options; a started or executed operation calls back
 * the configured instance with CALLBACK_EVENT_OPERATION_FINISHED.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace pepperdotnet
{
	public static class PepperDotNet
	{
		public const int ERROR_INVALID_HANDLE = -101;
		public const int ERROR_UNDEFINED_IMPLEMENTATION = -102;
		public const int ERROR_UNKNOWN_ELEMENT = -103;
		public const int ERROR_WRONG_TYPE = -104;

		class NativeInstance
		{
			public Instance m_cOwner;
		}

		static readonly object s_cLock = new object();
		static long s_lNextHandle = 0x1000;
		static readonly Dictionary<nint, NativeInstance> s_mapInstances = new Dictionary<nint, NativeInstance>();
		static readonly Dictionary<nint, List<KeyValuePair<string, object>>> s_mapLists = new Dictionary<nint, List<KeyValuePair<string, object>>>();
		static readonly HashSet<nint> s_setFinished = new HashSet<nint>();
		/// <summary>Results of the last call of each function, by the key its getter passes.</summary>
		static readonly Dictionary<(string, object), object> s_mapResults = new Dictionary<(string, object), object>();

		static nint NewHandle() { return (nint)(++s_lNextHandle); }

		static int Put(string p_sFunction, object p_cKey, object p_cValue)
		{
			s_mapResults[(p_sFunction, p_cKey)] = p_cValue;
			return 0;
		}

		static T Get<T>(string p_sFunction, object p_cKey)
		{
			lock (s_cLock)
			{
				return s_mapResults.TryGetValue((p_sFunction, p_cKey), out object l_cValue) ? (T)l_cValue : default(T);
			}
		}

		// Instances.

		public static int pepCreateInstance(int p_iImplementation, int p_iInstanceId)
		{
			if (p_iImplementation < 0)
				return ERROR_UNDEFINED_IMPLEMENTATION;
			lock (s_cLock)
			{
				nint l_hInstance = NewHandle();
				s_mapInstances[l_hInstance] = new NativeInstance();
				return Put(nameof(pepCreateInstance), p_iInstanceId, l_hInstance);
			}
		}

		public static nint pepCreateInstance_OutResult_GetInstance(int p_iInstanceId) { return Get<nint>(nameof(pepCreateInstance), p_iInstanceId); }

		public static int pepFreeInstance(nint p_hInstance)
		{
			lock (s_cLock)
			{
				return s_mapInstances.Remove(p_hInstance) ? 0 : ERROR_INVALID_HANDLE;
			}
		}

		public static int pepConfigure(nint p_hInstance, Instance p_cInstance, nint p_hInputOptions)
		{
			lock (s_cLock)
			{
				if (!s_mapInstances.TryGetValue(p_hInstance, out NativeInstance l_cInstance) || !s_mapLists.ContainsKey(p_hInputOptions))
					return ERROR_INVALID_HANDLE;
				l_cInstance.m_cOwner = p_cInstance;
				return Put(nameof(pepConfigure), p_hInstance, CopyList(p_hInputOptions));
			}
		}

		public static nint pepConfigure_OutResult_GetOutputOptions(nint p_hInstance) { return Get<nint>(nameof(pepConfigure), p_hInstance); }

		// Operations.

		/// <summary>
		/// Runs one step of an operation: a new, finished operation handle whose output options are
		/// a copy of the input. A step that runs the operation calls back the configured instance.
		/// </summary>
		static int Step(string p_sFunction, nint p_hInstance, object p_cKey, int p_iOperation, nint p_hInputOptions, bool p_bRuns)
		{
			Instance l_cOwner;
			nint l_hOutput;
			lock (s_cLock)
			{
				if (!s_mapInstances.TryGetValue(p_hInstance, out NativeInstance l_cInstance) || !s_mapLists.ContainsKey(p_hInputOptions))
					return ERROR_INVALID_HANDLE;
				nint l_hOperation = NewHandle();
				s_setFinished.Add(l_hOperation);
				l_hOutput = CopyList(p_hInputOptions);
				Put(p_sFunction + "Operation", p_cKey, l_hOperation);
				Put(p_sFunction + "Output", p_cKey, l_hOutput);
				l_cOwner = l_cInstance.m_cOwner;
			}
			if (p_bRuns && l_cOwner != null)
			{
				l_cOwner.callback(PepperConstants.CALLBACK_EVENT_OPERATION_FINISHED, p_iOperation,
					Helper.listToMap(l_hOutput), Helper.listToMap(p_hInputOptions));
			}
			return 0;
		}

		public static int pepPrepareOperation(nint p_hInstance, int p_iOperation, nint p_hInputOptions) { return Step(nameof(pepPrepareOperation), p_hInstance, (p_hInstance, p_iOperation), p_iOperation, p_hInputOptions, false); }
		public static nint pepPrepareOperation_OutResult_GetOperationHandle(nint p_hInstance, int p_iOperation) { return Get<nint>(nameof(pepPrepareOperation) + "Operation", (p_hInstance, p_iOperation)); }
		public static nint pepPrepareOperation_OutResult_GetOutputOptionsHandle(nint p_hInstance, int p_iOperation) { return Get<nint>(nameof(pepPrepareOperation) + "Output", (p_hInstance, p_iOperation)); }

		public static int pepStartOperation(nint p_hInstance, int p_iOperation, nint p_hInputOptions) { return Step(nameof(pepStartOperation), p_hInstance, (p_hInstance, p_iOperation), p_iOperation, p_hInputOptions, true); }
		public static nint pepStartOperation_OutResult_GetOperationHandle(nint p_hInstance, int p_iOperation) { return Get<nint>(nameof(pepStartOperation) + "Operation", (p_hInstance, p_iOperation)); }
		public static nint pepStartOperation_OutResult_GetOutputOptionsHandle(nint p_hInstance, int p_iOperation) { return Get<nint>(nameof(pepStartOperation) + "Output", (p_hInstance, p_iOperation)); }

		public static int pepExecuteOperation(nint p_hInstance, int p_iOperation, nint p_hInputOptions) { return Step(nameof(pepExecuteOperation), p_hInstance, (p_hInstance, p_iOperation), p_iOperation, p_hInputOptions, true); }
		public static nint pepExecuteOperation_OutResult_GetOperationHandle(nint p_hInstance, int p_iOperation) { return Get<nint>(nameof(pepExecuteOperation) + "Operation", (p_hInstance, p_iOperation)); }
		public static nint pepExecuteOperation_OutResult_GetOutputOptionsHandle(nint p_hInstance, int p_iOperation) { return Get<nint>(nameof(pepExecuteOperation) + "Output", (p_hInstance, p_iOperation)); }

		public static int pepFinalizeOperation(nint p_hInstance, int p_iOperation, nint p_hInputOptions) { return Step(nameof(pepFinalizeOperation), p_hInstance, (p_hInstance, p_iOperation), p_iOperation, p_hInputOptions, false); }
		public static nint pepFinalizeOperation_OutResult_GetOperationHandle(nint p_hInstance, int p_iOperation) { return Get<nint>(nameof(pepFinalizeOperation) + "Operation", (p_hInstance, p_iOperation)); }
		public static nint pepFinalizeOperation_OutResult_GetOutputOptionsHandle(nint p_hInstance, int p_iOperation) { return Get<nint>(nameof(pepFinalizeOperation) + "Output", (p_hInstance, p_iOperation)); }

		public static int pepAuxiliary(nint p_hInstance, nint p_hInputOptions) { return Step(nameof(pepAuxiliary), p_hInstance, p_hInstance, 0, p_hInputOptions, false); }
		public static nint pepAuxiliary_OutResult_GetOperationHandle(nint p_hInstance) { return Get<nint>(nameof(pepAuxiliary) + "Operation", p_hInstance); }
		public static nint pepAuxiliary_OutResult_GetOutputOptionsHandle(nint p_hInstance) { return Get<nint>(nameof(pepAuxiliary) + "Output", p_hInstance); }

		public static int pepUtility(nint p_hInstance, nint p_hInputOptions)
		{
			lock (s_cLock)
			{
				if (!s_mapInstances.ContainsKey(p_hInstance) || !s_mapLists.ContainsKey(p_hInputOptions))
					return ERROR_INVALID_HANDLE;
				return Put(nameof(pepUtility), p_hInstance, CopyList(p_hInputOptions));
			}
		}

		public static nint pepUtility_OutResult_GetOutputOptionsHandle(nint p_hInstance) { return Get<nint>(nameof(pepUtility), p_hInstance); }

		public static int pepOperationStatus(nint p_hInstance, nint p_hOperation, bool p_bWait)
		{
			lock (s_cLock)
			{
				if (!s_mapInstances.ContainsKey(p_hInstance))
					return ERROR_INVALID_HANDLE;
				return Put(nameof(pepOperationStatus), p_hOperation, s_setFinished.Contains(p_hOperation));
			}
		}

		public static bool pepOperationStatus_OutResult_GetStatus(nint p_hOperation) { return Get<bool>(nameof(pepOperationStatus), p_hOperation); }

		// Option lists.

		static nint CopyList(nint p_hList)
		{
			nint l_hCopy = NewHandle();
			s_mapLists[l_hCopy] = new List<KeyValuePair<string, object>>(s_mapLists[p_hList]);
			return l_hCopy;
		}

		public static int pepOptionListCreate(int p_iId)
		{
			lock (s_cLock)
			{
				nint l_hList = NewHandle();
				s_mapLists[l_hList] = new List<KeyValuePair<string, object>>();
				return Put(nameof(pepOptionListCreate), p_iId, l_hList);
			}
		}

		public static nint pepOptionListCreate_OutResult_GetListHandle(int p_iId) { return Get<nint>(nameof(pepOptionListCreate), p_iId); }

		static int AddElement(nint p_hList, string p_sName, object p_cValue)
		{
			lock (s_cLock)
			{
				if (!s_mapLists.TryGetValue(p_hList, out var l_cList))
					return ERROR_INVALID_HANDLE;
				int l_iIndex = l_cList.FindIndex(e => e.Key == p_sName);
				if (l_iIndex < 0)
					l_cList.Add(new KeyValuePair<string, object>(p_sName, p_cValue));
				else
					l_cList[l_iIndex] = new KeyValuePair<string, object>(p_sName, p_cValue);
				return 0;
			}
		}

		public static int pepOptionListAddChildOptionListElement(nint p_hList, string p_sName, nint p_hChild)
		{
			lock (s_cLock)
			{
				return s_mapLists.ContainsKey(p_hChild) ? AddElement(p_hList, p_sName, new ChildList(p_hChild)) : ERROR_INVALID_HANDLE;
			}
		}

		public static int pepOptionListAddIntElement(nint p_hList, string p_sName, long p_lValue) { return AddElement(p_hList, p_sName, p_lValue); }

		public static int pepOptionListAddStringElement(nint p_hList, string p_sName, string p_sValue) { return AddElement(p_hList, p_sName, p_sValue); }

		public static int pepOptionListGetElementList(nint p_hList)
		{
			lock (s_cLock)
			{
				if (!s_mapLists.TryGetValue(p_hList, out var l_cList))
					return ERROR_INVALID_HANDLE;
				return Put(nameof(pepOptionListGetElementList), p_hList, string.Join(",", l_cList.Select(e => e.Key)));
			}
		}

		public static string pepOptionListGetElementList_OutResult_GetElementList(nint p_hList) { return Get<string>(nameof(pepOptionListGetElementList), p_hList); }

		/// <summary>Reads an element of type T: an unknown list or name, or another type, gives a code.</summary>
		static int GetElement<T>(string p_sFunction, nint p_hList, string p_sName)
		{
			lock (s_cLock)
			{
				if (!s_mapLists.TryGetValue(p_hList, out var l_cList))
					return ERROR_INVALID_HANDLE;
				int l_iIndex = l_cList.FindIndex(e => e.Key == p_sName);
				if (l_iIndex < 0)
					return ERROR_UNKNOWN_ELEMENT;
				if (!(l_cList[l_iIndex].Value is T))
					return ERROR_WRONG_TYPE;
				return Put(p_sFunction, p_hList, l_cList[l_iIndex].Value);
			}
		}

		public static int pepOptionListGetChildOptionListElement(nint p_hList, string p_sName) { return GetElement<ChildList>(nameof(pepOptionListGetChildOptionListElement), p_hList, p_sName); }
		public static nint pepOptionListGetChildOptionListElement_OutResult_GetHandleElement(nint p_hList) { return Get<ChildList>(nameof(pepOptionListGetChildOptionListElement), p_hList).m_hList; }

		public static int pepOptionListGetIntElement(nint p_hList, string p_sName) { return GetElement<long>(nameof(pepOptionListGetIntElement), p_hList, p_sName); }
		public static long pepOptionListGetIntElement_OutResult_GetIntElement(nint p_hList) { return Get<long>(nameof(pepOptionListGetIntElement), p_hList); }

		public static int pepOptionListGetStringElement(nint p_hList, string p_sName) { return GetElement<string>(nameof(pepOptionListGetStringElement), p_hList, p_sName); }
		public static string pepOptionListGetStringElement_OutResult_GetStringElement(nint p_hList) { return Get<string>(nameof(pepOptionListGetStringElement), p_hList); }

		/// <summary>A child list's handle, kept apart from an int element's value.</summary>
		class ChildList
		{
			public readonly nint m_hList;
			public ChildList(nint p_hList) { m_hList = p_hList; }
		}
	}
}
