/*
 * A contract for picking a value of a requested type out of a meta text tree, with any problems
 * reported to a logging stream.
 */
using System;

namespace Zalnovel.Model
{
	public interface IMetaTextSelector
	{
		Object Select(Type t, MetaTextLine root, IMetaTextLoggingStream reporter);
	}
}
