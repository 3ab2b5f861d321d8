using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess
{
    /// <summary>
    /// Base for search filters. Each subclass writes itself as an XML fragment whose Type element
    /// holds its element name.
    /// </summary>
    public abstract class BrametraSearchFilter
    {
        internal abstract string SaveToXml();

        protected abstract string GetXmlElementName();

        internal BrametraSearchFilter()
        {
        }

        #region  Filter Classes
        /// <summary>
        /// Substring filter; by default it matches anywhere in the value and ignores case.
        /// </summary>
        internal sealed class ContainsSubstring : PropertyBasedFilter
        {
            private BrametraContainmentMode containmentMode = BrametraContainmentMode.Substring;
            private BrametraComparisonMode comparisonMode = BrametraComparisonMode.IgnoreCase;
            private string value;

            #region public properties

            public BrametraContainmentMode ContainmentMode
            {
                get { return this.containmentMode; }
                set { this.containmentMode = value; }
            }

            public BrametraComparisonMode ComparisonMode
            {
                get { return this.comparisonMode; }
                set { this.comparisonMode = value; }
            }

            public string Value
            {
                get { return this.value; }
                set { this.value = value; }
            }

            #endregion

            public ContainsSubstring()
            {
            }

            public ContainsSubstring(BrametraPropertyDefinition propertyDefinition, string value)
                : base(propertyDefinition)
            {               
                this.value = value;
            }

            public ContainsSubstring(BrametraPropertyDefinition propertyDefinition, string value, BrametraContainmentMode containmentMode, BrametraComparisonMode comparisonMode)
                : this(propertyDefinition, value)
            {
                this.containmentMode = containmentMode;
                this.comparisonMode = comparisonMode;
            }

            /// <summary>
            /// The value goes in as escaped text, and the two modes are written as their enum names.
            /// </summary>
            internal override string SaveToXml()
            {
                StringBuilder xml = new StringBuilder();

                xml.Append("<SearchFilter>");
                xml.Append("<Type>");
                xml.Append(GetXmlElementName());
                xml.Append("</Type>");

                // Save Items ...
                xml.Append("<Property>");
                xml.Append(PropertyDefinition.Name);
                xml.Append("</Property>");
                xml.Append("<ContainmentMode>");
                xml.Append(ContainmentMode);
                xml.Append("</ContainmentMode>");
                xml.Append("<ComparisonMode>");
                xml.Append(ComparisonMode);
                xml.Append("</ComparisonMode>");
                xml.Append("<Value>");
                xml.Append(SecurityElement.Escape(this.value));
                xml.Append("</Value>");

                xml.Append("</SearchFilter>");

                return xml.ToString();
            }

            protected override string GetXmlElementName()
            {
                return "Contains";
            }
        }

        /// <summary>
        /// Filter on the given bits of an integer property, written as the "Excludes" type.
        /// </summary>
        internal sealed class ExcludesBitmask : PropertyBasedFilter
        {
            private int bitmask;

            public int Bitmask
            {
                get { return this.bitmask; }
                set { this.bitmask = value; }
            }



            public ExcludesBitmask()
            {
            }

            public ExcludesBitmask(BrametraPropertyDefinition propertyDefinition, int bitmask) : base(propertyDefinition)
            {
                this.bitmask = bitmask;
            }

            internal override string SaveToXml()
            {
                StringBuilder xml = new StringBuilder();
                xml.Append("<SearchFilter>");
                xml.Append("<Type>");
                xml.Append(GetXmlElementName());
                xml.Append("</Type>");

                // Save Items ...
                xml.Append("<Property>");
                xml.Append(PropertyDefinition.Name);
                xml.Append("</Property>");
                xml.Append("<Bitmask>");
                // The mask is written as a decimal integer.
                xml.Append(Bitmask);
                xml.Append("</Bitmask>");

                xml.Append("</SearchFilter>");

                return xml.ToString();
            }

            protected override string GetXmlElementName()
            {
                return "Excludes";
            }
        }

        /// <summary>
        /// Filter that only tests whether the property is present, so it writes no value.
        /// </summary>
        internal sealed class Exists : PropertyBasedFilter
        {
            public Exists()
            {
            }

            public Exists(BrametraPropertyDefinition propertyDefinition) : base(propertyDefinition)
            {
            }

            internal override string SaveToXml()
            {
                StringBuilder xml = new StringBuilder();
                xml.Append("<SearchFilter>");
                xml.Append("<Type>");
                xml.Append(GetXmlElementName());
                xml.Append("</Type>");

                // Save Items ...
                xml.Append("<Property>");
                xml.Append(PropertyDefinition.Name);
                xml.Append("</Property>");
                
                xml.Append("</SearchFilter>");

                return xml.ToString();
            }

            protected override string GetXmlElementName()
            {
                return "Exists";
            }
        }

        /// <summary>
        /// The only relational filter that is public; the other comparisons are internal.
        /// </summary>
        public sealed class IsEqualTo : RelationalFilter
        {
            public IsEqualTo()
            {
            }

            public IsEqualTo(BrametraPropertyDefinition propertyDefinition, BrametraPropertyDefinition otherPropertyDefinition)
                : base(propertyDefinition, otherPropertyDefinition)
            {
            }

            public IsEqualTo(BrametraPropertyDefinition propertyDefinition, object value)
                : base(propertyDefinition, value)
            {
            }

            protected override string GetXmlElementName()
            {
                return "IsEqualTo";
            }
        }

        internal sealed class IsGreaterThan : RelationalFilter
        {
            public IsGreaterThan()
            {
            }

            public IsGreaterThan(BrametraPropertyDefinition propertyDefinition, BrametraPropertyDefinition otherPropertyDefinition)
                : base(propertyDefinition, otherPropertyDefinition)
            {
            }

            public IsGreaterThan(BrametraPropertyDefinition propertyDefinition, object value)
                : base(propertyDefinition, value)
            {
            }

            protected override string GetXmlElementName()
            {
                return "IsGreaterThan";
            }
        }

        internal sealed class IsGreaterThanOrEqualTo : RelationalFilter
        {
            public IsGreaterThanOrEqualTo()
            {
            }

            public IsGreaterThanOrEqualTo(BrametraPropertyDefinition propertyDefinition, BrametraPropertyDefinition otherPropertyDefinition)
                : base(propertyDefinition, otherPropertyDefinition)
            {
            }

            public IsGreaterThanOrEqualTo(BrametraPropertyDefinition propertyDefinition, object value)
                : base(propertyDefinition, value)
            {
            }

            protected override string GetXmlElementName()
            {
                return "IsGreaterThanOrEqualTo";
            }
        }

        internal sealed class IsLessThan : RelationalFilter
        {
            public IsLessThan()
            {
            }

            public IsLessThan(BrametraPropertyDefinition propertyDefinition, BrametraPropertyDefinition otherPropertyDefinition)
                : base(propertyDefinition, otherPropertyDefinition)
            {
            }

            public IsLessThan(BrametraPropertyDefinition propertyDefinition, object value)
                : base(propertyDefinition, value)
            {
            }

            protected override string GetXmlElementName()
            {
                return "IsLessThan";
            }
        }


        internal sealed class IsLessThanOrEqualTo : RelationalFilter
        {
            public IsLessThanOrEqualTo()
            {
            }

            public IsLessThanOrEqualTo(BrametraPropertyDefinition propertyDefinition, BrametraPropertyDefinition otherPropertyDefinition)
                : base(propertyDefinition, otherPropertyDefinition)
            {
            }

            public IsLessThanOrEqualTo(BrametraPropertyDefinition propertyDefinition, object value)
                : base(propertyDefinition, value)
            {
            }

            protected override string GetXmlElementName()
            {
                return "IsLessThanOrEqualTo";
            }
        }

        internal sealed class IsNotEqualTo : RelationalFilter
        {
            public IsNotEqualTo()
            {
            }

            public IsNotEqualTo(BrametraPropertyDefinition propertyDefinition, BrametraPropertyDefinition otherPropertyDefinition)
                : base(propertyDefinition, otherPropertyDefinition)
            {
            }

            public IsNotEqualTo(BrametraPropertyDefinition propertyDefinition, object value)
                : base(propertyDefinition, value)
            {
            }

            protected override string GetXmlElementName()
            {
                return "IsNotEqualTo";
            }
        }

        /// <summary>
        /// Negates one filter, which is written nested inside this filter's own element.
        /// </summary>
        internal sealed class Not : BrametraSearchFilter
        {
            private BrametraSearchFilter searchFilter;

            #region public properties

            public BrametraSearchFilter SearchFilter
            {
                get { return this.searchFilter; }
                set { this.searchFilter = value; }
            }


            #endregion

            public Not()
            {
            }

            public Not(BrametraSearchFilter searchFilter)
            {
                this.searchFilter = searchFilter;
            }

            internal override string SaveToXml()
            {
                StringBuilder xml = new StringBuilder();

                xml.Append("<SearchFilter>");

                // Type ...
                xml.Append("<Type>");
                xml.Append(GetXmlElementName());
                xml.Append("</Type>");


                // Save Items ...
                xml.Append(this.searchFilter.SaveToXml());

                xml.Append("</SearchFilter>");

                return xml.ToString();
            }

            protected override string GetXmlElementName()
            {
                return "Not";
            }
        }

        /// <summary>
        /// Search filter class that is logical conjunction/disjunction of multiple search filter instances.
        /// </summary>
        internal sealed class SearchFilterCollection : BrametraSearchFilter, IEnumerable<BrametraSearchFilter>
        {
            /// <summary>
            /// Filters keep the order they were added in, and that order carries through to the
            /// XML.
            /// </summary>
            private List<BrametraSearchFilter> searchFilters = new List<BrametraSearchFilter>();
            private BrametraLogicalOperator logicalOperator;

            #region public properties

            public int Count
            {
                get { return searchFilters.Count; }
            }

            public BrametraSearchFilter this[int index]
            {
                get
                {
                    if ((index < 0) || (index >= Count))
                    {
                        throw new ArgumentOutOfRangeException("index", "TODO: Strings.IndexIsOutOfRange");
                    }

                    return searchFilters[index];
                }
                set
                {
                    if ((index < 0) || (index >= Count))
                    {
                        throw new ArgumentOutOfRangeException("index", "TODO: Strings.IndexIsOutOfRange");

                    }
                    searchFilters[index] = value;
                }
            }

            public BrametraLogicalOperator LogicalOperator
            {
                get { return this.logicalOperator; }
                set { this.logicalOperator = value; }
            }
            #endregion

            public SearchFilterCollection() { }

            public SearchFilterCollection(BrametraLogicalOperator logicalOperator)
            {
                this.logicalOperator = logicalOperator;
            }

            public SearchFilterCollection(BrametraLogicalOperator logicalOperator, params BrametraSearchFilter[] searchFilters)
                : this(logicalOperator)
            {
                // AddRange does not check individual items, so null entries can get in this way,
                // unlike through Add, and make SaveToXml throw.
                this.AddRange(searchFilters);
            }

            public SearchFilterCollection(BrametraLogicalOperator logicalOperator, IEnumerable<BrametraSearchFilter> searchFilters)
                : this(logicalOperator)
            {
                this.AddRange(searchFilters);
            }

            public void Add(BrametraSearchFilter searchFilter)
            {
                if (searchFilter == null)
                {
                    throw new ArgumentNullException("searchFilter");
                }
                this.searchFilters.Add(searchFilter);               
            }

            public void AddRange(IEnumerable<BrametraSearchFilter> searchFilters)
            {
                if (searchFilters == null)
                {
                    throw new ArgumentNullException("searchFilters");
                }
                this.searchFilters.AddRange(searchFilters);
            }

            public void Clear()
            {
                if (this.Count > 0)
                {
                    foreach (BrametraSearchFilter searchFilter in this)
                    {
                    }
                    this.searchFilters.Clear();
                }
            }

            public bool Contains(BrametraSearchFilter searchFilter)
            {
                return this.searchFilters.Contains(searchFilter);
            }

            /// <summary>
            /// A filter that is not in the collection is ignored; null throws.
            /// </summary>
            public void Remove(BrametraSearchFilter searchFilter)
            {
                if (searchFilter == null)
                {
                    throw new ArgumentNullException("searchFilter");
                }

                if (this.Contains(searchFilter))
                {
                    this.searchFilters.Remove(searchFilter);

                }
            }

            public void RemoveAt(int index)
            {
                if ((index < 0) || (index >= this.Count))
                {
                    throw new ArgumentOutOfRangeException("index", "TODO: Strings.IndexIsOutOfRange");
                }
                this.searchFilters.RemoveAt(index);
            }

            public IEnumerator<BrametraSearchFilter> GetEnumerator()
            {
                return this.searchFilters.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.searchFilters.GetEnumerator();
            }

            /// <summary>
            /// Each child is written in full inside the SearchFilters element, so nested
            /// collections come out as nested XML.
            /// </summary>
            internal override string SaveToXml()
            {
                StringBuilder xml = new StringBuilder();

                xml.Append("<SearchFilter>");

                // Type ...
                xml.Append("<Type>");
                xml.Append(GetXmlElementName());
                xml.Append("</Type>");

                xml.Append("<LogicalOperator>");
                xml.Append(LogicalOperator);
                xml.Append("</LogicalOperator>");

                // Save Items ...
                
                xml.Append("<SearchFilters>");
                foreach (var item in this.searchFilters)
                {
                    xml.Append(item.SaveToXml());
                }
                xml.Append("</SearchFilters>");
                
                xml.Append("</SearchFilter>");

                return xml.ToString();
            }

            protected override string GetXmlElementName()
            {
                return "SearchFilterCollection";
            }
        }

        /// <summary>
        /// Filter that targets a single property; the property must be set before saving, because
        /// SaveToXml reads its Name.
        /// </summary>
        public abstract class PropertyBasedFilter : BrametraSearchFilter
        {
            private BrametraPropertyDefinition propertyDefinition;

            #region public properties

            public BrametraPropertyDefinition PropertyDefinition
            {
                get { return this.propertyDefinition; }
                set { this.propertyDefinition = value; }
            }


            #endregion

            internal PropertyBasedFilter()
            {
            }

            internal PropertyBasedFilter(BrametraPropertyDefinition propertyDefinition)
            {
                this.propertyDefinition = propertyDefinition;
            }
        }

        /// <summary>
        /// A filter compares the property with either a fixed value or another property. Setting
        /// one clears the other, so only one is ever set.
        /// </summary>
        public abstract class RelationalFilter : PropertyBasedFilter
        {
            private BrametraPropertyDefinition otherPropertyDefinition;

            private object value;

            #region Public properties

            public BrametraPropertyDefinition OtherPropertyDefinition
            {
                get { return this.otherPropertyDefinition; }
                set
                {
                    this.otherPropertyDefinition = value;
                    this.value = null;
                }
            }

            /// <summary>
            /// Value to compare
            /// </summary>
            public object Value
            {
                get { return this.value; }
                set
                {
                    this.value = value;
                    this.otherPropertyDefinition = null;
                }
            }

            #endregion

            /// <summary>
            /// Unlike the other filters, this writes a RelationalFilter element rather than
            /// SearchFilter.
            /// </summary>
            internal override string SaveToXml()
            {
                StringBuilder xml = new StringBuilder();
                
                xml.Append("<RelationalFilter>");

                // Type ...
                xml.Append("<Type>");
                xml.Append(GetXmlElementName());
                xml.Append("</Type>");

                // Save Items ...
                xml.Append("<Property>");
                xml.Append(this.PropertyDefinition.Name);
                xml.Append("</Property>");
                
                // Only value comparisons can be saved. A filter against another property, or one
                // with a null value, throws here.
                if (this.value != null)
                {
                    // DateTime values go through the date-time writer. Every other value is
                    // written with ToString, which can depend on the current culture.
                    if (this.value is DateTime)
                    {
                        xml.Append(BrametraDateTimePropertyDefinition.SaveToXml("Value", ((DateTime)(this.value))));
                    }
                    else
                    {
                        xml.Append(BrametraPropertyDefinition.SaveToXml("Value", this.value.ToString()));
                    }
                }
                else
                {
                    throw new NotImplementedException();
                }


                xml.Append("</RelationalFilter>");

                return xml.ToString();
            }

            internal RelationalFilter() : base()
            {
            }

            internal RelationalFilter(BrametraPropertyDefinition propertyDefinition, BrametraPropertyDefinition otherPropertyDefinition) : base(propertyDefinition)
            {
                this.otherPropertyDefinition = otherPropertyDefinition;
            }

            internal RelationalFilter(BrametraPropertyDefinition propertyDefinition, object value) : base(propertyDefinition)
            {
                this.value = value;
            }
        }
        #endregion
    }
}
