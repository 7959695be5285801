/*
 * Raised when a path lookup finds no provider for a setting.
 */
using System;

namespace GoFig
{
	[Serializable]
	public class GoFigureProviderNotFoundException : Exception
	{
		public GoFigureProviderNotFoundException(string message)
			: base(message)
		{
		}
	}
}
