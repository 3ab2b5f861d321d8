using System.IO;
using Microsoft.Exchange.WebServices.Data;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Represents a trace listener for EWS.
    /// </summary>
    internal class EwsTraceListener : ITraceListener
    {
        /// <summary>
        /// Path of the log file every trace is appended to.
        /// </summary>
        private string fileName_;
        /// <summary>
        /// Replaced by the constructor's lock object, so listeners given the same object serialize
        /// writes to a shared file.
        /// </summary>
        private object fileLock_ = new object();

        public EwsTraceListener(string fileName, object fileLock)
        {
            this.fileName_ = fileName;
            this.fileLock_ = fileLock;
        }

        #region ITraceListener Members

        /// <summary>
        /// Writes information about an EWS exchange operation to a file.
        /// </summary>
        /// <param name="traceType">The trace type.</param>
        /// <param name="traceMessage">The trace message.</param>
        public void Trace(string traceType, string traceMessage)
        {
            // The trace type is passed as the file name argument, but the method writes only to
            // the listener's own file.
            this.CreateXMLTextFile(traceType, traceMessage.ToString());
        }

        /// <summary>
        /// Appends the trace content to the listener's trace file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="traceContent"></param>
        private void CreateXMLTextFile(string fileName, string traceContent)
        {
            // Serializes appends so concurrent traces sharing the lock do not interleave in the
            // file.
            lock (this.fileLock_)
            {
                // Append to the file.
                File.AppendAllText(this.fileName_, traceContent);
            }
        }

        #endregion
    }
}
