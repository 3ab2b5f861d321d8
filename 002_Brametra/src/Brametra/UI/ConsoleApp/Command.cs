using System.Xml;

namespace Brametra.UI.ConsoleApp {
  /// <summary>
  /// A request read from the request pipe and queued for the command thread: the command name and
  /// the whole maillib_request node it came with.
  /// </summary>
  internal class Command {
    internal string Name { get; private set; }
    internal XmlNode Param { get; private set; }

    internal Command(string name, XmlNode param) {
      Name = name;
      Param = param;
    }

    public override string ToString() {
      return Name;
    }
  }
}
