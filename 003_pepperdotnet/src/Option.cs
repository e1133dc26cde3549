/*
 * Holds one value that is either a string, a long or a nested OptionList, with m_iType recording
 * which constructor set it. Each getter checks that tag first and throws PepperException with code
 * -1 on a mismatch, so callers should test getiType before reading. Fields for the other two kinds
 * keep their default values.
 */
using System;

namespace pepperdotnet
{
	/// <summary>
	/// Option for the PEPPER library, it maps to either int, string or option list.
	/// </summary>
	public class Option
	{
		/// <summary>
		/// Value inside this Option is a string.
		/// </summary>
		public const int STRING = 1;
		/// <summary>
		/// Value inside this Option is an int.
		/// </summary>
		public const int INT = 2;
		/// <summary>
		/// Value inside this Option is a list.
		/// </summary>
		public const int LIST = 3;

		/// <summary>
		/// Type of this option.
		/// <p>Type can be one STRING, LIST or INT.
		/// </summary>
		private int m_iType;

		/// <summary>
		/// Value of this option, iff the value is of type INT.
		/// </summary>
		private long m_lOption;
		/// <summary>
		/// Value of this option, iff the value is of type STRING.
		/// </summary>		
		private string m_strOption;
		/// <summary>
		/// Value of this option, iff the value is of type LIST.
		/// </summary>
		private OptionList m_cOptionList;

		/// <summary>
		/// Constructor accepting a string.
		/// </summary>
		/// <param name="p_strValue">Option value.</param>
		public Option(string p_strValue)
		{
			// Null is accepted and stored, so getString can return null while the type is still
			// STRING.
			this.m_strOption = p_strValue;
			this.m_iType = STRING;
		}

		/// <summary>
		/// Constructor accepting an int.
		/// </summary>
		/// <param name="p_lValue">Option value.</param>
		public Option(long p_lValue)
		{
			// Stored as a long although the tag is named INT; getInt returns the full 64-bit
			// value.
			this.m_lOption = p_lValue;
			this.m_iType = INT;
		}

		/// <summary>
		/// Constructor accepting an option-list.
		/// </summary>
		/// <param name="p_cValue">Option value.</param>
		public Option(OptionList p_cValue)
		{
			// Nested lists make the structure recursive: a list option can hold further options of
			// any of the three kinds.
			this.m_cOptionList = p_cValue;
			this.m_iType = LIST;
		}

		/// <summary>Get type of option</summary>
		/// <returns>	1 - STRING 
		/// 			2 - INT 
		/// 			3 - LIST</returns>
		public int getiType() { return this.m_iType; }

		/// <summary>	Gets the option value as a string.</summary>
		/// <returns>	The option as a string. </returns>
		public string getString() 
		{
			// A mismatched read throws instead of returning the unused field, e.g. getString on an
			// Option built from 5L throws because its tag is 2.
			if (STRING != this.m_iType) {
				throw new PepperException("Tried getString but content type is not a string", -1);
			}
			return this.m_strOption;
		}

		/// <summary>	Gets the option value as an int. </summary>
		/// <returns>	The option as an int </returns>
		public long getInt()
		{
			if (INT != this.m_iType)
			{
				throw new PepperException("Tried getInt but content type is not numerical", -1);
			}
			return this.m_lOption;
		}

		/// <summary>Gets this option as a list.
		/// </summary>
		/// <returns>	The option as an OptionList </returns>
		public OptionList getList()
		{
			if (LIST != this.m_iType) {
				throw new PepperException("Tried getList but content type is not a list", -1);
			}
			return this.m_cOptionList;
		}
	}
}
