/*
 * Extension methods read IDataReader columns by name or by ordinal as strings, integers, decimals
 * or dates, converting with Visual Basic conversion rules. Each returns a fallback when the column
 * holds DBNull or when the read or the conversion throws. Two helpers also prepare string values
 * for SQL.
 */
using System.Data;
using Microsoft.VisualBasic.CompilerServices;

namespace Jalsanix.Payments.Service.Extensions;

internal static class DataReaderExtensions
{
    public static string ReadNullAsEmptyString(this IDataReader reader, string fieldName)
    {
        try
        {
            // Any exception, such as an unknown field name or a value that can't convert, gives an
            // empty string, just like a null column.
            return reader[fieldName] is DBNull ? string.Empty : Conversions.ToString(reader[fieldName]);
        }
        catch (Exception ex)
        {
            return string.Empty;
        }
    }

    public static int ReadNullAsZeroInteger(this IDataReader reader, string fieldName, int returnData = 0)
    {
        try
        {
            // Conversions.ToInteger rounds instead of truncating, so a decimal column holding 2.6
            // yields 3.
            return reader[fieldName] is DBNull ? returnData : Conversions.ToInteger(reader[fieldName]);
        }
        catch (Exception ex)
        {
            return returnData;
        }
    }

    public static decimal ReadNullAsZeroDecimal(this IDataReader reader, string fieldName, decimal returnData = 0)
    {
        try
        {
            return reader[fieldName] is DBNull ? returnData : Conversions.ToDecimal(reader[fieldName]);
        }
        catch (Exception ex)
        {
            return returnData;
        }
    }

    /// <summary>
    /// The ordinal overloads work like the name-based ones but let the caller choose the fallback,
    /// which defaults to an empty string or zero.
    /// </summary>
    public static string ReadStringOrEmpty(this IDataReader reader, int fieldOrdinal, string returndata = "")
    {
        try
        {
            return reader[fieldOrdinal] is DBNull ? returndata : Conversions.ToString(reader[fieldOrdinal]);
        }
        catch (Exception ex)
        {
            return returndata;
        }
    }

    public static int ReadIntegerOrZero(this IDataReader reader, int fieldOrdinal, int returndata = 0)
    {
        try
        {
            return reader[fieldOrdinal] is DBNull ? returndata : Conversions.ToInteger(reader[fieldOrdinal]);
        }
        catch (Exception ex)
        {
            return returndata;
        }
    }

    public static decimal ReadDecimalOrZero(this IDataReader reader, int fieldOrdinal, decimal returnData = 0)
    {
        try
        {
            return reader[fieldOrdinal] is DBNull ? returnData : Conversions.ToDecimal(reader[fieldOrdinal]);
        }
        catch (Exception ex)
        {
            return returnData;
        }
    }


    /// <summary>
    /// With no fallback passed, a null or failing read returns default(DateTime), which is
    /// DateTime.MinValue.
    /// </summary>
    public static DateTime ReadDateTimeOr19000101(this IDataReader reader, int fieldOrdinal,
        DateTime returndata = new())
    {
        try
        {
            return reader[fieldOrdinal] is DBNull ? returndata : Conversions.ToDate(reader[fieldOrdinal]);
        }
        catch (Exception ex)
        {
            return returndata;
        }
    }

    public static object PrepMySQLString(string str)
    {
        // Null or whitespace-only input becomes an empty string.
        if (string.IsNullOrWhiteSpace(str)) str = string.Empty;

        return str;
    }

    public static object PreparaStr(string str)
    {
        if (string.IsNullOrWhiteSpace(str)) str = string.Empty;

        // Each single quote is doubled and the whole value is wrapped in quotes, so it's becomes
        // 'it''s' and blank input becomes ''.
        return "'" + str.Replace("'", "''") + "'";
    }
}
