/*
 * Formats messages from a resource descriptor whose nodes are grouped by kind name with an "s"
 * added.
 */
using System.Reflection;
using Zalnovel.Model;

namespace Zalnovel.Ai.Validator
{
  public class MessagesDecoder : IMessageDecoder
  {
    private readonly MetaTextLine FOptions;

    public MessagesDecoder(Assembly assembly, string resourceName)
    {
      FOptions = DeclarativeValidator.GetDescriptor(assembly, resourceName);
    }

    public string FormatMessage(string kind, string code)
    {
      if (string.IsNullOrEmpty(code)) return "";
      
      MetaTextLine ns = FOptions.QueryNode(kind + "s");
      // For example, kind "Error" with code "7" looks up Errors/7 and gives "E7 " plus that node's
      // value, or just "E7" if either node is missing; kind must not be empty.
      if (ns == null) return kind.Substring(0, 1) + code;
      MetaTextLine n = ns.QueryNode(code);
      if (n == null) return kind.Substring(0, 1) + code;
      return kind.Substring(0, 1) + code + " " + n.KeyValue;
    }
  }
}
