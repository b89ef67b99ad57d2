/*
 * Turns a message kind and code into display text.
 */
namespace Zalnovel.Ai.Validator
{
  public interface IMessageDecoder
  {
    string FormatMessage(string kind, string code);
  }
}
