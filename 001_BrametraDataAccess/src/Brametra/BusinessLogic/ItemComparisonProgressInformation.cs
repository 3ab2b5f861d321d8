using System.Collections.Generic;
using Brametra.DataAccess.Common;

namespace Brametra.BusinessLogic
{
    /// <summary>
    /// Comparison result for one item pair: the properties whose values differ and those present
    /// on one side only.
    /// </summary>
    public class ItemComparisonProgressInformation
    {
        public BrametraUniqueId UniqueId
        {
            get;
            private set;
        }

        public BrametraItem SourceItem
        {
            get;
            set;
        }

        public BrametraItem DestItem
        {
            get;
            set;
        }

        public List<BrametraPropertyDefinition> DifferentProperties
        {
            get
            {
                return differentProperties_;
            }
        }

        public List<BrametraPropertyDefinition> MissedInDestinationProperties
        {
            get
            {
                return missedInDestinationProperties_;
            }
        }

        public List<BrametraPropertyDefinition> MissedInSourceProperties
        {
            get
            {
                return missedInSourceProperties_;
            }
        }

        private List<BrametraPropertyDefinition> differentProperties_ = new List<BrametraPropertyDefinition>();
        private List<BrametraPropertyDefinition> missedInDestinationProperties_ = new List<BrametraPropertyDefinition>();
        private List<BrametraPropertyDefinition> missedInSourceProperties_ = new List<BrametraPropertyDefinition>();

        public ItemComparisonProgressInformation(BrametraUniqueId uniqueId)
        {
            UniqueId = uniqueId;
        }

        /// <summary>
        /// True when the two items were found equal: no property differs or is missing on either side.
        /// </summary>
        public bool IsEmpty()
        {
            return differentProperties_.Count == 0 && missedInDestinationProperties_.Count == 0 && missedInSourceProperties_.Count == 0;
        }
    }
}
