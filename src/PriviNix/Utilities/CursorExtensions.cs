/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using Android.Database;

namespace PriviNix.Utilities
{
	public class CursorExtensions
	{
		public CursorExtensions()
		{
		}
	}
}
