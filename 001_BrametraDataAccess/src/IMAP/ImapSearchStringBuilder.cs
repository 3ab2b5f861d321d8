using System;
using System.Text;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.IMAP
{
/// <summary>
/// Turns a simple search filter into IMAP SEARCH criteria; each criterion ends with a space so
/// pieces can be joined directly.
/// </summary>
internal class ImapSearchStringBuilder
{
    /// <summary>
    /// An empty filter list yields an empty string.
    /// </summary>
    public string Build(BrametraSimpleSearchFilter simpleSearchFilter)
    {
        var builder = new StringBuilder();
        foreach (var item in simpleSearchFilter.Filters)
        {
            builder.Append(BuildSearchString(item));
        }
        return builder.ToString();
    }

    /// <summary>
    /// Any value type not listed here throws NotImplementedException.
    /// </summary>
    private string BuildSearchString(System.Collections.Generic.KeyValuePair<string, object> item)
    {
        if (item.Value is BrametraSimpleSearchFilter.SimpleStringFilter)
        {
            // Only string criteria are upper-cased, because their key is sent to the server as the
            // search keyword.
            return BuildSearchString(item.Key.ToUpper(), (BrametraSimpleSearchFilter.SimpleStringFilter) item.Value);
        }
        if (item.Value is BrametraSimpleSearchFilter.SimpleDateTimeFilter)
        {
            return BuildSearchString(item.Key, (BrametraSimpleSearchFilter.SimpleDateTimeFilter) item.Value);
        }
        if (item.Value is BrametraSimpleSearchFilter.SimpleIntFilter)
        {
            return BuildSearchString(item.Key, (BrametraSimpleSearchFilter.SimpleIntFilter) item.Value);
        }
        if (item.Value is BrametraSimpleSearchFilter.SimpleBooleanFilter)
        {
            return BuildSearchString(item.Key, (BrametraSimpleSearchFilter.SimpleBooleanFilter) item.Value);
        }
        if (item.Value is BrametraSimpleSearchFilter.SimpleKindFilter)
        {
            return BuildSearchString((BrametraSimpleSearchFilter.SimpleKindFilter)item.Value);
        }
        throw new NotImplementedException();
    }
    

    /// <summary>
    /// A null value means "no condition" and adds nothing; only IsFlagged is supported.
    /// </summary>
    private string BuildSearchString(string criteria, BrametraSimpleSearchFilter.SimpleBooleanFilter simpleBooleanFilter)
    {
        if (!simpleBooleanFilter.Value.HasValue)
        {
            return "";
        }
        if (criteria == "IsFlagged")
        {
			if (!simpleBooleanFilter.Value.Value)
            {
                return "UNFLAGGED ";
            }
            return "FLAGGED ";
        }
        throw new NotImplementedException();
    }

    /// <summary>
    /// IMAP has only strict SMALLER and LARGER, so inclusive bounds are shifted by one: "&lt;= 100"
    /// becomes SMALLER 101 and "&gt;= 100" becomes LARGER 99.
    /// </summary>
    private string BuildSearchString(string criteria, BrametraSimpleSearchFilter.SimpleIntFilter simpleIntFilter)
    {
        if (!simpleIntFilter.Value.HasValue)
        {
            return "";
        }
        if (criteria != "Size") throw new NotImplementedException($"BuildSearchString is not implemented for {criteria}");

        var builder = new StringBuilder();
        // Equality is sent as the negation of "smaller or larger": NOT OR SMALLER 100 LARGER 100
        // matches exactly 100.
        if (simpleIntFilter.Condition == BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsEqualTo)
        {
            builder.Append("NOT ");
        }
        switch (simpleIntFilter.Condition)
        {
            case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsEqualTo:
            case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsNotEqualTo:
                builder.Append("OR SMALLER ");
                builder.Append(simpleIntFilter.Value);
                builder.Append(" LARGER ");
                builder.Append(simpleIntFilter.Value);
                break;
            case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsLessThanOrEqualTo:
                builder.Append("SMALLER ");
                builder.Append(simpleIntFilter.Value + 1);
                break;
            case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsGreaterThanOrEqualTo:
                builder.Append("LARGER ");
                builder.Append(simpleIntFilter.Value - 1);
                break;
            case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsGreaterThan:
                builder.Append("LARGER ");
                builder.Append(simpleIntFilter.Value);
                break;
            case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kIsLessThan:
                builder.Append("SMALLER ");
                builder.Append(simpleIntFilter.Value);
                break;
            // Inclusive range: between 10 and 20 gives LARGER 9 SMALLER 21; two adjacent keys are
            // ANDed by IMAP.
            case BrametraSimpleSearchFilter.SimpleIntFilter.ConditionsIds.kBetween:
                builder.Append("LARGER ");
                builder.Append(simpleIntFilter.Value - 1);
                builder.Append(" SMALLER ");
                builder.Append(simpleIntFilter.Value2 + 1);
                break;
            default:
                throw new NotImplementedException();
        }
        builder.Append(" ");
        return builder.ToString();
    }

    /// <summary>
    /// Only an empty Kind is accepted; any Kind set makes the search fail.
    /// </summary>
    private string BuildSearchString(BrametraSimpleSearchFilter.SimpleKindFilter simpleKindFilter)
    {
        if (simpleKindFilter.Kind == null)
        {
            return "";
        }
        throw new System.NotSupportedException("Imap server doesn't support Kind criteria!");
    }

    /// <summary>
    /// Sent and Created use the header date (SENT*); Received and SmartDateTime use the internal
    /// date.
    /// </summary>
    private string BuildSearchString(string criteria, BrametraSimpleSearchFilter.SimpleDateTimeFilter simpleDateTimeFilter)
    {
        if (!simpleDateTimeFilter.On.HasValue && !simpleDateTimeFilter.After.HasValue && !simpleDateTimeFilter.Before.HasValue)
        {
            return "";
        }
        string BEFORE;
        string SINCE;
        switch (criteria)
        {
            case "Created":
            case "Sent":
                BEFORE = "SENTBEFORE ";
                SINCE = "SENTSINCE ";
                break;
            case "SmartDateTime":
            case "Received":
                BEFORE = "BEFORE ";
                SINCE = "SINCE ";
                break;
            default:
                throw new NotImplementedException($"BuildSearchString is not implemented for {criteria}");
        }

        var after = simpleDateTimeFilter.After;
        var before = simpleDateTimeFilter.Before;

        var builder = new StringBuilder();
        // On takes precedence over After and Before; On 5 Mar becomes the range from 5 Mar to 6
        // Mar before widening.
        if (simpleDateTimeFilter.On.HasValue)
        {
            after = simpleDateTimeFilter.On.Value;
            before = simpleDateTimeFilter.On.Value.AddDays(1);
        }
        // IMAP dates carry no time, so both ends are widened by a day: After 5 Mar, Before 7 Mar
        // give SINCE 4-Mar-2024 BEFORE 8-Mar-2024.
        if (before.HasValue)
        {
            before = before.Value.AddDays(1);
        }

        if (after.HasValue)
        {
            after = after.Value.AddDays(-1);
            if (before.HasValue)
            {
                builder.Append(SINCE);
                builder.Append(DateTimeToString(after.Value));
                builder.Append(' ');
                builder.Append(BEFORE);
                builder.Append(DateTimeToString(before.Value));
            }
            else
            {
                builder.Append(SINCE);
                builder.Append(DateTimeToString(after.Value));
            }
        }
        else
        {
            builder.Append(BEFORE);
            builder.Append(DateTimeToString(before.Value));
        }
        builder.Append(" ");
        return builder.ToString();
    }

    /// <summary>
    /// IMAP date form, day without padding: 5 March 2024 gives "5-Mar-2024".
    /// </summary>
    private string DateTimeToString(DateTime dt)
    {
        var builder = new StringBuilder();
        builder.Append(dt.Day);
        builder.Append('-');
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
        builder.Append('-');
        builder.Append(dt.Year);
        return builder.ToString();
    }

    private string BuildSearchString(string criteria, BrametraSimpleSearchFilter.SimpleStringFilter simpleStringFilter)
    {
        var builder = new StringBuilder();
        if (simpleStringFilter.Contains.Count > 0)
        {
            builder.Append(BuildSearchString(criteria, simpleStringFilter.Contains));
        }
        if (simpleStringFilter.DoesNotContain.Count > 0)
        {
            builder.Append("NOT ");
            builder.Append(BuildSearchString(criteria, simpleStringFilter.DoesNotContain));
        }

        return builder.ToString();
    }

    /// <summary>
    /// N values need N-1 prefix ORs: two values give OR SUBJECT "a" SUBJECT "b".
    /// </summary>
    private string BuildSearchString(string criteria, System.Collections.Generic.List<string> list)
    {
        var builder = new StringBuilder();
        for (int i = 0; i < list.Count-1; i++)
        {
            builder.Append("OR ");
        }
        foreach (var item in list)
        {
            builder.Append(criteria);
            builder.Append(" ");
            builder.Append('"');
            // Backslash is escaped before the quote, so added escapes are not doubled; a null item
            // becomes an empty quoted string.
            builder.Append(item?.Replace("\\", "\\\\").Replace("\"", "\\\""));
            builder.Append("\" ");
        }
        return builder.ToString();
    }
}
}
