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
			// Both sides are in local time, so the result is milliseconds since the epoch, as long
			// as the offset from UTC is the same now and at the epoch.
			TimeSpan currentTimeMillis = DateTime.Now - UNIX_BASE_TIME.ToLocalTime();
			
			return (long)currentTimeMillis.TotalMilliseconds;
		}
		
		public static long NowToUnixTimestamp() {
			return DateTimeToUnixTimestamp(DateTime.Now);
		}
		
		public static long DateTimeToUnixTimestamp(DateTime dateTime) {
			TimeSpan timestamp = dateTime - UNIX_BASE_TIME.ToLocalTime();
			// One second is subtracted from the whole seconds, so a time exactly 10 seconds after
			// the epoch returns 9.
			return (long)timestamp.TotalSeconds - 1;
		}
		
	}
}
