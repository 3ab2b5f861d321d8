namespace Brametra.BusinessLogic
{
    /// <summary>
    /// Processing state of a folder in a progress tree. The names are sent to the front end as
    /// they are (the pipe's folder "state" attribute).
    /// </summary>
    public enum FolderProgressState
    {
        None,
        InProcess,
        Processed,
        Completed
    }
}
