using System;

namespace CyteTec.Time{
	public class TimeUtil {
		
		private static readonly DateTime UNIX_BASE_TIME = new DateTime( 1970, 1, 1 );
		
		/// <summary>
		/// www.mono-project.com/FAQ:_Technical#How_to_get_the_equivalent_of_Utc_TickCount.3F
		/// Returns the number of milliseconds that have elapsed since the Unix epoch
		/// </summary>
		/// <returns>The time millis.</returns>
		public static long CurrentTimeMillis() {
			// Both sides are in UTC, so daylight saving time does not shift the result.
			TimeSpan currentTimeMillis = DateTime.UtcNow - UNIX_BASE_TIME;
			
			return (long)currentTimeMillis.TotalMilliseconds;
		}
		
		public static long NowToUnixTimestamp() {
			return DateTimeToUnixTimestamp(DateTime.Now);
		}
		
		public static long DateTimeToUnixTimestamp(DateTime dateTime) {
			// A local (or unspecified) time is taken to UTC first; a time exactly 10 seconds after
			// the epoch returns 10.
			TimeSpan timestamp = dateTime.ToUniversalTime() - UNIX_BASE_TIME;
			return (long)timestamp.TotalSeconds;
		}
		
	}
}
