using System;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Paged view; PageSize must be at least 1, and Offset must be 0 or more.
    /// </summary>
    public abstract class BrametraPagedView : BrametraViewBase
    {
        private int pageSize;
        private BrametraOffsetBasePoint offsetBasePoint;
        private int offset;

        public int PageSize
        {
            get
            {
                return this.pageSize;
            }
            set
            {
                // Zero is rejected as well as negatives, so a page always holds at least one item.
                if (value <= 0)
                {
                    throw new ArgumentException("TODO: localize: ValueMustBeGreaterThanZero");
                }
                this.pageSize = value;
            }
        }

        public BrametraOffsetBasePoint OffsetBasePoint
        {
            get
            {
                return this.offsetBasePoint;
            }
            set
            {
                this.offsetBasePoint = value;
            }
        }

        public int Offset
        {
            get
            {
                return this.offset;
            }
            set
            {
                // Zero is allowed, so the first page starts at offset 0.
                if (value >= 0)
                {
                    this.offset = value;
                }
                else
                {
                    throw new ArgumentException("TODO: localize: OffsetMustBeGreaterThanZero");
                }
            }
        }

        /// <summary>
        /// Goes through the PageSize setter so the constructor enforces the same check.
        /// </summary>
        internal BrametraPagedView(int pageSize)
        {
            PageSize = pageSize;
        }

        internal BrametraPagedView(int pageSize, int offset) : this(pageSize)
        {
            Offset = offset;
        }

        internal BrametraPagedView(int pageSize, int offset, BrametraOffsetBasePoint offsetBasePoint) : this(pageSize, offset)
        {
            OffsetBasePoint = offsetBasePoint;
        }
    }
}
