using System;
using System.Globalization;

public static class UnitsUtility
{
    /// <summary>
    /// A count as shown on labels: 999 → "999", 1500 → "1.5K", 2000000 → "2M" (cut, not rounded, to one decimal).
    /// </summary>
    public static string ConvertNumber(int number)
    {
        // Widens to long before Abs, because Math.Abs(int.MinValue) throws OverflowException.
        long abs = Math.Abs((long)number);
        if (abs < 1000)
            return number.ToString(CultureInfo.InvariantCulture);

        string[] units = { "K", "M", "B" };
        // The thresholds use the absolute value. int tops out near 2.1 billion, so B is the
        // largest unit needed.
        int unit = abs < 1000000 ? 0 : abs < 1000000000 ? 1 : 2;
        // Truncates to tenths: 1550 gives 15 → "1.5K", and 999999 gives 9999 → "999.9K", never
        // rounding up. A zero tenth is dropped, so 2000000 → "2M".
        long tenths = abs * 10 / (long)Math.Pow(1000, unit + 1);
        return (number < 0 ? "-" : string.Empty) + (tenths / 10) + (tenths % 10 != 0 ? "." + (tenths % 10) : string.Empty) + units[unit];
    } // end of ConvertNumber()
} // end of class UnitsUtility
