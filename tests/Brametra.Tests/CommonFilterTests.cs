using System;
using System.Linq;

using Brametra.DataAccess.Common;
using Brametra.UI.ConsoleApp;
using Xunit;

namespace Brametra.Tests
{
    /// <summary>
    /// The simple search filter as CommandLineParser builds it from --filter, read the way the
    /// connectors read it: a date criterion is a day (On) or a range [After, Before); the other
    /// criteria become the search filter tree the file connectors receive.
    /// </summary>
    [Collection("Console")]
    public class CommonFilterTests
    {
        /// <summary>
        /// Only the --filter values vary here; every other argument forms a valid EWS-to-XML
        /// command line, so a failed parse can only come from a filter. Each filter becomes its own
        /// --filter argument, in the given order.
        /// </summary>
        static BrametraSimpleSearchFilter Parse(params string[] filters)
        {
            var args = new[] { "--src_type=EWS", "--src_url=https://filter-host/EWS/Exchange.asmx", "--src_user=a@filter-host", "--src_password=p",
                "--download_main_mailbox", "--dest_type=XML", "--dest_path=/tmp" }.Concat(filters.Select(f => "--filter=" + f)).ToArray();
            CommandLineParser parser = new CommandLineParser();
            bool parsed;
            string output = CommandLineTests.Run(() => parser.Parse(args), out parsed);
            // The captured console output is the assertion message, so a refused filter shows the
            // parser's text.
            Assert.True(parsed, output);
            return parser.SourceConfig.SimpleSearchFilter;
        }

        /// <summary>
        /// On wins over After and Before and covers [On, On + 1 day). Otherwise After is inclusive
        /// and Before exclusive, and a null bound leaves that side open. Example: On 2016-07-31
        /// passes 2016-07-31 23:59 and fails 2016-08-01 00:00.
        /// </summary>
        static bool Passes(BrametraSimpleSearchFilter.SimpleDateTimeFilter filter, DateTime value)
        {
            DateTime? after = filter.On ?? filter.After;
            // Once On is set, Before is ignored.
            DateTime? before = filter.On.HasValue ? filter.On.Value.AddDays(1) : filter.Before;
            return (after == null || value >= after) && (before == null || value < before);
        }

        /// <summary>
        /// Each case checks both edges of a day. "on or before 2016-08-04" must still match 23:59
        /// that day and reject 2016-08-05 00:00.
        /// </summary>
        [Theory]
        [InlineData("Sent on 2016-07-31", "2016-07-31 00:00|2016-07-31 23:59", "2016-07-30 23:59|2016-08-01 00:00")]
        [InlineData("Sent on or before 2016-08-04", "2000-01-01 00:00|2016-08-04 23:59", "2016-08-05 00:00")]
        [InlineData("Sent on or after 2016-07-31", "2016-07-31 00:00|2030-01-01 00:00", "2016-07-30 23:59")]
        [InlineData("Sent between 2016-07-31 and 2016-08-04", "2016-07-31 00:00|2016-08-04 23:59", "2016-07-30 23:59|2016-08-05 00:00")]
        // The last criterion on a field replaces the earlier one.
        [InlineData("Sent on or after 2016-07-31|Sent on 2016-08-02", "2016-08-02 12:00", "2016-08-03 12:00")]
        public void DateConditionsCoverWholeDays(string filters, string matching, string notMatching)
        {
            // Splitting on '|' gives one --filter per criterion, and their order decides which
            // date criterion wins.
            var sent = Parse(filters.Split('|')).Sent;

            foreach (string value in matching.Split('|'))
            {
                Assert.True(Passes(sent, DateTime.Parse(value)), value + " should match " + sent);
            }
            foreach (string value in notMatching.Split('|'))
            {
                Assert.False(Passes(sent, DateTime.Parse(value)), value + " should not match " + sent);
            }
        }

