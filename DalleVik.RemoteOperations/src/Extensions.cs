/*
 * Adds extension methods that compare a string with an enum's name, treating null or empty strings
 * as unequal, and format vehicle command codes as zero-padded four-digit numbers.
 */
#nullable enable

using System;

namespace DalleVik.RemoteOperations;

public static class Extensions
{
    public static bool IsEqualTo(this string? compare, Enum value,
        StringComparison comparison = StringComparison.InvariantCultureIgnoreCase)
    {
        if (string.IsNullOrEmpty(compare))
            return false;

        return string.Equals(compare, value.ToString(), comparison);
    }

    public static string GetNumericalCode(this Models.VehicleCommandCodes commandCode)
    {
        var code = (int) commandCode;
        // A value of 7 gives "0007"; values with more than four digits are not truncated.
        return code.ToString("D4");
    }
}
