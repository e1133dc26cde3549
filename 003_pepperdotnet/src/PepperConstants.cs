/*
 * Constants of the PEPPER library that an Instance's callback receives.
 */
namespace pepperdotnet
{
	public abstract class PepperConstants
	{
		/// <summary>
		/// Callback event: an operation has finished. The callback's option is the operation, its
		/// lists are the operation's output and input options.
		/// </summary>
		public const int CALLBACK_EVENT_OPERATION_FINISHED = 3;
	}
}
