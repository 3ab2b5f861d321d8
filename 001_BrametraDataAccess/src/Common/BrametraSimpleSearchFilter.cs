using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// This class holds one sub-filter per supported field, keyed by name. The key set is fixed in
    /// the constructor, and AddCriteria rejects any other name.
    /// </summary>
    public class BrametraSimpleSearchFilter
    {
        private Dictionary<string, object> filters_ = new Dictionary<string, object>();
        public Dictionary<string, object> Filters
        {
            get { return filters_; }
        }

        public BrametraSimpleSearchFilter()
        {
            // The keys must match the names used in the typed properties below and in
            // AddCriteria's lookups, because each getter casts the stored object to a fixed type.
            filters_.Add("Subject", new SimpleStringFilter());
            filters_.Add("Body", new SimpleStringFilter());
            filters_.Add("From", new SimpleStringFilter());
            filters_.Add("To", new SimpleStringFilter());
            filters_.Add("Cc", new SimpleStringFilter());
            filters_.Add("Bcc", new SimpleStringFilter());
            filters_.Add("SmartDateTime", new SimpleDateTimeFilter());
            filters_.Add("Created", new SimpleDateTimeFilter());
            filters_.Add("Sent", new SimpleDateTimeFilter());
            filters_.Add("Received", new SimpleDateTimeFilter());
            filters_.Add("Kind", new SimpleKindFilter());
            filters_.Add("Size", new SimpleIntFilter());
            filters_.Add("IsFlagged", new SimpleBooleanFilter());
        }

        public SimpleStringFilter Subject
        {
            get { return (SimpleStringFilter)filters_["Subject"]; }
        }
        public SimpleStringFilter Body
        {
            get { return (SimpleStringFilter)filters_["Body"]; }
        }
        public SimpleStringFilter From
        {
            get { return (SimpleStringFilter)filters_["From"]; }
        }
        public SimpleStringFilter To
        {
            get { return (SimpleStringFilter)filters_["To"]; }
        }
        public SimpleStringFilter Cc
        {
            get { return (SimpleStringFilter)filters_["Cc"]; }
        }
        public SimpleStringFilter Bcc
        {
            get { return (SimpleStringFilter)filters_["Bcc"]; }
        }
        public SimpleDateTimeFilter SmartDateTime
        {
            get { return (SimpleDateTimeFilter)filters_["SmartDateTime"]; }
        }
        public SimpleDateTimeFilter Created
        {
            get { return (SimpleDateTimeFilter)filters_["Created"]; }
        }
        public SimpleDateTimeFilter Sent
        {
            get { return (SimpleDateTimeFilter)filters_["Sent"]; }
        }
        public SimpleDateTimeFilter Received
        {
            get { return (SimpleDateTimeFilter)filters_["Received"]; }
        }
        public SimpleKindFilter Kind
        {
            get { return (SimpleKindFilter)filters_["Kind"]; }
        }
        public SimpleIntFilter Size
        {
            get { return (SimpleIntFilter)filters_["Size"]; }
        }
        public SimpleBooleanFilter IsFlagged
        {
            get { return (SimpleBooleanFilter)filters_["IsFlagged"]; }
        }

        /// <param name="Name">Filter name (name could be without space at the begining)</param>
        /// <param name="value">Value depends on Condition should be a string or DateTime or int</param>
        public void AddCriteria(string Name, FilterCondition Condition, object value, object value2)
        {
            // The key lookup is case-sensitive, and the name is used exactly as given.
            if (!Filters.ContainsKey(Name))
            {
                throw new ArgumentException(String.Format("Filter '{0}' is not supported.", Name));
            }

            // Dispatch goes by the runtime type of the stored sub-filter, not by Name. Any new
            // filter type therefore needs its own branch, or the call ends in
            // NotImplementedException.
            object sourceFilter = Filters[Name];
            if (sourceFilter is SimpleStringFilter)
            {
                // String and DateTime conditions are checked against their operand type first, so
                // a condition from another list is refused with InvalidOperationException before
                // any state changes.
                CheckCondition(Condition, FilterCondition.OperandType.String, Name);
                AddCriteria((SimpleStringFilter)sourceFilter, Condition, value);
                return;
            }
            else if (sourceFilter is SimpleDateTimeFilter)
            {
                CheckCondition(Condition, FilterCondition.OperandType.DateTime, Name);
                AddCriteria((SimpleDateTimeFilter)sourceFilter, Condition, value, value2);
                return;
            }
            else if (sourceFilter is SimpleIntFilter)
            {
                // Int and Boolean criteria skip CheckCondition, so a String or DateTime condition
                // with a matching name (for example "between") is accepted here.
                AddCriteria((SimpleIntFilter)sourceFilter, Condition, value, value2);
                return;
            }
            else if (sourceFilter is SimpleBooleanFilter)
            {
                AddCriteria((SimpleBooleanFilter)sourceFilter, Condition);
                return;
            }
            else if (sourceFilter is SimpleKindFilter)
            {
                // Kind conditions are declared with OperandType.String but are not checked either.
                // Any Name is stored as it is and is only rejected later, when BuildSearchFilter
                // finds no matching case.
                AddCriteria((SimpleKindFilter)sourceFilter, Condition);
                return;
            }
            throw new NotImplementedException();
        }

        private void AddCriteria(SimpleBooleanFilter simpleBooleanFilter, FilterCondition Condition)
        {
            // The condition's Name carries the value itself, "True" or "False", and bool.Parse
            // reads it case-insensitively. Any other name throws FormatException.
            simpleBooleanFilter.Value = bool.Parse(Condition.Name);
        }

        private void AddCriteria(SimpleIntFilter simpleIntFilter, FilterCondition Condition, object Value, object Value2)
        {
            // The unboxing cast needs a boxed int. A null value throws NullReferenceException and
            // a long or string value throws InvalidCastException. Value2 may be null, which is
            // needed by every condition except "between".
            simpleIntFilter.Value = (int)Value;
            simpleIntFilter.Value2 = (int?)Value2;
            switch (Condition.Name)
            {
                case "equals":
                    simpleIntFilter.Condition = SimpleIntFilter.ConditionsIds.kIsEqualTo;
                    break;
                case "not equal to":
                    simpleIntFilter.Condition = SimpleIntFilter.ConditionsIds.kIsNotEqualTo;
                    break;
                case "is at most":
                    simpleIntFilter.Condition = SimpleIntFilter.ConditionsIds.kIsLessThanOrEqualTo;
                    break;
                case "is at least":
                    simpleIntFilter.Condition = SimpleIntFilter.ConditionsIds.kIsGreaterThanOrEqualTo;
                    break;
                case "is more than":
                    simpleIntFilter.Condition = SimpleIntFilter.ConditionsIds.kIsGreaterThan;
                    break;
                case "is less than":
                    simpleIntFilter.Condition = SimpleIntFilter.ConditionsIds.kIsLessThan;
                    break;
                case "between":
                    simpleIntFilter.Condition = SimpleIntFilter.ConditionsIds.kBetween;
                    break;
                default:
                    throw new NotImplementedException("Not implemented for " + Condition.Name);
            }
        }
        private void AddCriteria(SimpleKindFilter simpleKindFilter, FilterCondition Condition)
        {
            simpleKindFilter.Kind = Condition.Name;
        }

        /// <summary>
        /// Relative conditions use the local DateTime.Today at the moment the criterion is added,
        /// not when the search runs.
        /// </summary>
        private void AddCriteria(SimpleDateTimeFilter simpleDateTimeFilter, FilterCondition Condition, object Value, object Value2)
        {
            switch (Condition.Name)
            {
                case "Yesterday":
                    // On becomes a range from that midnight up to the next one, excluded, so it
                    // matches the whole day.
                    simpleDateTimeFilter.On = DateTime.Today.AddDays(-1);
                    break;
                case "Today":
                    simpleDateTimeFilter.On = DateTime.Today;
                    break;
                case "Tomorrow":
                    simpleDateTimeFilter.On = DateTime.Today.AddDays(1);
                    break;
                case "in the last 7 days":
                    var today = DateTime.Today;
                    simpleDateTimeFilter.After = today.AddDays(-7);
                    // The range is the seven days before today plus today itself. Before becomes
                    // a strict less-than, so it is set to the next midnight to include all of
                    // today.
                    simpleDateTimeFilter.Before = today.AddDays(1);
                    break;
                case "in the next 7 days":
                    var today1 = DateTime.Today;
                    simpleDateTimeFilter.After = today1;
                    // This covers today through day six ahead. Before is the seventh midnight and
                    // is excluded.
                    simpleDateTimeFilter.Before = today1.AddDays(7);
                    break;
                case "Last Week":
                    var today2 = DateTime.Today;
                    // Last Week runs from the Sunday before this week's Sunday up to this week's
                    // Sunday, with the end excluded. DayOfWeek counts Sunday as 0. For Wednesday
                    // 2024-05-15 (DayOfWeek 3) the start is 15 - 3 - 7 = May 5 and the end is May
                    // 12.
                    var start = today2.AddDays(-(int)today2.DayOfWeek - 7);
                    var end = start.AddDays(7);
                    simpleDateTimeFilter.After = start;
                    simpleDateTimeFilter.Before = end;
                    break;
                case "This Week":
                    var today3 = DateTime.Today;
                    // This Week starts on the Sunday on or before today and ends seven days later,
                    // with the end excluded. If today is Sunday, the start is today itself.
                    var start3 = today3.AddDays(-(int)today3.DayOfWeek);
                    var end3 = start3.AddDays(7);
                    simpleDateTimeFilter.After = start3;
                    simpleDateTimeFilter.Before = end3;
                    break;
                case "Next Week":
                    var today4 = DateTime.Today;
                    // Next Week starts on the Sunday after this week's Sunday. For Wednesday May
                    // 15 (DayOfWeek 3) the start is 15 - 3 + 7 = May 19 and the end is May 26.
                    var start4 = today4.AddDays(-(int)today4.DayOfWeek + 7);
                    var end4 = start4.AddDays(7);
                    simpleDateTimeFilter.After = start4;
                    simpleDateTimeFilter.Before = end4;
                    break;
                case "Last Month":
                    var today5 = DateTime.Today;
                    // The month is built from the first day before AddMonths is applied, so it
                    // never has to clamp a day number. On March 31, going back from the 31st would
                    // land on Feb 28 or 29 and shift the range. Starting from March 1 gives Feb 1
                    // to Mar 1.
                    var start5 = new DateTime(today5.Year, today5.Month, 1).AddMonths(-1);
                    var end5 = start5.AddMonths(1);
                    simpleDateTimeFilter.After = start5;
                    simpleDateTimeFilter.Before = end5;
                    break;
                case "This Month":
                    var today6 = DateTime.Today;
                    var start6 = new DateTime(today6.Year, today6.Month, 1);
                    var end6 = start6.AddMonths(1);
                    simpleDateTimeFilter.After = start6;
                    simpleDateTimeFilter.Before = end6;
                    break;
                case "Next Month":
                    var today7 = DateTime.Today;
                    var startDate = new DateTime(today7.Year, today7.Month, 1).AddMonths(1);
                    var end7 = startDate.AddMonths(1);
                    simpleDateTimeFilter.After = startDate;
                    simpleDateTimeFilter.Before = end7;
                    break;
                case "on":
                    simpleDateTimeFilter.On = (DateTime)Value;
                    break;
                // Setting After clears On, and Before is reset explicitly so that a range left
                // from an earlier criterion does not remain.
                case "on or after":
                    simpleDateTimeFilter.After = (DateTime)Value;
                    simpleDateTimeFilter.Before = null;
                    break;
                case "on or before":
                    simpleDateTimeFilter.After = null;
                    simpleDateTimeFilter.Before = (DateTime)Value;
                    // A user's "on or before D" has to include every time of day on D. Because
                    // BuildSearchFilter compares Before with a strict less-than, the bound is
                    // moved to midnight of the next day. For D = May 10 00:00 the query becomes <
                    // May 11 00:00.
                    simpleDateTimeFilter.Before = simpleDateTimeFilter.Before.Value.AddDays(1);
                    break;
                case "between":
                    simpleDateTimeFilter.After = (DateTime)Value;
                    simpleDateTimeFilter.Before = (DateTime)Value2;
                    // Same reason as "on or before": the end date of "between" is made inclusive
                    // by using a strict less-than on the next midnight. Value2 must be a boxed
                    // DateTime here, because a null cast to DateTime throws. The start is kept as
                    // given and compared with greater-than-or-equal.
                    simpleDateTimeFilter.Before = simpleDateTimeFilter.Before.Value.AddDays(1);
                    break;
                default:
                    throw new NotImplementedException("Condition " + Condition.Name + "is not implemented!");
            }
        }

        private void AddCriteria(SimpleStringFilter simpleStringFilter, FilterCondition Condition, object Value)
        {
            switch (Condition.Name)
            {
                case "contains":
                    // Criteria accumulate: each "contains" call adds another term rather than
                    // replacing the earlier ones.
                    simpleStringFilter.Contains.Add((string)Value);
                    break;
                case "doesn't contain":
                    simpleStringFilter.DoesNotContain.Add((string)Value);
                    break;
                default:
                    throw new NotImplementedException("Condition " + Condition.Name + "is not implemented!");
            }
        }

        private void CheckCondition(FilterCondition Condition, FilterCondition.OperandType operandType, string filterName)
        {
            if (Condition.OpType != operandType)
            {
                throw new InvalidOperationException(Condition.Name + " isn't applied to " + filterName);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Search filter:");
            // Only sub-filters whose ToString is non-empty are listed. An empty sub-filter returns
            // "", which is what marks it as unset.
            foreach (var kv in filters_)
            {
                string filterString = kv.Value.ToString();
                if (!String.IsNullOrEmpty(filterString))
                {
                    sb.Append(kv.Key);
                    sb.AppendLine(":");
                    sb.Append(filterString);
                }
            }
            return sb.ToString();
        }

        internal BrametraSearchFilter BuildSearchFilter()
        {
            List<BrametraSearchFilter> queries = new List<BrametraSearchFilter>();
            // Every sub-filter returns null when it has nothing set, so unused fields add nothing
            // to the combined query.
            var subjectQuery = Subject.BuildSearchFilter(BrametraItemSchema.Subject);
            if (subjectQuery != null)
            {
                queries.Add(subjectQuery);
            }
            var bodyQuery = Body.BuildSearchFilter(BrametraItemSchema.Body);
            if (bodyQuery != null)
            {
                queries.Add(bodyQuery);
            }
            var fromQuery = From.BuildSearchFilter(BrametraEmailMessageSchema.From);
            if (fromQuery != null)
            {
                queries.Add(fromQuery);
            }
            var toQuery = To.BuildSearchFilter(BrametraEmailMessageSchema.ToRecipients);
            if (toQuery != null)
            {
                queries.Add(toQuery);
            }
            var ccQuery = Cc.BuildSearchFilter(BrametraEmailMessageSchema.CcRecipients);
            if (ccQuery != null)
            {
                queries.Add(ccQuery);
            }
            var bccQuery = Bcc.BuildSearchFilter(BrametraEmailMessageSchema.BccRecipients);
            if (bccQuery != null)
            {
                queries.Add(bccQuery);
            }
            var smartDateTimeQuery = SmartDateTime.BuildSearchFilter(BrametraItemSchema.SmartDateTime);
            if (smartDateTimeQuery != null)
            {
                queries.Add(smartDateTimeQuery);
            }
            var createdQuery = Created.BuildSearchFilter(BrametraItemSchema.DateTimeCreated);
            if (createdQuery != null)
            {
                queries.Add(createdQuery);
            }
            var sentQuery = Sent.BuildSearchFilter(BrametraItemSchema.DateTimeSent);
            if (sentQuery != null)
            {
                queries.Add(sentQuery);
            }
            var receivedQuery = Received.BuildSearchFilter(BrametraItemSchema.DateTimeReceived);
            if (receivedQuery != null)
            {
                queries.Add(receivedQuery);
            }
            var kindQuery = Kind.BuildSearchFilter();
            if (kindQuery != null)
            {
                queries.Add(kindQuery);
            }
            var sizeQuery = Size.BuildSearchFilter(BrametraItemSchema.Size);
            if (sizeQuery != null)
            {
                queries.Add(sizeQuery);
            }
            
            var isFlagQuery = IsFlagged.BuildSearchFilter(BrametraItemSchema.FlagStatus);
            if (isFlagQuery != null)
            {
                queries.Add(isFlagQuery);
            }
            
            // Null means no criteria were set, and the caller gets no filter rather than an empty
            // AND. A single query is returned on its own, and two or more are ANDed together.
            if (queries.Count == 0)
            {
                return null;
            }
            else if (queries.Count == 1)
            {
                return queries[0];
            }
            else
            {
                return new BrametraSearchFilter.SearchFilterCollection(BrametraLogicalOperator.And, queries);
            }
        }

        public BrametraSimpleSearchFilter Clone()
        {
            BrametraSimpleSearchFilter outFilter = new BrametraSimpleSearchFilter();
            foreach (var item in this.filters_)
            {
                // Each sub-filter is replaced through ICloneable. The string, int, bool and kind
                // filters throw NotImplementedException when they hold criteria, so only filters
                // that are empty apart from dates can be cloned.
                outFilter.filters_[item.Key] = ((ICloneable)item.Value).Clone();
            }
            return outFilter;
        }

        public class FilterCondition
        {
            public enum OperandType { String, DateTime, Int, Boolean };
            public OperandType OpType
            {
                get;
                private set;
            }
            public string Name
            {
                get;
                private set;
            }
            /// <summary>
            /// Indicate if condition need value
            /// </summary>
            public bool IsNeedValue
            {
                get;
                private set;
            }
            /// <summary>
            /// Indicate if condition need two values like in case of "between"            
            /// </summary>
            public bool IsNeedTwoValues
            {
                get;
                private set;
            }

            /// <summary>
            /// IsNeedValue and IsNeedTwoValues are only descriptions for the caller. AddCriteria
            /// does not check them; it casts value and value2 directly.
            /// </summary>
            public FilterCondition(string name, OperandType opType, bool isNeedValue, bool isNeedTwoValues = false)
            {
                Name = name;
                IsNeedValue = isNeedValue;
                IsNeedTwoValues = isNeedTwoValues;
                OpType = opType;
            }
            public override string ToString()
            {
                return Name;
            }
        }
        public class SimpleStringFilter : ICloneable
        {
            /// <summary>
            /// Each filter type publishes the condition names it accepts. These names must match
            /// the switch cases in the AddCriteria overloads exactly.
            /// </summary>
            public static List<BrametraSimpleSearchFilter.FilterCondition> SupportedConditions
            {
                get;
                private set;
            }
            private List<string> contains_ = new List<string>();
            private List<string> doesNotContain_ = new List<string>();

            public List<string> Contains
            {
                get { return contains_; }
            }
            public List<string> DoesNotContain
            {
                get { return doesNotContain_; }
            }

            internal enum ConditionsIds { kContains, kDoesNotContain };

            static SimpleStringFilter()
            {
                SupportedConditions = new List<BrametraSimpleSearchFilter.FilterCondition>();
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("contains",
                  BrametraSimpleSearchFilter.FilterCondition.OperandType.String, true, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("doesn't contain",
                   BrametraSimpleSearchFilter.FilterCondition.OperandType.String, true, false));
            }

            public override string ToString()
            {
                if (Contains.Count == 0 && DoesNotContain.Count == 0)
                {
                    return "";
                }
                StringBuilder strBuilder = new StringBuilder();

                if (Contains.Count > 0)
                {
                    strBuilder.Append("\tContains: ");
                    foreach (string item in Contains)
                    {
                        strBuilder.Append(item);
                        strBuilder.Append("; ");
                    }
                    strBuilder.AppendLine();
                }
                if (DoesNotContain.Count > 0)
                {
                    strBuilder.Append("\tDoesNotContain: ");
                    foreach (string item in DoesNotContain)
                    {
                        strBuilder.Append(item);
                        strBuilder.Append("; ");
                    }
                    strBuilder.AppendLine();
                }
                return strBuilder.ToString();
            }

            internal BrametraSearchFilter BuildSearchFilter(BrametraPropertyDefinition brametraPropertyDefinition)
            {
                // Several Contains terms are ORed together, while several DoesNotContain terms are
                // ORed first and then negated. So ["a","b"] excluded means "contains neither a nor
                // b".
                BrametraSearchFilter containsQuery = BuildSearchFilter(brametraPropertyDefinition, Contains);
                BrametraSearchFilter doesNotContainQuery = BuildSearchFilter(brametraPropertyDefinition, DoesNotContain);
                if (doesNotContainQuery != null)
                {
                    // The Not wraps the whole OR group, so an item is dropped if it contains any
                    // one of the excluded terms.
                    doesNotContainQuery = new BrametraSearchFilter.Not(doesNotContainQuery);
                }
                if (containsQuery == null)
                {
                    return doesNotContainQuery;
                }
                else if (doesNotContainQuery == null)
                {
                    return containsQuery;
                }
                else
                {
                    return new BrametraSearchFilter.SearchFilterCollection(BrametraLogicalOperator.And)
                    {
                      containsQuery,
                     doesNotContainQuery
                      };
                }
            }

            private BrametraSearchFilter BuildSearchFilter(BrametraPropertyDefinition brametraPropertyDefinition, List<string> list)
            {
                // An empty list gives null, so callers can skip the property completely. A single
                // term is returned without wrapping it in a one-item collection.
                if (list.Count == 0)
                {
                    return null;
                }
                else if (list.Count == 1)
                {
                    return new BrametraSearchFilter.ContainsSubstring(brametraPropertyDefinition, list[0]);
                }
                else
                {
                    BrametraSearchFilter.SearchFilterCollection or = new BrametraSearchFilter.SearchFilterCollection(BrametraLogicalOperator.Or);
                    foreach (string item in list)
                    {
                        or.Add(new BrametraSearchFilter.ContainsSubstring(brametraPropertyDefinition, item));
                    }
                    return or;
                }
            }

            /// <summary>
            /// Only an empty filter can be cloned. A filter with any Contains or DoesNotContain
            /// entry throws instead of being copied.
            /// </summary>
            public object Clone()
            {
                if (Contains.Count != 0 || DoesNotContain.Count != 0)
                {
                    throw new NotImplementedException();
                }
                return new SimpleStringFilter();
            }
        }

        public class SimpleDateTimeFilter : ICloneable
        {
            public static List<BrametraSimpleSearchFilter.FilterCondition> SupportedConditions
            {
                get;
                private set;
            }
            private DateTime? on_;
            private DateTime? after_;
            private DateTime? before_;

            public DateTime? On
            {
                get { return on_; }
                // On and the After/Before pair are mutually exclusive. Setting On clears both
                // bounds, and setting either bound clears On, so only one form of the filter is
                // ever active.
                set { after_ = before_ = null; on_ = value; }
            }
            public DateTime? After
            {
                get { return after_; }
                // This clears only On and leaves Before as it is, so After and Before can be set
                // one after the other to form a range. That is why "on or after" resets Before to
                // null on purpose.
                set { on_ = null; after_ = value; }
            }
            public DateTime? Before
            {
                get { return before_; }
                set { on_ = null; before_ = value; }
            }

            public enum ConditionsIds { kYesterday, kToday, kTomorrow, kInTheLast7Days, kInTheNext7Days, kLastWeek, kThisWeek, kNextWeek, kLastMonth, kThisMonth, kNextMonth, kOn, kOnOrAfter, kOnOrBefore, kBetween };

            static SimpleDateTimeFilter()
            {
                SupportedConditions = new List<BrametraSimpleSearchFilter.FilterCondition>();
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("Yesterday", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime,
                    false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("Today", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime,
                    false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("Tomorrow", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime,
                    false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("in the last 7 days", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime,
                   false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("in the next 7 days", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime,
                   false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("Last Week", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime,
                  false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("This Week", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime,
                  false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("Next Week", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime,
                  false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("Last Month", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime,
                  false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("This Month", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime,
                  false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("Next Month", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime,
                  false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("on", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime, true, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("on or after", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime, true, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("on or before", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime, true, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("between", BrametraSimpleSearchFilter.FilterCondition.OperandType.DateTime, true, true));
            }

            /// <summary>
            /// This is true if any of On, After or Before holds a value.
            /// </summary>
            public bool IsSet()
            {
                return on_ != null || after_ != null || before_ != null;
            }

            public override string ToString()
            {
                if (on_ == null && after_ == null && before_ == null)
                {
                    return "";
                }
                StringBuilder strBuilder = new StringBuilder();
                if (on_ != null)
                {
                    strBuilder.Append("\tOn: ");
                    strBuilder.AppendLine(on_.Value.ToString());
                }
                if (after_ != null)
                {
                    strBuilder.Append("\tAfter: ");
                    strBuilder.AppendLine(after_.Value.ToString());
                }
                if (before_ != null)
                {
                    strBuilder.Append("\tBefore: ");
                    strBuilder.AppendLine(before_.Value.ToString());
                }
                return strBuilder.ToString();
            }

            internal BrametraSearchFilter BuildSearchFilter(BrametraPropertyDefinition brametraPropertyDefinition)
            {
                if (On == null && After == null && Before == null)
                {
                    return null;
                }
                // On takes precedence. The property setters already keep On apart from After and
                // Before, so the order here only matters if that invariant were broken.
                if (On != null)
                {
                    return new BrametraSearchFilter.SearchFilterCollection(BrametraLogicalOperator.And,
                        new BrametraSearchFilter.IsGreaterThanOrEqualTo(brametraPropertyDefinition, On),
                        new BrametraSearchFilter.IsLessThan(brametraPropertyDefinition, On.Value.AddDays(1)));
                }
                else if (After != null)
                {
                    if (Before != null)
                    {
                        // After uses greater-than-or-equal and Before uses strict less-than, so
                        // adjacent ranges such as This Week and Next Week do not overlap and leave
                        // no gap.
                        return new BrametraSearchFilter.SearchFilterCollection(BrametraLogicalOperator.And,
                            new BrametraSearchFilter.IsGreaterThanOrEqualTo(brametraPropertyDefinition, After),
                            new BrametraSearchFilter.IsLessThan(brametraPropertyDefinition, Before));
                    }
                    else
                    {
                        return new BrametraSearchFilter.IsGreaterThanOrEqualTo(brametraPropertyDefinition, After);
                    }
                }
                else if (Before != null)
                {
                    return new BrametraSearchFilter.IsLessThan(brametraPropertyDefinition, Before);
                }
                else
                {
                    throw new Exception("Date isn't set for filter");
                }
            }



            /// <summary>
            /// On is copied first and the bounds after it. Because the setters clear each other,
            /// this order still gives the same state as the source, since On and the bounds are
            /// never set together.
            /// </summary>
            public object Clone()
            {
                SimpleDateTimeFilter outFilter = new SimpleDateTimeFilter();
                if (On != null)
                {
                    outFilter.On = On;
                }
                if (Before != null)
                {
                    outFilter.Before = Before;
                }
                if (After != null)
                {
                    outFilter.After = After;
                }
                return outFilter;
            }
        }

        public class SimpleIntFilter : ICloneable
        {
            public static List<BrametraSimpleSearchFilter.FilterCondition> SupportedConditions
            {
                get;
                private set;
            }
            public ConditionsIds Condition
            {
                get;
                set;
            }
            public int? Value
            {
                get;
                set;
            }
            public int? Value2
            {
                get;
                set;
            }

            public enum ConditionsIds { kIsEqualTo, kIsNotEqualTo, kIsLessThanOrEqualTo, kIsGreaterThanOrEqualTo, kIsGreaterThan, kIsLessThan, kBetween };

            static SimpleIntFilter()
            {
                SupportedConditions = new List<BrametraSimpleSearchFilter.FilterCondition>();
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("equals",
                    BrametraSimpleSearchFilter.FilterCondition.OperandType.Int, true, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("not equal to",
                    BrametraSimpleSearchFilter.FilterCondition.OperandType.Int, true, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("is at most",
                   BrametraSimpleSearchFilter.FilterCondition.OperandType.Int, true, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("is at least",
                   BrametraSimpleSearchFilter.FilterCondition.OperandType.Int, true, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("is more than",
                   BrametraSimpleSearchFilter.FilterCondition.OperandType.Int, true, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("is less than",
                   BrametraSimpleSearchFilter.FilterCondition.OperandType.Int, true, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("between",
                  BrametraSimpleSearchFilter.FilterCondition.OperandType.Int, true, true));
            }

            public override string ToString()
            {
                // Both null means no criterion was added. Condition alone is not enough, because
                // it always has a default value.
                if (Value == null && Value2 == null)
                {
                    return "";
                }
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append("\tCondition: ");
                strBuilder.AppendLine(Condition.ToString());
                if (Value != null)
                {
                    strBuilder.Append("\tValue: ");
                    strBuilder.AppendLine(Value.Value.ToString());
                }
                if (Value2 != null)
                {
                    strBuilder.Append("\tValue2: ");
                    strBuilder.AppendLine(Value2.Value.ToString());
                }
                return strBuilder.ToString();
            }

            internal BrametraSearchFilter BuildSearchFilter(BrametraPropertyDefinition brametraPropertyDefinition)
            {
                // Condition defaults to kIsEqualTo, the first enum member, so a filter with only
                // Value set behaves like "equals". Value2 is ignored except for kBetween.
                if (Value == null)
                {
                    return null;
                }
                switch (Condition)
                {
                    case ConditionsIds.kIsEqualTo:
                        return new BrametraSearchFilter.IsEqualTo(brametraPropertyDefinition, Value);
                    case ConditionsIds.kIsNotEqualTo:
                        return new BrametraSearchFilter.IsNotEqualTo(brametraPropertyDefinition, Value);
                    case ConditionsIds.kIsLessThanOrEqualTo:
                        return new BrametraSearchFilter.IsLessThanOrEqualTo(brametraPropertyDefinition, Value);
                    case ConditionsIds.kIsGreaterThanOrEqualTo:
                        return new BrametraSearchFilter.IsGreaterThanOrEqualTo(brametraPropertyDefinition, Value);
                    case ConditionsIds.kIsGreaterThan:
                        return new BrametraSearchFilter.IsGreaterThan(brametraPropertyDefinition, Value);
                    case ConditionsIds.kIsLessThan:
                        return new BrametraSearchFilter.IsLessThan(brametraPropertyDefinition, Value);
                    case ConditionsIds.kBetween:
                        // Unlike the date filter, both ends of an int "between" are inclusive.
                        // Value2 must be set, or .Value throws InvalidOperationException.
                        return new BrametraSearchFilter.SearchFilterCollection(BrametraLogicalOperator.And,
                            new BrametraSearchFilter.IsGreaterThanOrEqualTo(brametraPropertyDefinition, Value),
                            new BrametraSearchFilter.IsLessThanOrEqualTo(brametraPropertyDefinition, Value2.Value));
                }
                throw new NotImplementedException();
            }

            public object Clone()
            {
                if (Value != null)
                {
                    throw new NotImplementedException();
                }
                SimpleIntFilter outFilter = new SimpleIntFilter();
                return outFilter;
            }
        }



        public class SimpleBooleanFilter : ICloneable
        {
            public static List<BrametraSimpleSearchFilter.FilterCondition> SupportedConditions
            {
                get;
                private set;
            }
            public bool? Value
            {
                get;
                set;
            }

            static SimpleBooleanFilter()
            {
                SupportedConditions = new List<BrametraSimpleSearchFilter.FilterCondition>();
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("True",
                    BrametraSimpleSearchFilter.FilterCondition.OperandType.Boolean, false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("False",
                    BrametraSimpleSearchFilter.FilterCondition.OperandType.Boolean, false, false));
            }

            public override string ToString()
            {
                if (Value == null)
                {
                    return "";
                }
                return "\t" + Value.Value.ToString();
            }

            internal BrametraSearchFilter BuildSearchFilter(BrametraPropertyDefinition brametraPropertyDefinition)
            {
                // Only the flag status property is supported. Value true maps to status 2. False
                // and null both add no restriction, so "False" does not search for unflagged
                // items.
                if (brametraPropertyDefinition.Name == "FlagStatus")
                {
                    if (Value != null)
                    {
                        if (Value.Value)
                        {
                            return new BrametraSearchFilter.IsEqualTo(BrametraItemSchema.FlagStatus, 2);
                        }
                    }
                    return null;
                }
                throw new NotImplementedException("Not implemented for " + brametraPropertyDefinition.Name);
            }

            public object Clone()
            {
                if (Value != null)
                {
                    throw new NotImplementedException();
                }
                return new SimpleBooleanFilter();
            }
        }

        public class SimpleKindFilter : ICloneable
        {
            public static List<BrametraSimpleSearchFilter.FilterCondition> SupportedConditions
            {
                get;
                private set;
            }
            public string Kind
            {
                get;
                set;
            }

            static SimpleKindFilter()
            {
                SupportedConditions = new List<BrametraSimpleSearchFilter.FilterCondition>();
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("email",
                    BrametraSimpleSearchFilter.FilterCondition.OperandType.String, false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("meetings",
                    BrametraSimpleSearchFilter.FilterCondition.OperandType.String, false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("tasks",
                    BrametraSimpleSearchFilter.FilterCondition.OperandType.String, false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("notes",
                    BrametraSimpleSearchFilter.FilterCondition.OperandType.String, false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("journals",
                    BrametraSimpleSearchFilter.FilterCondition.OperandType.String, false, false));
                SupportedConditions.Add(new BrametraSimpleSearchFilter.FilterCondition("contacts",
                    BrametraSimpleSearchFilter.FilterCondition.OperandType.String, false, false));
            }

            public override string ToString()
            {
                if (Kind != null)
                {
                    StringBuilder strBuilder = new StringBuilder();
                    strBuilder.Append("\t");
                    strBuilder.AppendLine(Kind);
                    return strBuilder.ToString();
                }
                return "";
            }

            internal BrametraSearchFilter BuildSearchFilter()
            {
                if (Kind == null)
                {
                    return null;
                }
                switch (Kind)
                {
                    case "email":
                        // Kind matches by substring on ItemClass, so derived classes whose names
                        // contain this prefix also match.
                        return new BrametraSearchFilter.ContainsSubstring(BrametraItemSchema.ItemClass, "IPM.Note");
                    case "meetings":
                        // A meeting can be stored as an appointment or as a meeting request,
                        // response or cancellation, so both class prefixes are ORed.
                        return new BrametraSearchFilter.SearchFilterCollection(BrametraLogicalOperator.Or,
                              new BrametraSearchFilter.ContainsSubstring(BrametraItemSchema.ItemClass, "IPM.Appointment"),
                              new BrametraSearchFilter.ContainsSubstring(BrametraItemSchema.ItemClass, "IPM.Schedule.Meeting"));
                    case "tasks":
                        return new BrametraSearchFilter.ContainsSubstring(BrametraItemSchema.ItemClass, "IPM.Task");
                    case "notes":
                        return new BrametraSearchFilter.ContainsSubstring(BrametraItemSchema.ItemClass, "IPM.StickyNote");
                    case "journals":
                        return new BrametraSearchFilter.ContainsSubstring(BrametraItemSchema.ItemClass, "IPM.Activity");
                    case "contacts":
                        return new BrametraSearchFilter.ContainsSubstring(BrametraItemSchema.ItemClass, "IPM.Contact");
                    default:
                        throw new NotImplementedException("BuildSearchFilter is not implemented for " + Kind);
                }
            }

            public object Clone()
            {
                // A kind that is null or empty counts as unset for cloning, but BuildSearchFilter
                // treats an empty string as set and throws for it.
                if (!String.IsNullOrEmpty(Kind))
                {
                    throw new NotImplementedException();
                }
                return new SimpleKindFilter();
            }
        }
    }
}
