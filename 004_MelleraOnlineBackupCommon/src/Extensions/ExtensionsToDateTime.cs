/*
 * Compares two DateTimes at a precision set by a format pattern: each is formatted and parsed
 * back, dropping finer fields, so "yyyy-MM-dd HH:mm" ignores seconds.
 */
using System;

namespace Mellera.OnlineBackup.Common.Extensions
{
	public static class ExtensionsToDateTime
	{
		public static bool EqualsToWithPrecision(this DateTime t1, DateTime t2, string pattern)
		{
			var t1Rounded = DateTime.Parse(t1.ToString(pattern));
			var t2Rounded = DateTime.Parse(t2.ToString(pattern));
			return t1Rounded.Equals(t2Rounded);
		}
	}

}
