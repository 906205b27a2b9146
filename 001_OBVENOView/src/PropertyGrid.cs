/*
 * Registers custom editors on an Xceed property grid, so that properties of certain types get a
 * dedicated control instead of the grid's default editor. Each registration creates a
 * FrameworkElementFactory for the control and binds one of the control's dependency properties
 * two-way to the PropertyItem's Value. It wraps the factory in a sealed DataTemplate and adds an
 * EditorTemplateDefinition keyed by the property type. The constructor makes all registrations
 * once, right after InitializeComponent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Commissions;
using OBVENO.View.Commissions;
using OBVENO.View.SecurityRoutes;
using OBVENO.View.WorkingTimes;
using Utils.Xaml.Converters;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using DataTemplate = System.Windows.DataTemplate;
using FrameworkElementFactory = System.Windows.FrameworkElementFactory;
using TextBox = System.Windows.Controls.TextBox;

namespace OBVENO.View
{
	/// <summary>
	/// Interaction logic for PropertyGrid.xaml
	/// </summary>
	public partial class PropertyGrid
	{
		public PropertyGrid()
		{
			this.InitializeComponent();

			// Each call adds one definition, and each one targets a different property type.
			this.AddExchangeComboBox();
			this.AddExchangesComboBox();
			this.AddWorkingTimeList();
			this.AddDateTime();
			this.AddUserRoleRights();
			this.AddRulesCollectionEditor();
			this.AddSecurityRouteEditor();
		}

		private void AddExchangesComboBox()
		{
			// The path is resolved against the PropertyItem that the grid sets as the editor's
			// data context; two-way mode writes changes in the combo box back to the edited
			// object's property.
			var binding = new Binding($"{nameof(PropertyItem.Value)}")
			{
				Mode = BindingMode.TwoWay
			};

			var template = new FrameworkElementFactory(typeof(ExchangesComboBox));
			template.SetBinding(ExchangesComboBox.SelectedExchangesProperty, binding);

			var editingTemplate = new DataTemplate { VisualTree = template };
			// Sealing freezes the template so it can be shared by every property item that uses
			// it; a sealed template can no longer be changed.
			editingTemplate.Seal();

			EditorTemplateDefinition exchangesDropDown = new EditorTemplateDefinition()
			{
				TargetProperties = new List<object>()
					{
						new TargetPropertyType()
						{
							// The match is on the List<Exchange> type.
							Type = typeof(List<Exchange>)
						}
					},
				EditingTemplate = editingTemplate,

			};
			this.EditorDefinitions.Add(exchangesDropDown);
		}

		/// <summary>
		/// Same pattern as the exchanges editor: WorkingTimeEditor is bound through its
		/// WorkingTimes property for List&lt;WorkingTime&gt; properties.
		/// </summary>
		private void AddWorkingTimeList()
		{
			var binding = new Binding($"{nameof(PropertyItem.Value)}")
			{
				Mode = BindingMode.TwoWay
			};

			var template = new FrameworkElementFactory(typeof(WorkingTimeEditor));
			template.SetBinding(WorkingTimeEditor.WorkingTimesProperty, binding);

			var editingTemplate = new DataTemplate { VisualTree = template };
			editingTemplate.Seal();

			EditorTemplateDefinition exchangesDropDown = new EditorTemplateDefinition()
			{
				TargetProperties = new List<object>()
					{
						new TargetPropertyType()
						{
							Type = typeof(List<WorkingTime>)
						}
					},
				EditingTemplate = editingTemplate,

			};
			this.EditorDefinitions.Add(exchangesDropDown);
		}

		private void AddDateTime()
		{
			var template = new FrameworkElementFactory(typeof(DateTimePicker));
			template.SetBinding(DateTimePicker.ValueProperty, new Binding($"{nameof(PropertyItem.Value)}")
			{
				Mode = BindingMode.TwoWay
			});
			// The picker is enabled only for writable properties, because InverseBoolConverter
			// turns IsReadOnly true into IsEnabled false.
			template.SetBinding(DateTimePicker.IsEnabledProperty, new Binding($"{nameof(PropertyItem.IsReadOnly)}")
			{
				Mode = BindingMode.TwoWay,
				Converter = new InverseBoolConverter(),
			});
			// Shows the date only, without the time part.
			template.SetValue(DateTimePicker.FormatProperty, DateTimeFormat.ShortDate);
			var editingTemplate = new DataTemplate() { VisualTree = template };
			editingTemplate.Seal();

			EditorTemplateDefinition dateTimeTemplate = new EditorTemplateDefinition()
			{
				TargetProperties = new List<object>()
					{
						new TargetPropertyType()
						{
							// Targets the nullable DateTime type.
							Type = typeof(DateTime?)
						}
					},
				EditingTemplate = editingTemplate
			};
			this.EditorDefinitions.Add(dateTimeTemplate);
		}

		/// <summary>
		/// Edits sets of EntityAction rights through the combo box's SelectedRights property.
		/// </summary>
		private void AddUserRoleRights()
		{
			var binding = new Binding($"{nameof(PropertyItem.Value)}")
			{
				Mode = BindingMode.TwoWay
			};

			var template = new FrameworkElementFactory(typeof(UserRoleRightsComboBox));
			template.SetBinding(UserRoleRightsComboBox.SelectedRightsProperty, binding);

			var editingTemplate = new DataTemplate { VisualTree = template };
			editingTemplate.Seal();

			EditorTemplateDefinition exchangesDropDown = new EditorTemplateDefinition()
			{
				TargetProperties = new List<object>()
					{
						new TargetPropertyType()
						{
							Type = typeof(HashSet<EntityAction>)
						}
					},
				EditingTemplate = editingTemplate,

			};
			this.EditorDefinitions.Add(exchangesDropDown);
		}

		private void AddRulesCollectionEditor()
		{
			var template = new FrameworkElementFactory(typeof(RulesCollectionEditor));

			// ItemsSource receives the list object the property returns, so the editor works on
			// that same list instance.
			template.SetBinding(RulesCollectionEditor.ItemsSourceProperty, new Binding($"{nameof(PropertyItem.Value)}")
			{
				Mode = BindingMode.TwoWay
			});
			var editingTemplate = new DataTemplate() { VisualTree = template };
			editingTemplate.Seal();

			EditorTemplateDefinition rulesCollectionTemplate = new EditorTemplateDefinition()
			{
				TargetProperties = new List<object>()
					{
						new TargetPropertyType()
						{
							Type = typeof(List<CommissionGroupItem>)
						}
					},
				EditingTemplate = editingTemplate
			};
			this.EditorDefinitions.Add(rulesCollectionTemplate);
		}

		/// <summary>
		/// Unlike the list editors, this one targets a single SecurityRouteCache object and hands
		/// the whole cache to SecurityRoutesEditor.
		/// </summary>
		private void AddSecurityRouteEditor()
		{
			var template = new FrameworkElementFactory(typeof(SecurityRoutesEditor));

			template.SetBinding(SecurityRoutesEditor.SecurityRoutesProperty, new Binding($"{nameof(PropertyItem.Value)}")
			{
				Mode = BindingMode.TwoWay
			});
			var editingTemplate = new DataTemplate() { VisualTree = template };
			editingTemplate.Seal();

			EditorTemplateDefinition securityTemplate = new EditorTemplateDefinition()
			{
				TargetProperties = new List<object>()
					{
						new TargetPropertyType()
						{
							Type = typeof(SecurityRouteCache)
						}
					},
				EditingTemplate = editingTemplate
			};
			this.EditorDefinitions.Add(securityTemplate);
		}

		/// <summary>
		/// Single-exchange counterpart of the exchanges editor: an Exchange property is bound to
		/// the combo box's SelectedItem.
		/// </summary>
		private void AddExchangeComboBox()
		{
			var binding = new Binding($"{nameof(PropertyItem.Value)}")
			{
				Mode = BindingMode.TwoWay
			};

			var template = new FrameworkElementFactory(typeof(ExchangeComboBox));
			template.SetBinding(ExchangeComboBox.SelectedItemProperty, binding);

			var editingTemplate = new DataTemplate { VisualTree = template };
			editingTemplate.Seal();

			EditorTemplateDefinition exchangeDropDown = new EditorTemplateDefinition()
			{
				TargetProperties = new List<object>()
					{
						new TargetPropertyType()
						{
							Type = typeof(Exchange)
						}
					},
				EditingTemplate = editingTemplate
			};
			this.EditorDefinitions.Add(exchangeDropDown);
		}
	}
}
