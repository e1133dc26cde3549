/*
 * Wraps one native PEPPER instance behind an abstract base class. The constructor creates the
 * native instance and stores its handle, and every later call passes that handle to the
 * PepperDotNet entry points. Each step follows the same pattern: convert the OptionList input with
 * Helper.mapToList, call the native function, and throw PepperException on a non-zero status. It
 * then fetches the results through the matching _OutResult_ getters. Operation steps return a
 * Future built from the instance handle, an operation handle and an output-options handle, while
 * pepConfigure and pepUtility turn their output handle straight into an OptionList.
 * pepFreeInstance must come last, after which the stored handle is the invalid value.
 */
using System;

namespace pepperdotnet
{
	/// <summary>
	/// An instance of PEPPER abstracts the pepper library.
	/// Specifically, a PEPPER-instance will provide a single method (needs to be implemented for 
	/// the concrete language), through which PEPPER communicates with this
	/// instance. This method will be invoked for every PEPPER event that is relevant
	/// to this instance. This can among others be the presence/absence of an online connection,
	/// or e.g. the availability of a finished operation. 
	/// An instance also serves as a handle to the native PEPPER instance which itself
	/// is concrete architecture dependent (e.g. 64-bit vs. 32-bit), but followes the 
	/// above described requirements.
	/// 
	/// For more information and the inner workings, please have a lookt at the 
	/// "client pepper" for your concrete architecture and language.
	/// </summary>
	public abstract class Instance : PepperConstants
	{
		// Language constants.
		public const long PEP_LANGUAGE_ENGLISH = 25966L;
		public const long PEP_LANGUAGE_GERMAN  = 25701L;
		public const long PEP_LANGUAGE_FRENCH  = 26226L;
		public const long PEP_LANGUAGE_ITALIAN = 26996L;

		/// <summary>
		/// Handle of the PEPPER instance. This handle is used internally, by PEPPER,
		/// to identify this instance.
		/// </summary>
		private IntPtr m_hInstance;

		/// <summary>
		/// Implementation of the PEPPER library: 0 signals a stub implementation, 
		/// greater than 0 signales the implementation of the DLL.
		/// Note that 0 can be used for debugging, i.e. to test if the programm runs as expected
		/// without the need of a DLL.
		/// </summary>
		private int m_iImplementation;

		/// <summary>
		/// This method will be invoced by the PEPPER implementation upon a PEPPER-event.
		/// <p>
		///  @note This method will be invoced from another thread than this instance, with
		/// the respective overhead that comes with it, when you do non-threadsafe programming.
		/// 
		/// This method will be invoced by PEPPER for an event that is relevant to
		/// this instance. Like an online connection going up or down, or an operation
		/// that had finished.
		/// </summary>
		/// <param name="p_iCallbackEvent">Event that took place. Indication for PEPPER-being online or offline.
		/// <p>
		/// Please have a look at PepperConstants for a detailed list of possible values.
		/// </param>
		/// <param name="p_iCallbackOption">For online/offline event: is either CALLBACK_EVENT_ONLINE or CALLBACK_EVENT_OFFLINE.
		/// For an operation that has return results (copy, preview), this callback event
		/// functions as a mean to accept the returned result.
		/// 
		/// <p>
		/// Please have a look at PepperConstants for a detailed list of possible values.
		/// </param>
		/// <param name="p_cOutputOptions">For results that are handed using this method: These are the
		/// provided values along the operation</param>
		/// <param name="p_pInputOptions">For operations that require a result (copy, preview), these are
		/// the operations input set.</param>
		public abstract void callback(int p_iCallbackEvent, int p_iCallbackOption, OptionList p_cOutputOptions, OptionList p_pInputOptions);

