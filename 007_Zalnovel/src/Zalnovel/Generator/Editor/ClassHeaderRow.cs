/*
 * Builds the editor row for one class instance held in a registry key, plus the tree items for its
 * properties and nested collections. Load records the template instance, class key, instance key
 * and level, and LoadEx builds the grid. Either the properties sit in columns of a single
 * table-like row (IsRow), or each one becomes a child tree item. LoadProperty picks an editor
 * control for each property from its kind string. A context menu shared by all rows moves,
 * deletes, copies and pastes instances, changing the tree items and the registry nodes in step.
 * ReprocessValue refreshes every auto-refreshable control below this row.
 */
namespace Zalnovel.Generator.Editor
{
	using System;
	using System.Windows.Controls;
	using Zalnovel.Model;
	using System.Windows;
	using Zalnovel.Generator.Core;
	using System.Windows.Media;
	using Spark.TableEditor;

	public class ClassHeaderRow : Grid, IPropertyRow, IAutoRefreshable
	{
		GeneratorBase FGenerator;
		TextBlock FDescription;
		IRegistryKey FClass;
		IRegistryKey FInstance;
		/// <summary>
		/// The tree item whose Header is this row; property and collection items are added to its
		/// Items.
		/// </summary>
		readonly TreeViewItem FItem;
		/// <summary>
		/// Shared by all rows, so CopyItem in one row and PasteItem in another work together.
		/// </summary>
		static IRegistryKey FKeyToCopy;
		int FLevel;
		TemplateInstance FTemplateInstance;
		IAutoRefreshable parentNode;

		/// <summary>
		/// Chains to the parameterless constructor so column 0, which holds FDescription, exists
		/// before LoadEx runs.
		/// </summary>
		public ClassHeaderRow( TreeViewItem item ) : this()
		{
			this.FItem = item;
		}

		/// <summary>
		/// Adds up the raw Value of every column width whatever its unit, e.g. widths 100 and 200
		/// give a 300 pixel length.
		/// </summary>
		public GridLength GetWidth()
		{
			double i = 0;
			foreach( ColumnDefinition  cd in ColumnDefinitions )
			{
				i += cd.Width.Value;
			}
			return new GridLength( i ); 
		}

		public void Remove()
		{
			ParentNode.Remove( this );
		}

		public void Load( TemplateInstance instance, IAutoRefreshable parent, IRegistryKey cls, IRegistryKey inst, int level, IRawMetaData metaData )
		{
			ParentNode = parent;
			this.FTemplateInstance = instance;
			this.FLevel = level;
			this.FClass = cls;
			this.FInstance = inst;
			// LoadEx takes its arguments explicitly because PasteItem calls it again to rebuild
			// the row after a paste.
			LoadEx( level, instance, cls, inst );
		}

