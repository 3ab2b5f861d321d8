using System;
using System.Text;
using System.Text.RegularExpressions;


namespace Brametra.DataAccess.IMAP
{
/// <summary>
/// Parses and formats mail-header and IMAP INTERNALDATE timestamps, returning UTC.
/// </summary>
internal class InternetMessageDateTime
{
    public static bool ParseDateHeader(string strDateTime, out DateTime? dateTime)
    {
        // Day of week, seconds, numeric zone and a trailing zone name are optional; the match need
        // not start the string.
        string pattern = $@"\s*((?'day_of_week'\w{{3}}),\s*)?(?'day'\d{{1,2}})\s+(?'month'\w+)\s+(?'year'\d{{2}}|\d{{4}})\s+(?'hour'\d{{1,2}})\s*:\s*(?'minute'\d{{2}})\s*(?::\s*(?'second'\d{{2}}))?\s*(?'zone'[\+\-]\d{{4}})?(?:\s*(?'obs_zone'\w{{2,3}}))?";
        return _Parse(pattern, strDateTime, out dateTime);
    }

    public static bool ParseInternalDate(string strDateTime, out DateTime? dateTime)
    {
        // Strict INTERNALDATE form, for example "05-Mar-2024 14:30:00 +0100".
        string pattern = $@"\s?(?'day'\d{{1,2}})-(?'month'\w+)-(?'year'\d{{4}})\s+(?'hour'\d{{2}}):(?'minute'\d{{2}}):(?'second'\d{{2}})\s(?'zone'[\+\-]\d{{4}})";
        return _Parse(pattern, strDateTime, out dateTime);
    }

    public static bool _Parse(string pattern, string strDateTime, out DateTime? dateTime)
    {
        dateTime = null;

        if (String.IsNullOrEmpty(strDateTime))
        {
            return false;
        }
        var match = Regex.Match(strDateTime, pattern);
        if (!match.Success)
        {
            return false;
        }

        int year = int.Parse(match.Groups["year"].Value);
        // Two-digit years pivot at 50: "49" is 2049 and "50" is 1950.
        if (year < 100)
        {
            year += year < 50 ? 2000 : 1900;
        }

        int month = 0;
        // Month names are matched case-sensitively; any other spelling fails the parse.
        switch (match.Groups["month"].Value)
        {
            case "Jan":
                month = 1;
                break;             
            case "Feb":
                month = 2;
                break;             
            case "Mar":
                month = 3;
                break;             
            case "Apr":
                month = 4;
                break;             
            case "May":
                month = 5;
                break;             
            case "Jun":
                month = 6;
                break;             
            case "Jul":
                month = 7;
                break;
            case "Aug":
                month = 8;
                break;             
            case "Sep":
                month = 9;
                break;             
            case "Oct":
                month = 10;
                break;             
            case "Nov":
                month = 11;
                break;             
            case "Dec":
                month = 12;
                break;
            default:
                return false;
        }

        // The day is range-checked against the month; an impossible date like 31 Feb fails the parse.
        int day = int.Parse(match.Groups["day"].Value);
        if (day < 1 || day > DateTime.DaysInMonth(year, month))
        {
            return false;
        }
        
        int hour = int.Parse(match.Groups["hour"].Value);
        if (hour < 0 || hour > 23)
        {
            return false;
        }
        
        int minute = int.Parse(match.Groups["minute"].Value);
        if (minute < 0 || minute > 59)
        {
            return false;
        }

        int second = 0;
        if (!String.IsNullOrEmpty(match.Groups["second"].Value))
        {
            second = int.Parse(match.Groups["second"].Value);
            if (second < 0 || second > 59)
            {
                return false;
            }
        }

        var zone = match.Groups["zone"].Value;

        dateTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
        // The offset is subtracted to reach UTC: 10:00 +0200 becomes 08:00, and 10:00 -0500
        // becomes 15:00. Without a numeric zone the time is taken as UTC.
        if (!String.IsNullOrEmpty(zone) && zone.Length == 5)
        {
            int zoneHour = int.Parse(zone.Substring(1, 2));
            int zoneMinute = int.Parse(zone.Substring(3, 2));

            if (zone[0] == '-')
            {
                dateTime = dateTime.Value.Add(new TimeSpan(zoneHour, zoneMinute, 0));
            }
            else
            {
                dateTime = dateTime.Value.Add(new TimeSpan(-zoneHour, -(zoneMinute), 0));
            }
        }

        return true;
    }

    /// <summary>
    /// Writes "5 Mar 2024 14:30:00 +0000"; the value is always labelled UTC whatever its Kind.
    /// </summary>
    public static string CreateFrom(DateTime dt)
    {
        var builder = new StringBuilder();
        builder.Append(GenerateDayOfWeek(dt));
        builder.Append(GenerateDate(dt));
        builder.Append(GenerateTime(dt));

        return builder.ToString();
    }

    private static string GenerateDayOfWeek(DateTime dt)
    {
        return "";

	}

    private static string GenerateDate(DateTime dt)
    {
        var builder = new StringBuilder();
        builder.Append(dt.Day.ToString());
        builder.Append(" ");
        switch (dt.Month)
        {
            case 1:
                builder.Append("Jan");
                break;
            case 2:
                builder.Append("Feb");
                break;
            case 3:
                builder.Append("Mar");
                break;
            case 4:
                builder.Append("Apr");
                break;
            case 5:
                builder.Append("May");
                break;
            case 6:
                builder.Append("Jun");
                break;
            case 7:
                builder.Append("Jul");
                break;
            case 8:
                builder.Append("Aug");
                break;
            case 9:
                builder.Append("Sep");
                break;
            case 10:
                builder.Append("Oct");
                break;
            case 11:
                builder.Append("Nov");
                break;
            case 12:
                builder.Append("Dec");
                break;
        }
        builder.Append(" ");
        builder.Append(dt.Year.ToString());
        builder.Append(" ");

        return builder.ToString();
    }

    private static string GenerateTime(DateTime dt)
    {
        var builder = new StringBuilder();
        // Time fields are zero-padded to two digits, unlike the day.
        builder.Append(dt.Hour.ToString("D2"));
        builder.Append(":");
        builder.Append(dt.Minute.ToString("D2"));
        builder.Append(":");
        builder.Append(dt.Second.ToString("D2"));
        builder.Append(" +0000");

        return builder.ToString();
    }
}
}
