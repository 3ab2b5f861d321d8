using System.Text;

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Settings of an XML destination.
    /// </summary>
    public class XmlConfig : LocalFSConfig
    {
        public XmlConfig(string path)
            : base(path)
        {
        }

        public override string SourceType
        {
            get { return "XML"; }
        }

        /// <summary>
        /// Passed to the XML converter, which replaces property values in the written files.
        /// </summary>
        public bool ReplacePropertyValues { get; set; }

        protected override void AppendSettings(StringBuilder sb)
        {
            base.AppendSettings(sb);
            sb.AppendFormat("Replace property values: {0}\n", ReplacePropertyValues);
        }
    }
}