		private void LoadEx( int level, TemplateInstance instance, IRegistryKey cls, IRegistryKey inst )
		{
			// FDescription is created only once; PasteItem clears Children and re-adds the same
			// block before calling LoadEx.
			if ( FDescription == null )
			{
				FDescription = new TextBlock();
				FDescription.VerticalAlignment = VerticalAlignment.Center;
				this.Children.Add( FDescription );
				Grid.SetColumn( this.FDescription, 0 );
			}

			IRegistryKey properties = cls.QueryNode( "Properties" );
			IRegistryKey collections = cls.QueryNode( "Collections" );
			int cnt = properties.NodesCount;

			bool isRow = cls.ToBool( "IsRow", false );
			// Table-like row: column 0 is collapsed and one extra column is added, so with 3
			// properties there are 5 columns and the properties land in columns 2, 3 and 4.
			if ( isRow )
			{
				ColumnDefinitions.Add( new ColumnDefinition() );
				// The increment also raises the level passed to nested collections below.
				level++;
				FDescription.Text = "[" + inst.Name.PadLeft( 2, '0' ) + "]";
				FDescription.Foreground = Brushes.DimGray;
				ColumnDefinitions[ 0 ].Width = WpfHelper.ZeroLength;
				for ( int i = 0; i < cnt; i++ )
				{
					ColumnDefinition cd = new ColumnDefinition();
					ColumnDefinitions.Add( cd );
					IRegistryKey prop = properties.QueryNode( i );
					// Passes level -1 because controls in a row do not use tree indentation.
					UIElement headerControl = this.LoadProperty( true, instance, prop, inst, -1 );
					this.Children.Add( headerControl );
					Grid.SetColumn( headerControl, i + 2 );
					// A column keeps its default width unless the property key gives a Width.
					if ( prop.IsNodeExists( "Width" ) )
					{
						cd.Width = new GridLength( prop.ToInt( "Width" ) );
					}
				}
			}
			else
			{
				string itemName = cls.ToString( "ItemName", string.Empty );
				IRegistryKey firstProperty;
				// With an ItemName, that property is edited inline in column 1 and the rest become
				// child items; otherwise the class Description is shown in bold.
				if ( !string.IsNullOrEmpty( itemName ) )
				{
					firstProperty = properties.QueryNode( itemName );
					FDescription.Text = "[" + inst.Name.PadLeft( 2, '0' ) + "]";
					FDescription.Foreground = Brushes.DimGray;
					ColumnDefinitions[ 0 ].Width = WpfHelper.Margin;

					// The menu and its extra column are added only on the first load, so a reload
					// after a paste does not add another column.
					if ( FDescription.ContextMenu == null )
					{
						FDescription.ContextMenu = Menu;
						ColumnDefinitions.Add( new ColumnDefinition() );
					}

					UIElement headerControl = this.LoadProperty( true, instance, firstProperty, inst, level );
					this.Children.Add( headerControl );
					Grid.SetColumn( headerControl, 1 );
				}
				else
				{
					// Null means no property is skipped in the loop below.
					firstProperty = null;
					FDescription.Text = cls.ToString( "Description" );
					FDescription.Width = 780 - 19 * level;
					FDescription.FontWeight = FontWeights.Bold;
				}
				level++;
				for ( int i = 0; i < cnt; i++ )
				{
					IRegistryKey prop = properties.QueryNode( i );
					// Skips the property already shown in the header.
					if ( prop != firstProperty )
					{
						TreeViewItem item = new TreeViewItem();
						item.Header = this.LoadProperty( false, instance, prop, inst, level );
						FItem.Items.Add( item );
					}
				}
			}

			if ( collections != null )
			{
				cnt = collections.NodesCount;
				for ( int i = 0; i < cnt; i++ )
				{
					IRegistryKey header = collections.QueryNode( i );
					// Each collection gets a subkey of the instance named after the collection
					// header, created if missing.
					IRegistryKey item = inst.GetOrCreateSubKey( header.Name );
					// The collection header's own boolean value picks a single nested class row
					// (true) or a collection editor (false).
					if ( header.ToBool() )
					{
						TreeViewItem subItem = new TreeViewItem();
						ClassHeaderRow row = new ClassHeaderRow( subItem );
						// Generator must be set before Load, because LoadProperty queries it for
						// enums, lists and flags.
						row.Generator = FGenerator;
						row.Load( instance, this, header, item, level, null );
						subItem.Header = row;
						FItem.Items.Add( subItem );
					}
					else
					{
						TreeViewItem subItem = new TreeViewItem();
						CollectionHeaderRow row = new CollectionHeaderRow( subItem );
						row.Generator = FGenerator;
						row.Load( instance, this, header, item, level, null );
						subItem.Header = row;
						FItem.Items.Add( subItem );
					}
				}
			}
		}

		/// <summary>
		/// Generic factory: creates a control of type T and loads it, which needs T to have a
		/// parameterless constructor.
		/// </summary>
		private static UIElement Create<T>( TemplateInstance instance, IAutoRefreshable parent, IRegistryKey prop, IRegistryKey val, int level, IRawMetaData metaData )
			where T : UIElement, IPropertyRow, new()
		{
			T result = new T();
			result.Load( instance, parent, prop, val, level, metaData );
			return result;
		}

