/*
 * A NotImplementedException subtype with parameterless and message constructors.
 */
using System;

namespace System;
public class NotNeededException : NotImplementedException
{
	public NotNeededException()
	{
	}

	public NotNeededException(string message) : base(message)
	{
	}
}
