// Stand-in for the views, property sets, search filters, results, responses, credentials and exceptions of the EWS Managed API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public sealed class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        private readonly List<PropertyDefinitionBase> additionalProperties_ = new List<PropertyDefinitionBase>();

        /// <summary>
        /// Each access gives a new set that can be changed. The EWS Managed API returns one shared
        /// read-only set, and adding to it throws.
        /// </summary>
        public static PropertySet IdOnly { get { return new PropertySet(BasePropertySet.IdOnly); } }

        public static PropertySet FirstClassProperties { get { return new PropertySet(BasePropertySet.FirstClassProperties); } }

        public BasePropertySet BasePropertySet { get; set; }

        public BodyType? RequestedBodyType { get; set; }

        public PropertySet()
        {
            BasePropertySet = BasePropertySet.IdOnly;
        }

        public PropertySet(BasePropertySet basePropertySet)
        {
            BasePropertySet = basePropertySet;
        }

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
            : this(basePropertySet, (IEnumerable<PropertyDefinitionBase>)additionalProperties)
        {
        }

        public PropertySet(BasePropertySet basePropertySet, IEnumerable<PropertyDefinitionBase> additionalProperties)
        {
            BasePropertySet = basePropertySet;
            if (additionalProperties != null)
            {
                AddRange(additionalProperties);
            }
        }

        public PropertySet(params PropertyDefinitionBase[] additionalProperties)
            : this(BasePropertySet.IdOnly, additionalProperties)
        {
        }

        public int Count { get { return additionalProperties_.Count; } }

        public void Add(PropertyDefinitionBase property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            if (!additionalProperties_.Contains(property))
            {
                additionalProperties_.Add(property);
            }
        }

        public void AddRange(IEnumerable<PropertyDefinitionBase> properties)
        {
            foreach (PropertyDefinitionBase property in properties)
            {
                Add(property);
            }
        }

        public bool Contains(PropertyDefinitionBase property)
        {
            return additionalProperties_.Contains(property);
        }

        public bool Remove(PropertyDefinitionBase property)
        {
            return additionalProperties_.Remove(property);
        }

        public void Clear()
        {
            additionalProperties_.Clear();
        }

        public IEnumerator<PropertyDefinitionBase> GetEnumerator()
        {
            return additionalProperties_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class ViewBase
    {
        public PropertySet PropertySet { get; set; }

        internal ViewBase()
        {
        }
    }

    public abstract class PagedView : ViewBase
    {
        private int pageSize_;

        public int PageSize
        {
            get { return pageSize_; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("The value must be greater than 0.");
                }

                pageSize_ = value;
            }
        }

        /// <summary>
        /// This setter accepts negative values, and only the constructor checks. The EWS Managed
        /// API setter also throws on a negative offset.
        /// </summary>
        public int Offset { get; set; }

        public OffsetBasePoint OffsetBasePoint { get; set; }

        internal PagedView(int pageSize, int offset, OffsetBasePoint offsetBasePoint)
        {
            PageSize = pageSize;
            if (offset < 0)
            {
                throw new ArgumentException("The offset must be greater than 0.");
            }

            Offset = offset;
            OffsetBasePoint = offsetBasePoint;
        }
    }

    public sealed class ItemView : PagedView
    {
        public ItemTraversal Traversal { get; set; }

        public ItemView(int pageSize) : base(pageSize, 0, OffsetBasePoint.Beginning)
        {
        }

        public ItemView(int pageSize, int offset) : base(pageSize, offset, OffsetBasePoint.Beginning)
        {
        }

        public ItemView(int pageSize, int offset, OffsetBasePoint offsetBasePoint) : base(pageSize, offset, offsetBasePoint)
        {
        }
    }

    public sealed class FolderView : PagedView
    {
        public FolderTraversal Traversal { get; set; }

        public FolderView(int pageSize) : base(pageSize, 0, OffsetBasePoint.Beginning)
        {
        }

        public FolderView(int pageSize, int offset) : base(pageSize, offset, OffsetBasePoint.Beginning)
        {
        }

        public FolderView(int pageSize, int offset, OffsetBasePoint offsetBasePoint) : base(pageSize, offset, offsetBasePoint)
        {
        }
    }

    public sealed class CalendarView : ViewBase
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int? MaxItemsReturned { get; set; }

        public CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public CalendarView(DateTime startDate, DateTime endDate, int maxItemsReturned) : this(startDate, endDate)
        {
            MaxItemsReturned = maxItemsReturned;
        }
    }

    /// <summary>
    /// Restrictions for FindItems and FindFolders. The stand-in server evaluates them against the
    /// stored values; an item without the property does not satisfy a comparison on it.
    /// </summary>
    public abstract class SearchFilter
    {
        internal SearchFilter()
        {
        }

        internal abstract bool Matches(Func<PropertyDefinitionBase, object> getValue);

        private static object Normalize(object value)
        {
            if (value is MessageBody)
            {
                return ((MessageBody)value).Text;
            }

            if (value is DateTime)
            {
                DateTime dt = (DateTime)value;
                return dt.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(dt, DateTimeKind.Utc) : dt.ToUniversalTime();
            }

            if (value is Enum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }

            return value;
        }

        internal static int? Compare(object left, object right)
        {
            left = Normalize(left);
            right = Normalize(right);
            if (left == null || right == null)
            {
                return null;
            }

            if (left is DateTime || right is DateTime)
            {
                DateTime l, r;
                if (!TryDate(left, out l) || !TryDate(right, out r))
                {
                    return null;
                }

                return l.CompareTo(r);
            }

            if (IsNumber(left) && IsNumber(right))
            {
                return Convert.ToDouble(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture));
            }

            if (left is bool && right is bool)
            {
                return ((bool)left).CompareTo((bool)right);
            }

            return string.Compare(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        private static bool TryDate(object value, out DateTime result)
        {
            if (value is DateTime)
            {
                result = (DateTime)value;
                return true;
            }

            if (value is string && DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out result))
            {
                return true;
            }

            result = DateTime.MinValue;
            return false;
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is double || value is float || value is short || value is byte || value is decimal || value is uint || value is ulong;
        }

        public abstract class PropertyBasedFilter : SearchFilter
        {
            public PropertyDefinitionBase PropertyDefinition { get; set; }

            internal PropertyBasedFilter(PropertyDefinitionBase propertyDefinition)
            {
                PropertyDefinition = propertyDefinition;
            }
        }

        public abstract class RelationalFilter : PropertyBasedFilter
        {
            public PropertyDefinitionBase OtherPropertyDefinition { get; set; }

            public object Value { get; set; }

            internal RelationalFilter(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition)
            {
                if (value is PropertyDefinitionBase)
                {
                    OtherPropertyDefinition = (PropertyDefinitionBase)value;
                }
                else
                {
                    Value = value;
                }
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> getValue)
            {
                if (PropertyDefinition == null)
                {
                    return false;
                }

                object left = getValue(PropertyDefinition);
                object right = OtherPropertyDefinition != null ? getValue(OtherPropertyDefinition) : Value;
                int? comparison = Compare(left, right);
                return comparison.HasValue && Test(comparison.Value);
            }

            internal abstract bool Test(int comparison);
        }

        public sealed class IsEqualTo : RelationalFilter
        {
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
            internal override bool Test(int comparison) { return comparison == 0; }
        }

        public sealed class IsNotEqualTo : RelationalFilter
        {
            public IsNotEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
            internal override bool Test(int comparison) { return comparison != 0; }
        }

        public sealed class IsGreaterThan : RelationalFilter
        {
            public IsGreaterThan(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
            internal override bool Test(int comparison) { return comparison > 0; }
        }

        public sealed class IsGreaterThanOrEqualTo : RelationalFilter
        {
            public IsGreaterThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
            internal override bool Test(int comparison) { return comparison >= 0; }
        }

        public sealed class IsLessThan : RelationalFilter
        {
            public IsLessThan(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
            internal override bool Test(int comparison) { return comparison < 0; }
        }

        public sealed class IsLessThanOrEqualTo : RelationalFilter
        {
            public IsLessThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
            internal override bool Test(int comparison) { return comparison <= 0; }
        }

        public sealed class Exists : PropertyBasedFilter
        {
            public Exists(PropertyDefinitionBase propertyDefinition) : base(propertyDefinition) { }

            internal override bool Matches(Func<PropertyDefinitionBase, object> getValue)
            {
                return PropertyDefinition != null && getValue(PropertyDefinition) != null;
            }
        }

        public sealed class ContainsSubstring : PropertyBasedFilter
        {
            public string Value { get; set; }

            public ContainmentMode ContainmentMode { get; set; }

            public ComparisonMode ComparisonMode { get; set; }

            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value)
                : this(propertyDefinition, value, ContainmentMode.Substring, ComparisonMode.IgnoreCase)
            {
            }

            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value, ContainmentMode containmentMode, ComparisonMode comparisonMode)
                : base(propertyDefinition)
            {
                Value = value;
                ContainmentMode = containmentMode;
                ComparisonMode = comparisonMode;
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> getValue)
            {
                if (PropertyDefinition == null)
                {
                    return false;
                }

                object raw = getValue(PropertyDefinition);
                if (raw == null)
                {
                    return false;
                }

                IEnumerable<string> texts;
                if (raw is IEnumerable && !(raw is string) && !(raw is byte[]))
                {
                    texts = ((IEnumerable)raw).Cast<object>().Select(o => Convert.ToString(o, CultureInfo.InvariantCulture));
                }
                else
                {
                    texts = new[] { raw is MessageBody ? ((MessageBody)raw).Text : Convert.ToString(raw, CultureInfo.InvariantCulture) };
                }

                StringComparison comparison = (ComparisonMode == ComparisonMode.Exact || ComparisonMode == ComparisonMode.IgnoreNonSpacingCharacters)
                    ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                string value = Value ?? "";
                foreach (string text in texts)
                {
                    if (text == null)
                    {
                        continue;
                    }

                    switch (ContainmentMode)
                    {
                        case ContainmentMode.FullString:
                            if (string.Equals(text, value, comparison)) return true;
                            break;
                        case ContainmentMode.Prefixed:
                            if (text.StartsWith(value, comparison)) return true;
                            break;
                        case ContainmentMode.PrefixOnWords:
                            if (text.StartsWith(value, comparison) || text.IndexOf(" " + value, comparison) >= 0) return true;
                            break;
                        default:
                            if (text.IndexOf(value, comparison) >= 0) return true;
                            break;
                    }
                }

                return false;
            }
        }

        public sealed class Not : SearchFilter
        {
            public SearchFilter SearchFilter { get; set; }

            public Not(SearchFilter searchFilter)
            {
                SearchFilter = searchFilter;
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> getValue)
            {
                return !SearchFilter.Matches(getValue);
            }
        }

        public sealed class SearchFilterCollection : SearchFilter, IEnumerable<SearchFilter>
        {
            private readonly List<SearchFilter> filters_ = new List<SearchFilter>();

            public LogicalOperator LogicalOperator { get; set; }

            public SearchFilterCollection()
            {
                LogicalOperator = LogicalOperator.And;
            }

            public SearchFilterCollection(LogicalOperator logicalOperator)
            {
                LogicalOperator = logicalOperator;
            }

            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters)
                : this(logicalOperator, (IEnumerable<SearchFilter>)searchFilters)
            {
            }

            public SearchFilterCollection(LogicalOperator logicalOperator, IEnumerable<SearchFilter> searchFilters)
            {
                LogicalOperator = logicalOperator;
                filters_.AddRange(searchFilters);
            }

            public int Count { get { return filters_.Count; } }

            public void Add(SearchFilter searchFilter)
            {
                if (searchFilter == null)
                {
                    throw new ArgumentNullException("searchFilter");
                }

                filters_.Add(searchFilter);
            }

            public void AddRange(IEnumerable<SearchFilter> searchFilters)
            {
                foreach (SearchFilter searchFilter in searchFilters)
                {
                    Add(searchFilter);
                }
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> getValue)
            {
                if (filters_.Count == 0)
                {
                    return true;
                }

                return LogicalOperator == LogicalOperator.And ? filters_.All(f => f.Matches(getValue)) : filters_.Any(f => f.Matches(getValue));
            }

            public IEnumerator<SearchFilter> GetEnumerator()
            {
                return filters_.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }

    public sealed class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        private readonly Collection<TItem> items_ = new Collection<TItem>();

        public Collection<TItem> Items { get { return items_; } }

        public bool MoreAvailable { get; internal set; }

        public int? NextPageOffset { get; internal set; }

        public int TotalCount { get; internal set; }

        internal FindItemsResults()
        {
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return items_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class FindFoldersResults : IEnumerable<Folder>
    {
        private readonly Collection<Folder> folders_ = new Collection<Folder>();

        public Collection<Folder> Folders { get { return folders_; } }

        public bool MoreAvailable { get; internal set; }

        public int? NextPageOffset { get; internal set; }

        public int TotalCount { get; internal set; }

        internal FindFoldersResults()
        {
        }

        public IEnumerator<Folder> GetEnumerator()
        {
            return folders_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public enum ChangeType { Create, Update, Delete, ReadFlagChange }

    public abstract class Change
    {
        public ChangeType ChangeType { get; internal set; }

        internal Change()
        {
        }
    }

    public sealed class FolderChange : Change
    {
        public Folder Folder { get; internal set; }

        /// <summary>
        /// This is null whenever Folder is null, unlike the EWS Managed API, where a change without
        /// a folder still carries its id.
        /// </summary>
        public FolderId FolderId { get { return Folder == null ? null : Folder.Id; } }

        internal FolderChange()
        {
        }
    }

    public sealed class ChangeCollection<TChange> : IEnumerable<TChange> where TChange : Change
    {
        private readonly List<TChange> changes_ = new List<TChange>();

        public int Count { get { return changes_.Count; } }

        public TChange this[int index] { get { return changes_[index]; } }

        public string SyncState { get; internal set; }

        public bool MoreChangesAvailable { get; internal set; }

        internal ChangeCollection()
        {
        }

        internal void Add(TChange change)
        {
            changes_.Add(change);
        }

        public IEnumerator<TChange> GetEnumerator()
        {
            return changes_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ServiceResponse
    {
        public ServiceResult Result { get; internal set; }

        public ServiceError ErrorCode { get; internal set; }

        public string ErrorMessage { get; internal set; }

        internal ServiceResponse()
        {
            Result = ServiceResult.Success;
            ErrorCode = ServiceError.NoError;
        }

        internal ServiceResponse(ServiceError errorCode, string errorMessage)
        {
            Result = ServiceResult.Error;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        internal void SetError(ServiceError errorCode, string errorMessage)
        {
            Result = ServiceResult.Error;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
    }

    public sealed class GetItemResponse : ServiceResponse
    {
        public Item Item { get; internal set; }

        internal GetItemResponse()
        {
        }
    }

    public sealed class GetFolderResponse : ServiceResponse
    {
        public Folder Folder { get; internal set; }

        internal GetFolderResponse()
        {
        }
    }

    public sealed class GetAttachmentResponse : ServiceResponse
    {
        public Attachment Attachment { get; internal set; }

        internal GetAttachmentResponse()
        {
        }
    }

    public sealed class MoveCopyItemResponse : ServiceResponse
    {
        public Item Item { get; internal set; }

        internal MoveCopyItemResponse()
        {
        }
    }

    public sealed class ServiceResponseCollection<TResponse> : IEnumerable<TResponse> where TResponse : ServiceResponse
    {
        private readonly List<TResponse> responses_ = new List<TResponse>();

        public int Count { get { return responses_.Count; } }

        public TResponse this[int index] { get { return responses_[index]; } }

        /// <summary>
        /// Success when every response succeeded, otherwise the worst result.
        /// </summary>
        public ServiceResult OverallResult
        {
            get
            {
                ServiceResult result = ServiceResult.Success;
                foreach (TResponse response in responses_)
                {
                    if (response.Result == ServiceResult.Error)
                    {
                        return ServiceResult.Error;
                    }

                    if (response.Result == ServiceResult.Warning)
                    {
                        result = ServiceResult.Warning;
                    }
                }

                return result;
            }
        }

        internal ServiceResponseCollection()
        {
        }

        internal void Add(TResponse response)
        {
            responses_.Add(response);
        }

        public IEnumerator<TResponse> GetEnumerator()
        {
            return responses_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class SearchableMailbox
    {
        public Guid Guid { get; internal set; }

        public string SmtpAddress { get; internal set; }

        public bool IsExternalMailbox { get; internal set; }

        public string ExternalEmailAddress { get; internal set; }

        public string DisplayName { get; internal set; }

        public bool IsMembershipGroup { get; internal set; }

        public string ReferenceId { get; internal set; }

        internal SearchableMailbox()
        {
        }
    }

    public sealed class GetSearchableMailboxesResponse : ServiceResponse
    {
        public SearchableMailbox[] SearchableMailboxes { get; internal set; }

        internal GetSearchableMailboxesResponse()
        {
        }
    }

    public abstract class ExchangeCredentials
    {
        internal ExchangeCredentials()
        {
        }
    }

    public sealed class WebCredentials : ExchangeCredentials
    {
        internal string Username { get; private set; }

        internal string Password { get; private set; }

        internal string Domain { get; private set; }

        /// <summary>
        /// All three fields stay null here. The EWS Managed API uses the default network
        /// credentials of the process instead.
        /// </summary>
        public WebCredentials()
        {
        }

        public WebCredentials(string username, string password) : this(username, password, "")
        {
        }

        public WebCredentials(string username, string password, string domain)
        {
            Username = username;
            Password = password;
            Domain = domain;
        }
    }

    public sealed class OAuthCredentials : ExchangeCredentials
    {
        internal string Token { get; private set; }

        /// <summary>
        /// The token is kept as given. The EWS Managed API adds a "Bearer" prefix when the token
        /// has none.
        /// </summary>
        public OAuthCredentials(string token)
        {
            if (token == null)
            {
                throw new ArgumentNullException("token");
            }

            Token = token;
        }
    }

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public class ServiceLocalException : Exception
    {
        public ServiceLocalException() { }
        public ServiceLocalException(string message) : base(message) { }
        public ServiceLocalException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ServiceObjectPropertyException : ServiceLocalException
    {
        public PropertyDefinitionBase PropertyDefinition { get; private set; }

        public ServiceObjectPropertyException(string message, PropertyDefinitionBase propertyDefinition) : base(message)
        {
            PropertyDefinition = propertyDefinition;
        }
    }

    public class ServiceRemoteException : Exception
    {
        public ServiceRemoteException() { }
        public ServiceRemoteException(string message) : base(message) { }
        public ServiceRemoteException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The request could not be sent or its answer could not be read (connection, HTTP status).
    /// </summary>
    public class ServiceRequestException : ServiceRemoteException
    {
        public ServiceRequestException() { }
        public ServiceRequestException(string message) : base(message) { }
        public ServiceRequestException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The service answered a single request with an error.
    /// </summary>
    public class ServiceResponseException : ServiceRemoteException
    {
        public ServiceResponse Response { get; private set; }

        public ServiceError ErrorCode { get { return Response.ErrorCode; } }

        internal ServiceResponseException(ServiceResponse response) : base(response.ErrorMessage)
        {
            Response = response;
        }

        public override string Message { get { return Response.ErrorMessage; } }
    }

    public class ServerBusyException : ServiceResponseException
    {
        public int BackOffMilliseconds { get; private set; }

        /// <summary>
        /// BackOffMilliseconds is never set and stays 0. The EWS Managed API reads it from the
        /// error details of the response.
        /// </summary>
        internal ServerBusyException(ServiceResponse response) : base(response)
        {
        }
    }
}