		UIElement LoadProperty( bool isClassHeader, TemplateInstance instance, IRegistryKey property, IRegistryKey inst, int level )
		{
			IRegistryKey val = QueryOrCreateProperty( inst, property );
			// The property key's own value is its kind string, which chooses the control.
			string kind = KeyValue.ToString( property );
			switch ( kind )
			{
				case "string":
					if ( isClassHeader )
						return Create<TextHeaderPropertyRow>( instance, this, property, val, level, null );
					return Create<TextPropertyRow>( instance, this, property, val, level, null );

				case "mark":
					return Create<MarkRow>( instance, this, property, val, level, null );

				case "bool":
				case "check" :
					return Create<CheckRow>( instance, this, property, val, level, null );

				case "html":
					return Create<HtmlPropertyRow>( instance, this, property, val, level, null );

				case "folder":
					if ( isClassHeader )
						return Create<SelectorHeaderPropertyRow>( instance, this, property, val, level, null );
					else
						return Create<SelectorPropertyRow>( instance, this, property, val, level, null );
			}

			// Kinds outside the fixed set are looked up first as an enum, then as a "list:" name,
			// then as a flag set; anything else falls back to a text editor.
			EnumDescriptor desc = this.FGenerator.QueryEnum( kind );
			if ( isClassHeader )
			{
				if ( desc != null )
				{
					return Create<EnumHeaderPropertyRow>( instance, this, property, val, level, desc );
				}
				else if ( kind.StartsWith( "list:" ) )
				{
					// Drops the 5-character "list:" prefix, e.g. "list:Colors" looks up "Colors".
					desc = FGenerator.FindList( kind.Substring( 5 ) );
					return Create<EnumHeaderPropertyRow>( instance, this, property, val, level, desc );
				}
				else
				{
					IRegistryKey flags = FGenerator.QueryFlag( kind );
					if ( flags != null )
						return Create<FlagsHeaderPropertyRow>( instance, this, property, val, level, new FlagDescriptor( flags ) );
					return Create<TextHeaderPropertyRow>( instance, this, property, val, level, null );
				}
			}
			else
			{
				// Outside headers, an enum with SimpleSelector gets the smart selector and other
				// enums get the enum row.
				if ( desc != null )
					if ( desc.SimpleSelector )
						return Create<SmartSelectorRow>( instance, this, property, val, level, desc );
					else
						return Create<EnumPropertyRow>( instance, this, property, val, level, desc );
				else if ( kind.StartsWith( "list:" ) )
				{
					desc = FGenerator.FindList( kind.Substring( 5 ) );
					return Create<EnumPropertyRow>( instance, this, property, val, level, desc );
				}
				else 
				{
					IRegistryKey flags = FGenerator.QueryFlag( kind );
					if ( flags != null )
						return Create<FlagsPropertyRow>( instance, this, property, val, level, new FlagDescriptor( flags ) );
					else if ( kind.StartsWith( "reference:" ) )
					{
						ReferenceDescriptor link = new ReferenceDescriptor();
						// Drops the 10-character "reference:" prefix and turns each "[0]." into a
						// collections path, e.g. "Books[0].Chapters" becomes
						// "Books\Collections\Chapters", under which ItemName names the property to
						// display.
						link.ReferenceCollectionPath = kind.Substring( 10 );
						string editableCollection = link.ReferenceCollectionPath.Replace( "[0].", @"\Collections\" );
						link.ItemNameProperty = KeyValue.ToString( instance.Template.Repository.GetKey( editableCollection + @"\ItemName" ) );
						return Create<ReferencePropertyRow>( instance, this, property, val, level, link );
					}
					else
						return Create<TextPropertyRow>( instance, this, property, val, level, null );
				}
			}
		}

		/// <summary>
		/// Returns the instance's value key for a property and creates it on first use.
		/// </summary>
		private static IRegistryKey QueryOrCreateProperty( IRegistryKey instance, IRegistryKey property )
		{
			string name = property.Name;
			IRegistryKey val;
			if ( !instance.IsNodeExists( name ) )
			{
				val = instance.GetOrCreateSubKey( name );
				// A new value starts as the property's Default, which also becomes its Pattern
				// with AutoRefresh on, so ReprocessValue keeps recomputing it until the user edits
				// it.
				object def = property.QueryNode( "Default" ).Value;
                	    	val.SetKey( def );
				val.SetSubKey( "Pattern", def );
				val.SetSubKey( "AutoRefresh", true );
			}
			else
			{
				val = instance.QueryNode( name );
			}
			return val;
		}

		/// <summary>
		/// The move handlers rely on this row's position among its parent tree item's Items
		/// matching its child index under FInstance.Parent, and they reorder both the same way.
		/// </summary>
		static void MoveUp( object sender, RoutedEventArgs e )
		{
			// The sender is the menu item; the helper finds the row the shared context menu was
			// opened on.
			ClassHeaderRow cell = WpfHelper.QueryContextMenuSource<ClassHeaderRow>( sender );
			TreeViewItem tvi = cell.FItem.Parent as TreeViewItem;
			int pos = tvi.Items.IndexOf( cell.FItem );
			if ( pos > 0 )
			{
				tvi.Items.RemoveAt( pos );
				tvi.Items.Insert( pos - 1, cell.FItem );
				cell.FInstance.Parent.SwapNodes( pos, pos - 1 );
				// The map returned after reordering is handed to UpdateReferences for the template
				// data.
				var map = cell.FInstance.Parent.ObfuscateSubkeyNames();

				CollectionHeaderRow.UpdateReferences( cell.FTemplateInstance.TemplateData, cell.FInstance.Parent, map );
			}
		}

		/// <summary>
		/// Repeats the single step; once the row reaches the top, the pos &gt; 0 check turns the
		/// remaining calls into no-ops.
		/// </summary>
		static void MoveUp5( object sender, RoutedEventArgs e )
		{
			for ( int i = 0; i < 5; i++ )
				MoveUp( sender, e );
		}

		static void MoveUp10( object sender, RoutedEventArgs e )
		{
			for ( int i = 0; i < 10; i++ )
				MoveUp( sender, e );
		}

		static void MoveDown( object sender, RoutedEventArgs e )
		{
			ClassHeaderRow cell = WpfHelper.QueryContextMenuSource<ClassHeaderRow>( sender );
			TreeViewItem tvi = cell.FItem.Parent as TreeViewItem;
			int pos = tvi.Items.IndexOf( cell.FItem );
			// Excludes the last position, where there is nothing to swap with.
			if ( pos >= 0 && pos < tvi.Items.Count - 1 )
			{
				tvi.Items.RemoveAt( pos );
				tvi.Items.Insert( pos + 1, cell.FItem );
				cell.FInstance.Parent.SwapNodes( pos, pos + 1 );
				var map = cell.FInstance.Parent.ObfuscateSubkeyNames();

				CollectionHeaderRow.UpdateReferences( cell.FTemplateInstance.TemplateData, cell.FInstance.Parent, map );
			}
		}

		static void MoveDown5( object sender, RoutedEventArgs e )
		{
			for ( int i = 0; i < 5; i++ )
				MoveDown( sender, e );
		}

		static void MoveDown10( object sender, RoutedEventArgs e )
		{
			for ( int i = 0; i < 10; i++ )
				MoveDown( sender, e );
		}

		static void MoveFirst( object sender, RoutedEventArgs e )
		{
			ClassHeaderRow cell = WpfHelper.QueryContextMenuSource<ClassHeaderRow>( sender );
			TreeViewItem tvi = cell.FItem.Parent as TreeViewItem;
			int pos = tvi.Items.IndexOf( cell.FItem );
			if ( pos > 0 )
			{
				tvi.Items.RemoveAt( pos );
				tvi.Items.Insert( 0, cell.FItem );
				// Moves the node straight to index 0 rather than swapping step by step.
				cell.FInstance.Parent.MoveNodeTo( pos, 0 );
				var map = cell.FInstance.Parent.ObfuscateSubkeyNames();

				CollectionHeaderRow.UpdateReferences( cell.FTemplateInstance.TemplateData, cell.FInstance.Parent, map );
			}
		}

		static void MoveLast( object sender, RoutedEventArgs e )
		{
			ClassHeaderRow cell = WpfHelper.QueryContextMenuSource<ClassHeaderRow>( sender );
			TreeViewItem tvi = cell.FItem.Parent as TreeViewItem;
			int pos = tvi.Items.IndexOf( cell.FItem );
			if ( pos >= 0 && pos < tvi.Items.Count - 1 )
			{
				tvi.Items.RemoveAt( pos );
				tvi.Items.Add( cell.FItem );
				// Moves the node to the last child index, matching the tree item appended to the
				// end.
				cell.FInstance.Parent.MoveNodeTo( pos, cell.FInstance.Parent.NodesCount - 1 );
				var map = cell.FInstance.Parent.ObfuscateSubkeyNames();

				CollectionHeaderRow.UpdateReferences( cell.FTemplateInstance.TemplateData, cell.FInstance.Parent, map );
			}
		}

		static void RemoveItem( object sender, RoutedEventArgs e )
		{
			ClassHeaderRow cell = WpfHelper.QueryContextMenuSource<ClassHeaderRow>( sender );
			TreeViewItem tvi = cell.FItem.Parent as TreeViewItem;
			int pos = tvi.Items.IndexOf( cell.FItem );
			// Removes both the tree item and the registry node at the same index.
			if ( pos >= 0 && pos <= tvi.Items.Count - 1 )
			{
				tvi.Items.RemoveAt( pos );
				cell.FInstance.Parent.DeleteNodeAt( pos );
				var map = cell.FInstance.Parent.ObfuscateSubkeyNames();

				CollectionHeaderRow.UpdateReferences( cell.FTemplateInstance.TemplateData, cell.FInstance.Parent, map );
			}
		}

		static void CopyItem( object sender, RoutedEventArgs e )
		{
			ClassHeaderRow cell = WpfHelper.QueryContextMenuSource<ClassHeaderRow>( sender );
			// Stores the key itself, not a copy, so its contents are read when Paste runs.
			FKeyToCopy = cell.FInstance;
		}

		static void PasteItem( object sender, RoutedEventArgs e )
		{
			if ( FKeyToCopy != null )
			{
				ClassHeaderRow cell = WpfHelper.QueryContextMenuSource<ClassHeaderRow>( sender );

				// Copies the stored key into this instance, then rebuilds the row from scratch so
				// the controls show the pasted values.
				FKeyToCopy.CloneTo( cell.FInstance );
				cell.FItem.Items.Clear();
				cell.Children.Clear();
				cell.Children.Add( cell.FDescription );
				cell.LoadEx( cell.FLevel, cell.FTemplateInstance, cell.FClass, cell.FInstance );
			}
		}

		public Zalnovel.Generator.Core.GeneratorBase Generator
		{
			get
			{
				return this.FGenerator;
			}
			set
			{
				this.FGenerator = value;
			}
		}

		#region IAutoRefreshable Members

		public void ReprocessValue()
		{
			// Child controls call their ParentNode's ReprocessValue after a change, so one edit
			// refreshes every control under this row.
			AutoRefreshHelper.ReprocessValuesInternal( FItem );
		}

		public void RestoreInitialValue()
		{
		}

		#endregion

		#region IAutoRefreshable Members


		public IAutoRefreshable ParentNode
		{
			get
			{
				return parentNode;
			}
			set
			{
				parentNode = value;
			}
		}

		#endregion

		#region IAutoRefreshable Members


		public void Remove( IAutoRefreshable item )
		{
			if ( FItem != null )
			{
			}
		}

		#endregion

		#region Context menu stuff

		/// <summary>
		/// One menu instance serves every row that has an ItemName.
		/// </summary>
		static private ContextMenu FMenu = CreateMenu();
		
		public ClassHeaderRow() : base()
		{
			this.ColumnDefinitions.Add( new ColumnDefinition() );
		}

		/// <summary>
		/// Builds a submenu of move commands, then copy and paste, then delete, with separators
		/// between the groups.
		/// </summary>
		private static ContextMenu CreateMenu()
		{
			ContextMenu result = new ContextMenu();
			MenuItem item = new MenuItem();
			item.Header = "Переместить";
			result.Items.Add( item );
			WpfHelper.CreateMenuItem( item, "Выше", MoveUp );
			WpfHelper.CreateMenuItem( item, "Ниже", MoveDown );
			WpfHelper.CreateMenuItem( item, "Сделать первым", MoveFirst );
			WpfHelper.CreateMenuItem( item, "Сделать последним", MoveLast );
			WpfHelper.CreateMenuItem( item, "Выше на 5 элементов", MoveUp5 );
			WpfHelper.CreateMenuItem( item, "Выше на 10 элементов", MoveUp10 );
			WpfHelper.CreateMenuItem( item, "Ниже на 5 элементов", MoveDown5 );
			WpfHelper.CreateMenuItem( item, "Ниже на 10 элементов", MoveDown10 );
			result.Items.Add( new Separator() );
			WpfHelper.CreateMenuItem( result, "Копировать", CopyItem, "copyh" );
			WpfHelper.CreateMenuItem( result, "Вставить", PasteItem, "pasteh" );
			result.Items.Add( new Separator() );
			WpfHelper.CreateMenuItem( result, "Удалить", RemoveItem, "deleteh" );
			return result;
		}

		public static ContextMenu Menu
		{
			get
			{
				return FMenu;
			}
		}

		#endregion
	}
}
