using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EDB
{
    /// <summary>
    /// Wraps the server's attachment id string, which is fixed at construction.
    /// </summary>
    internal class EdbAttachmentId : BrametraAttachmentId
    {
        private string id_;
        public string Id
        {
            get
            {
                return id_;
            }
        }

        internal EdbAttachmentId(string id)
        {
            id_ = id;
        }
    }
}
