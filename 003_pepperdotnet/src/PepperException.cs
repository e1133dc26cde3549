/*
 * Exception for a failed library call, carrying the call's numeric result code and, optionally, a
 * message.
 */
using System;

namespace pepperdotnet
{
    [System.SerializableAttribute()]
    public class PepperException : Exception
    {
        private Int64 m_iFunctionResult;

        /// <summary>
        /// The base message is empty here, so the result code is the only detail a catcher
        /// receives.
        /// </summary>
        public PepperException(Int64 p_iFunctionResult) : base("")
        {
            m_iFunctionResult = p_iFunctionResult;
        }

        // Constructor with custom error message
        public PepperException(String p_strErrorMessage) : base(p_strErrorMessage) { }

        public PepperException(String p_strErrorMessage, Int64 p_iFunctionResult) : base(p_strErrorMessage)
        {
            m_iFunctionResult = p_iFunctionResult;
        }

        /// <summary>
        /// Returns zero when the exception was built from a message alone, since that constructor
        /// never sets the field.
        /// </summary>
        public Int64 getFunctionResult()
        {
            return (m_iFunctionResult);
        }
    };
}
