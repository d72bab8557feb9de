using System;

namespace FenbeTec
{
  static class Time
  {
    /// <summary>
    /// Counts milliseconds since the Unix epoch, rounded to a whole number. For example, epoch plus
    /// 1.5 s gives 1500.
    /// </summary>
    public static double GetTimestamp(DateTime now)
    {
      DateTime start = new DateTime(1970, 1, 1);
      return Convert.ToInt64((now.Subtract(start)).TotalMilliseconds);
    }
  }
}
