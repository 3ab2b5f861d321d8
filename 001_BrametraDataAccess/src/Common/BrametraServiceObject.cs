namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Base for objects tied to a data service; the service is set once in the constructor and is
    /// read-only.
    /// </summary>
    public abstract class BrametraServiceObject
    {
	private BrametraDataService dataService_;

        public BrametraDataService DataService
        {
	   get
	   {
		return this.dataService_;
	   }
        }

	protected BrametraServiceObject(BrametraDataService dataService)
	{
		this.dataService_ = dataService;
	}
    }
}
