/*
 * Base class that holds the logging stream its subclasses report through; ValidateRoot is an empty
 * hook.
 */
using Zalnovel.Model;

namespace Zalnovel.Ai.Validator
{
  public class Validator
  {
    protected IMetaTextLoggingStream Reporter;

    public Validator(IMetaTextLoggingStream reporter)
    {
      Reporter = reporter;
    }

    protected virtual void ValidateRoot(MetaTextLine root)
    {
    }


  }
}