		/// <summary>
		/// "Invalid handle" has not been exported, thus this static method is introduced. 
		/// </summary>
		/// <returns>Invalid handle.</returns>
		public static IntPtr PEP_INVALID_HANDLE()
		{
			// -1 serves as the invalid handle value; pepFreeInstance assigns it after a successful
			// free, so a freed object no longer holds the native handle.
			return new IntPtr(-1);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="p_iImplementation">The implementation to load. <p>-1 : UNDEFINED
		/// <p>0 : stub implementation
		/// <p>greater than 0 : implementation of DLL</param>
		/// <param name="p_iInstanceId">Numerical identier of this instance.</param>
		/// <exception cref="PepperException">When creation of PEPPER instance has failed, this exception is thrown including the error code and a message.</exception>
		protected Instance(int p_iImplementation, int p_iInstanceId)
		{
			// Set implementation.
			this.m_iImplementation = p_iImplementation;

			// The native create call takes the caller's numeric id and returns only a status code;
			// the handle is fetched separately below with the same id, so both calls must use the
			// same p_iInstanceId.
			int iResult = PepperDotNet.pepCreateInstance(this.m_iImplementation, p_iInstanceId);
			if (0 != iResult)
			{
				// Throwing here happens before m_hInstance is assigned, so a failed construction
				// never holds a handle; the native status code travels in the exception.
				throw new PepperException("Failed to create a new PEPPER instance", iResult);
			}

			// Pick up the generated random instance identifier.
			this.m_hInstance = PepperDotNet.pepCreateInstance_OutResult_GetInstance(p_iInstanceId);

		}

		/// <summary>
		/// This method will remove a PEPPER-instance.
		/// IMPORTANT: Upon creation of this object, a new PEPPER client instance is created and registered.
		/// To prevent memory leaks, this method must be called; at best in the destructor of the concrete
		/// Instance implementation.
		/// </summary>
		/// <exception cref="PepperException">When removal of PEPPER instance has failed, this exception is thrown including the error code and a message.</exception>
		public void pepFreeInstance()
		{
			// Frees the native instance by its handle; a non-zero status throws before the reset
			// below, leaving m_hInstance unchanged so the free can be retried.
			int iResult = PepperDotNet.pepFreeInstance(this.m_hInstance);
			if (iResult != 0)
			{
				throw new PepperException(iResult);
			}
			// Only reached on status 0; any later call on this object passes -1 to the native side
			// instead of the freed handle.
			this.m_hInstance = PEP_INVALID_HANDLE();
		}

		/// <summary>
		/// Configures PEPPER with the respective options.
		/// A list of available options can be found at PepperConstants.
		/// </summary>
		/// <param name="p_cInputOptions">Configuration options.</param>
		/// <exception cref="PepperException">When setting configure fails, this exception is thrown including the error code and a message.</exception>
		protected OptionList pepConfigure(OptionList p_cInputOptions)
		{
			// Hands this object to the native side along with the converted options; this call
			// does not return the output options, which are fetched by the getter below only after
			// a status of 0.
			int iResult = PepperDotNet.pepConfigure(this.m_hInstance, this, Helper.mapToList(p_cInputOptions));
			if (0 != iResult)
			{
				throw new PepperException(iResult);
			}

			IntPtr hOut = PepperDotNet.pepConfigure_OutResult_GetOutputOptions(this.m_hInstance);
			// Helper.listToMap turns the native output handle into an OptionList, a dictionary of
			// Option values keyed by name.
			return Helper.listToMap(hOut);
		}


		/// <summary>
		/// First step of a PEPPER-operation:
		/// it returns an async handle of the operation and an option-map with information about the operation (operation input to PEPPER).
		/// For a list of available options please consult PepperConstants.
		/// </summary>
		/// <param name="p_iOperation">An operation to execute.</param>
		/// <param name="p_cInputOptions">Configuration options.</param>
		/// <exception cref="PepperException">When preparing the operation fails, this exception is thrown including the error code and a message.</exception>
		protected Future pepPrepareOperation(int p_iOperation, OptionList p_cInputOptions)
		{
			// Status 0 means success; any other value is thrown as a PepperException carrying that
			// code, so the result getters below only run after success.
			int iResult = PepperDotNet.pepPrepareOperation(this.m_hInstance, p_iOperation, Helper.mapToList(p_cInputOptions));
			if (0L != iResult)
			{
				throw new PepperException(iResult);
			}

			// Both getters take the instance handle and the operation id rather than a per-call
			// token, so they are called right after the native step for that operation; the Future
			// bundles the operation and output-options handles with the instance handle.
			IntPtr hFuture = PepperDotNet.pepPrepareOperation_OutResult_GetOperationHandle(this.m_hInstance, p_iOperation);
			IntPtr hOut = PepperDotNet.pepPrepareOperation_OutResult_GetOutputOptionsHandle(this.m_hInstance, p_iOperation);
			return new Future(this.m_hInstance, hFuture, hOut);
		}


		/// <summary>
		/// Second step of a PEPPER-operation:
		/// This method finally executes an operation.
		/// </summary>
		/// <param name="p_iOperation">An operation to execute.</param>
		/// <param name="p_cInputOptions">Configuration options.</param>
		/// <exception cref="PepperException">When starting the operation fails, this exception is thrown including the error code and a message.</exception>
		protected Future pepStartOperation(int p_iOperation, OptionList p_cInputOptions)
		{
			// Same status check and handle fetch as pepPrepareOperation, using the start variants
			// of the native entry points.
			int iResult = PepperDotNet.pepStartOperation(this.m_hInstance, p_iOperation, Helper.mapToList(p_cInputOptions));
			if (0L != iResult)
			{
				throw new PepperException(iResult);
			}

			IntPtr hFuture = PepperDotNet.pepStartOperation_OutResult_GetOperationHandle(this.m_hInstance, p_iOperation);
			IntPtr hOut = PepperDotNet.pepStartOperation_OutResult_GetOutputOptionsHandle(this.m_hInstance, p_iOperation);
			return new Future(this.m_hInstance, hFuture, hOut);
		}

		/// <summary>
		/// This method prepares, starts and finalizes an operation.
		/// </summary>
		/// <param name="p_iOperation">An operation to execute.</param>
		/// <param name="p_cInputOptions">Configuration options.</param>
		/// <exception cref="PepperException">When executing the operation fails, this exception is thrown including the error code and a message.</exception>
		protected Future pepExecuteOperation(int p_iOperation, OptionList p_cInputOptions)
		{
			// Runs the whole operation in one native call instead of separate prepare, start and
			// finalize calls; the returned Future has the same shape as the single steps'.
			int iResult = PepperDotNet.pepExecuteOperation(this.m_hInstance, p_iOperation, Helper.mapToList(p_cInputOptions));
			if (0L != iResult)
			{
				throw new PepperException(iResult);
			}

			IntPtr hFuture = PepperDotNet.pepExecuteOperation_OutResult_GetOperationHandle(this.m_hInstance, p_iOperation);
			IntPtr hOut = PepperDotNet.pepExecuteOperation_OutResult_GetOutputOptionsHandle(this.m_hInstance, p_iOperation);
			return new Future(this.m_hInstance, hFuture, hOut);
		}

		/// <summary>
		/// Third and final step of the PEPPER-operation:
		/// returns an option-map with the operation-result.
		/// This method should usually only be called when event with concrete operation handle is received in the callback method.
		/// </summary>
		/// <param name="p_iOperation">The operation identifier that is expected to return results.</param>
		/// <param name="p_cInputOptions">Configuration options.</param>
		/// <exception cref="PepperException">When finalizing the operation fails, this exception is thrown including the error code and a message.</exception>
		protected Future pepFinalizeOperation(int p_iOperation, pepperdotnet.OptionList p_cInputOptions)
		{
			// Uses the finalize variants of the native entry points; the output-options handle in
			// the returned Future is where the operation's results are read from.
			int iResult = PepperDotNet.pepFinalizeOperation(this.m_hInstance, p_iOperation, Helper.mapToList(p_cInputOptions));
			if (0L != iResult)
			{
				throw new PepperException(iResult);
			}

			IntPtr hFuture = PepperDotNet.pepFinalizeOperation_OutResult_GetOperationHandle(this.m_hInstance, p_iOperation);
			IntPtr hOut = PepperDotNet.pepFinalizeOperation_OutResult_GetOutputOptionsHandle(this.m_hInstance, p_iOperation);
			return new Future(this.m_hInstance, hFuture, hOut);
		}


		/// <summary>
		/// This method will return an option-list with information from the client.
		/// </summary>
		/// <param name="p_cInputOptions">Configuration options.</param>
		/// <exception cref="PepperException">When this operation fails, this exception is thrown including the error code and a message.</exception>
		protected OptionList pepUtility(OptionList p_cInputOptions)
		{
			// Unlike the operation steps, utility takes no operation id and returns its output
			// options directly as an OptionList rather than a Future.
			int iResult = PepperDotNet.pepUtility(this.m_hInstance, Helper.mapToList(p_cInputOptions));
			if (0L != iResult)
			{
				throw new PepperException("Failed to execute utility method", iResult);
			}

			IntPtr hOut = PepperDotNet.pepUtility_OutResult_GetOutputOptionsHandle(this.m_hInstance);
			return Helper.listToMap(hOut);
		}


		/// <summary>
		/// This method can be used mostly by an end-user to decentrally handle login credentials.
		/// </summary>
		/// <param name="p_cInputOptions">Configuration options.</param>
		/// <exception cref="PepperException">When starting this operation fails, this exception is thrown including the error code and a message.</exception>
		protected Future pepAuxiliary(OptionList p_cInputOptions)
		{
			// Auxiliary results are fetched by instance handle alone, without an operation id, so
			// the Future pairs this instance with the operation handle the native side reports for
			// it.
			int iResult = PepperDotNet.pepAuxiliary(this.m_hInstance, Helper.mapToList(p_cInputOptions));
			if (0L != iResult)
			{
				throw new PepperException(iResult);
			}

			IntPtr hOperation = PepperDotNet.pepAuxiliary_OutResult_GetOperationHandle(this.m_hInstance);
			IntPtr hOut = PepperDotNet.pepAuxiliary_OutResult_GetOutputOptionsHandle(this.m_hInstance);
			return new Future(this.m_hInstance, hOperation, hOut);
		}


		/// <summary>
		/// Runs the auxiliary operation, same as pepAuxiliary.
		/// </summary>
		/// <param name="p_cInputOptions">Configuration options.</param>
		protected Future pepepAuxiliary(OptionList p_cInputOptions)
		{
			int iResult = PepperDotNet.pepAuxiliary(this.m_hInstance, Helper.mapToList(p_cInputOptions));
			if (0L != iResult)
			{
				throw new PepperException(iResult);
			}

			IntPtr hOperation = PepperDotNet.pepAuxiliary_OutResult_GetOperationHandle(this.m_hInstance);
			IntPtr hOut = PepperDotNet.pepAuxiliary_OutResult_GetOutputOptionsHandle(this.m_hInstance);
			return new Future(this.m_hInstance, hOperation, hOut);
		}
	}
}