        /// <summary>
        /// The range runs from the start of day "first" to just before day "last + 1". "in the last
        /// 7 days" spans 8 days, from today - 7 through today; "in the next 7 days" spans 7, from
        /// today through today + 6.
        /// </summary>
        [Theory]
        // Offsets in days from today: first and last day inside, the days just outside.
        [InlineData("Yesterday", -1, -1)]
        [InlineData("today", 0, 0)]
        [InlineData("Tomorrow", 1, 1)]
        [InlineData("in the last 7 days", -7, 0)]
        [InlineData("in the next 7 days", 0, 6)]
        public void RelativeDayConditions(string condition, int first, int last)
        {
            var received = Parse("Received " + condition).Received;
            DateTime today = DateTime.Today;

            Assert.True(Passes(received, today.AddDays(first)));
            // Adding last + 1 days and subtracting a second gives 23:59:59 of the last day, the
            // last instant inside.
            Assert.True(Passes(received, today.AddDays(last + 1).AddSeconds(-1)));
            // One second before the first day and midnight after the last day must both fall
            // outside.
            Assert.False(Passes(received, today.AddDays(first).AddSeconds(-1)));
            Assert.False(Passes(received, today.AddDays(last + 1)));
        }

        [Theory]
        [InlineData("Last Week", -1)]
        [InlineData("This Week", 0)]
        [InlineData("Next Week", 1)]
        [InlineData("Last Month", -1)]
        [InlineData("This Month", 0)]
        [InlineData("Next Month", 1)]
        public void RelativeWeekAndMonthConditions(string condition, int shift)
        {
            var created = Parse("Created " + condition).Created;
            DateTime today = DateTime.Today;
            DateTime start, end;
            // DayOfWeek counts Sunday as 0, so subtracting it lands on this week's Sunday.
            // Example: Wednesday 2024-03-06 gives 2024-03-03, and Last Week gives 2024-02-25.
            if (condition.EndsWith("Week"))
            {
                // Weeks start on Sunday.
                start = today.AddDays(-(int)today.DayOfWeek + 7 * shift);
                end = start.AddDays(7);
            }
            else
            {
                // AddMonths carries across years, so Last Month in January starts on 1 December of
                // the previous year.
                start = new DateTime(today.Year, today.Month, 1).AddMonths(shift);
                end = start.AddMonths(1);
            }

            Assert.True(Passes(created, start));
            Assert.True(Passes(created, end.AddSeconds(-1)));
            Assert.False(Passes(created, start.AddSeconds(-1)));
            Assert.False(Passes(created, end));
        }

        /// <summary>
        /// Each expected string is a fragment of the saved XML. Meetings need two ItemClass
        /// substrings joined by Or. "between 10 and 20" is inclusive at both ends, unlike the
        /// exclusive Before of dates. "doesn't contain" wraps Contains in Not.
        /// </summary>
        [Theory]
        [InlineData("Kind email", "<Type>Contains</Type><Property>ItemClass</Property><ContainmentMode>Substring</ContainmentMode><ComparisonMode>IgnoreCase</ComparisonMode><Value>IPM.Note</Value>")]
        [InlineData("Kind meetings", "<LogicalOperator>Or</LogicalOperator><SearchFilters><SearchFilter><Type>Contains</Type><Property>ItemClass</Property><ContainmentMode>Substring</ContainmentMode><ComparisonMode>IgnoreCase</ComparisonMode><Value>IPM.Appointment</Value></SearchFilter><SearchFilter><Type>Contains</Type><Property>ItemClass</Property><ContainmentMode>Substring</ContainmentMode><ComparisonMode>IgnoreCase</ComparisonMode><Value>IPM.Schedule.Meeting</Value>")]
        [InlineData("Kind contacts", "<Value>IPM.Contact</Value>")]
        [InlineData("Size is at least 100", "<RelationalFilter><Type>IsGreaterThanOrEqualTo</Type><Property>Size</Property><Value>100</Value></RelationalFilter>")]
        [InlineData("Size is less than 100", "<RelationalFilter><Type>IsLessThan</Type><Property>Size</Property><Value>100</Value></RelationalFilter>")]
        [InlineData("Size not equal to 7", "<RelationalFilter><Type>IsNotEqualTo</Type><Property>Size</Property><Value>7</Value></RelationalFilter>")]
        [InlineData("Size between 10 and 20", "<LogicalOperator>And</LogicalOperator><SearchFilters><RelationalFilter><Type>IsGreaterThanOrEqualTo</Type><Property>Size</Property><Value>10</Value></RelationalFilter><RelationalFilter><Type>IsLessThanOrEqualTo</Type><Property>Size</Property><Value>20</Value></RelationalFilter>")]
        [InlineData("IsFlagged True", "<RelationalFilter><Type>IsEqualTo</Type><Property>FlagStatus</Property><Value>2</Value></RelationalFilter>")]
        [InlineData("Subject contains 'budget'", "<Type>Contains</Type><Property>Subject</Property><ContainmentMode>Substring</ContainmentMode><ComparisonMode>IgnoreCase</ComparisonMode><Value>budget</Value>")]
        [InlineData("From doesn't contain 'spam'", "<Type>Not</Type><SearchFilter><Type>Contains</Type><Property>From</Property><ContainmentMode>Substring</ContainmentMode><ComparisonMode>IgnoreCase</ComparisonMode><Value>spam</Value>")]
        public void ConditionsBuildTheSearchFilter(string filter, string expectedXml)
        {
            // Only a substring is asserted, so the wrapper elements around a single criterion do
            // not matter.
            string xml = Parse(filter).BuildSearchFilter().SaveToXml();

            Assert.Contains(expectedXml, xml);
        }

