/*
 * Acts as a string-keyed dictionary of Option values that can also carry a native list pointer.
 * Lists built by the caller for input hold IntPtr.Zero, while getNativeHandle returns whatever
 * pointer was passed to the second constructor.
 */
using System;
using System.Collections.Generic;

namespace pepperdotnet
{
	/// <summary>
	/// Option list represents a map of options.
	/// This subclass of map ensures that only valid options (of type Option) are stored in "this" map.
	/// </summary>
	public class OptionList : Dictionary<String, Option>
	{
		/// <summary> 
		/// A reference to the PEPPER memory.
		/// </summary>
		private IntPtr m_pListReference;

		/// <summary>
		/// Basic constructor, which doesn't reference a PEPPER-specific memory page.
		/// This is the default behavior, and might be used to set configuration, add 
		/// operation input, etc..
		/// </summary>
		public OptionList()
		{
			// IntPtr.Zero marks a list that has no native memory behind it.
			this.m_pListReference = System.IntPtr.Zero;
		}
		/// <summary>
		/// Additional constructor, which also references
		/// a PEPPER-specific memory page. This is only used to return 
		/// operation results.
		/// </summary>
		/// <param name="pReference">Reference to PEPPER memory.</param>
		public OptionList(IntPtr pReference)
		{
			// The pointer is only stored; nothing in this class reads or frees it.
			this.m_pListReference = pReference;
		}

		/// <summary> Returns the native handle of this option list. </summary>
		/// <returns> IntPtr native handle </returns>
		public IntPtr getNativeHandle()
		{
			return this.m_pListReference;
		}
	}
}
