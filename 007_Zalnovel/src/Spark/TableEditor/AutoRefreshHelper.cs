/*
 * Walks a tree item's whole subtree depth-first and calls ReprocessValue on every header that
 * implements IAutoRefreshable.
 */
using System.Windows.Controls;
using System.Windows;
using Zalnovel.Generator.Editor;

namespace Spark.TableEditor
{
	class AutoRefreshHelper
	{
		internal static void ReprocessValuesInternal( TreeViewItem item )
		{
			foreach( TreeViewItem ie in item.Items )
			{
				IAutoRefreshable i = ie.Header as IAutoRefreshable;
				if ( i != null )
				{
					i.ReprocessValue();
				}
				ReprocessValuesInternal( ie );
			}
		}
	}
}
