namespace Brametra.DataAccess.Common
{
    public class BrametraItemView : BrametraPagedView
    {
        private BrametraItemTraversal traversal;

        public BrametraItemTraversal Traversal
        {
            get { return this.traversal; }
            set { this.traversal = value; }
        }

		internal override BrametraServiceObjectType GetServiceObjectType()
		{
			return BrametraServiceObjectType.Item;
		}

        public BrametraItemView(int pageSize)
            : base(pageSize)
        { }


        public BrametraItemView(int pageSize, int offset)
            : base(pageSize, offset)
        {
            // Offset is set again here after the base constructor has already received it.
            this.Offset = offset;
        }


        public BrametraItemView(int pageSize, int offset, BrametraOffsetBasePoint offsetBasePoint)
            : base(pageSize, offset, offsetBasePoint)
        { }
    }
}
