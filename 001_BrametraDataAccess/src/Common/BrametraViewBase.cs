namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Base for views; subclasses report which kind of service object they return.
    /// </summary>
    public abstract class BrametraViewBase
    {
        private BrametraPropertySet propertySet;

        public BrametraPropertySet PropertySet
        {
            get
            {
                return this.propertySet;
            }
            set
            {
                this.propertySet = value;
            }
        }

        internal BrametraViewBase()
        {
        }

        internal abstract BrametraServiceObjectType GetServiceObjectType();
    }
}
