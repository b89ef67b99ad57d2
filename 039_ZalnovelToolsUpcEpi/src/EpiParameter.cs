/*
 * EPI parameter type whose only own behavior is CreateCopy, which returns a new, empty
 * EpiParameter.
 */
using System.Runtime.Serialization;
using Zalnovel.Tools.Upc.Common.Protocol;
using Zalnovel.Tools.Upc.Eftpos;

namespace Zalnovel.Tools.Upc.Epi
{
  [DataContract]
  public class EpiParameter : EftposParameter
  {
	protected override CommonParameter CreateCopy()
	{
	  return new EpiParameter();
	}
	}
}
