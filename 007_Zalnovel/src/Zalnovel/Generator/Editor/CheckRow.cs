/*
 * Shows one boolean property value as a check box bound to a registry key. Load reads the value,
 * the description and an optional dependency expression, then attaches the change handlers. A user
 * change stores the value, clears AutoRefresh and asks the parent node to reprocess.
 * ReprocessValue recomputes the value from its Pattern while AutoRefresh is set, and re-evaluates
 * whether the box is enabled.
 */
namespace Zalnovel.Generator.Editor
{
	using System.Windows.Controls;
	using Zalnovel.Model;
	using System.Windows;
	using Zalnovel.Generator.Core;
	using Spark.TableEditor;

	public sealed class CheckRow : CheckBox, IPropertyRow, IAutoRefreshable
	{
		private IRegistryKey FValue;
		private string FDependency;
		private TemplateInstance FInstance;
		private IAutoRefreshable parentNode;

		public void Load( TemplateInstance instance, IAutoRefreshable parent, IRegistryKey prop, IRegistryKey val, int level, IRawMetaData metaData )
		{ 
			this.ParentNode = parent;
			this.FInstance = instance;
			// Indents by 19 units per tree level, e.g. level 2 gives 780 - 38 = 742.
			this.Width = 780 - 19 * level;

		    	FValue = val;
			IsChecked = val.ToBool();

			string description = prop.ToString( "Description" );
			Content = description;

			this.FDependency = prop.ToString( "Dependency", "" );
			if( !string.IsNullOrEmpty( FDependency ) )
			{
				// The dependency expression is preprocessed against the owning instance key and
				// must evaluate to true for the box to stay enabled.
				string deps = instance.Preprocess( val.Parent, TemplateInstance.Update( this.FDependency ) );
				if(!BooleanEvaluator.Evaluate( deps ))
					IsEnabled = false;
			}

			// Handlers are attached only after IsChecked is set, so loading the stored value does
			// not trigger ModifyValue.
			this.Unchecked += new RoutedEventHandler( CheckRow_Unchecked );
			this.Checked += new RoutedEventHandler( CheckRow_Checked );
		}

		public void Remove()
		{

		}

		public void Remove( IAutoRefreshable item )
		{
		}

		private void CheckRow_Checked( object sender, RoutedEventArgs e )
		{
			ModifyValue();
		}

		private void ModifyValue()
		{
			FValue.SetKey( IsChecked ?? false );
			// Clearing AutoRefresh keeps later reprocessing from overwriting a value the user
			// chose by hand.
			FValue.SetSubKey( "AutoRefresh", false );
			ParentNode.ReprocessValue();
		}

		private void CheckRow_Unchecked( object sender, RoutedEventArgs e )
		{
			ModifyValue();
		}

		#region IAutoRefreshable Members

		public void ReprocessValue()
		{
			if ( FValue.ToBool( "AutoRefresh" ) )
			{
				// If no Pattern exists yet, the current value becomes the pattern.
				if ( !FValue.IsNodeExists( "Pattern" ) )
				{
					FValue.SetSubKey( "Pattern", FValue.Value );
				}

				string pattern = FInstance.Preprocess( FValue, FValue.ToString( "Pattern" ) );
				// Handlers are detached while IsChecked is set here, so the automatic change
				// stores the value without clearing AutoRefresh or calling ParentNode.ReprocessValue.
				this.Unchecked -= new RoutedEventHandler( CheckRow_Unchecked );
				this.Checked -= new RoutedEventHandler( CheckRow_Checked );
				IsChecked = BooleanEvaluator.Evaluate( pattern );
				FValue.SetKey( IsChecked ?? false );
				this.Unchecked += new RoutedEventHandler( CheckRow_Unchecked );
				this.Checked += new RoutedEventHandler( CheckRow_Checked );
			}

			// Unlike in Load, the box can be enabled again here when the dependency becomes true.
			if ( !string.IsNullOrEmpty( FDependency ) )
			{
				string deps = FInstance.Preprocess( FValue.Parent, TemplateInstance.Update( this.FDependency ) );
				IsEnabled = BooleanEvaluator.Evaluate( deps );
			}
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
	}
}