        [Fact]
        public void SeveralCriteriaAreAllRequired()
        {
            // Repeated Subject criteria accumulate instead of replacing each other, unlike
            // repeated date criteria.
            var filter = Parse("Subject contains 'a'", "Subject contains 'b'", "Subject doesn't contain 'c'", "IsFlagged False", "Kind tasks");

            Assert.Equal(new[] { "a", "b" }, filter.Subject.Contains);
            Assert.Equal(new[] { "c" }, filter.Subject.DoesNotContain);
            // IsFlagged is nullable. "False" is stored, but it adds nothing to the tree.
            Assert.Equal(false, filter.IsFlagged.Value);
            string xml = filter.BuildSearchFilter().SaveToXml();
            // The top level is an And collection, so every criterion must hold.
            Assert.StartsWith("<SearchFilter><Type>SearchFilterCollection</Type><LogicalOperator>And</LogicalOperator>", xml);
            Assert.Contains("<LogicalOperator>Or</LogicalOperator><SearchFilters><SearchFilter><Type>Contains</Type><Property>Subject</Property>", xml);
            Assert.Contains("<Value>IPM.Task</Value>", xml);
            // "False" puts no restriction on the flag.
            Assert.DoesNotContain("FlagStatus", xml);
        }

        /// <summary>
        /// Each case breaks one rule: an unknown verb, an unquoted or empty value, a missing second
        /// date, an unknown kind, a missing number, a non-boolean flag, an unknown field, or a
        /// field with no condition.
        /// </summary>
        [Theory]
        [InlineData("Subject has 'x'")]
        [InlineData("Subject contains x")]
        [InlineData("Subject contains ''")]
        [InlineData("Sent sometime")]
        [InlineData("Sent between 2016-07-31")]
        [InlineData("Kind cars")]
        [InlineData("Size is at least")]
        [InlineData("IsFlagged maybe")]
        [InlineData("Colour red")]
        [InlineData("Subject")]
        public void BadFilterIsRefused(string filter)
        {
            // This is the same valid base command line as in Parse, so the refusal can only come
            // from the filter.
            var args = new[] { "--src_type=EWS", "--src_url=https://filter-host/EWS/Exchange.asmx", "--src_user=a@filter-host", "--src_password=p",
                "--download_main_mailbox", "--dest_type=XML", "--dest_path=/tmp", "--filter=" + filter };
            CommandLineParser parser = new CommandLineParser();
            bool parsed;
            string output = CommandLineTests.Run(() => parser.Parse(args), out parsed);

            Assert.False(parsed);
            Assert.Contains("Cannot parse the filter(s).", output);
        }
    }
}
