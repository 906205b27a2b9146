/*
 * A multi-select check combo box over the EntityAction enum that keeps its checked items and the
 * SelectedRights set in step. The constructor builds one RightItem per enum literal not hidden by
 * Browsable(false), sorts them by EnumOrder and starts with an empty set. Setting SelectedRights
 * checks the matching items, unchecks the rest and writes a count into Text. Checking items in the
 * UI rebuilds the set from SelectedItems, which assigns the property again and runs the same
 * callback.
 */
namespace OBVENO.View
{
  using DataFeedsCore;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using Utils.Common.Localization;
  using Xceed.Wpf.Toolkit;
  using Xceed.Wpf.Toolkit.Primitives;

  public class UserRoleRightsComboBox : CheckComboBox
  {
    /// <summary>
    /// Pairs one enum value with its display title and sort key; Title and Value are the paths
    /// named by DisplayMemberPath and ValueMemberPath.
    /// </summary>
    private class RightItem
    {
      private int order;

      public RightItem(EntityAction entityAction, string title, int order)
      {
        Title = title;
        SetOrder(order);
        Value = entityAction;
      }

      public string Title { get; set; }
      public EntityAction Value { get; set; }

      public int GetOrder()
      {
        return order;
      }

      public void SetOrder(int value)
      {
        order = value;
      }
    }
    public static readonly DependencyProperty SelectedRightsProperty =
      DependencyProperty.Register("SelectedRights", typeof (HashSet<EntityAction>), typeof (UserRoleRightsComboBox),
                                  new UIPropertyMetadata((e, x) =>
                                    {
                                      var comboBox = e as UserRoleRightsComboBox;
                                      
                                      // A null set leaves the current checks and text unchanged.
                                      if (comboBox == null || x.NewValue == null)
                                        return;

                                      int hashSetCount = 0;

                                      // Starts as every checked item; each one found in the new
                                      // set is removed, so only those absent from it are unchecked
                                      // afterwards.
                                      var itemsLeftToSelect = comboBox.SelectedItems.Cast<RightItem>().ToList();

                                      var entityActionViewModels =
                                        (List<RightItem>)comboBox.ItemsSource;

                                      // First throws if the set holds a value with no item, such
                                      // as an action hidden by Browsable(false).
                                      foreach (var item in ((HashSet<EntityAction>)x.NewValue).Select(e0 => 
                                        entityActionViewModels.First(e1 => e1.Value == e0)))
                                      {
                                        // The Contains guard keeps an already checked item from
                                        // being added a second time.
                                        if (!comboBox.SelectedItems.Contains(item))
                                          comboBox.SelectedItems.Add(item);

                                        itemsLeftToSelect.Remove(item);
                                        hashSetCount++;
                                      }

                                      itemsLeftToSelect.ForEach(item => comboBox.SelectedItems.Remove(item));

                                      // For example, a set of three actions gives the HashSetCount
                                      // text followed by 3.
                                      comboBox.Text = Localization.HashSetCount + hashSetCount;
                                    }));

    static UserRoleRightsComboBox()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(UserRoleRightsComboBox), new FrameworkPropertyMetadata(typeof(UserRoleRightsComboBox)));
    }

    public UserRoleRightsComboBox()
    {
      DisplayMemberPath = "Title";
      ValueMemberPath = "Value";

      if (DesignerProperties.GetIsInDesignMode(this))
        return;

      ItemsSource = GetRightItems().OrderBy(item => item.GetOrder()).ToList();
      SelectedRights = new HashSet<EntityAction>();
    }

    public HashSet<EntityAction> SelectedRights
    {
      get { return (HashSet<EntityAction>) GetValue(SelectedRightsProperty); }
      set { SetValue(SelectedRightsProperty, value); }
    }

    private static IEnumerable<RightItem> GetRightItems()
    {
      var enumType = typeof(EntityAction);
      foreach (var f in enumType.GetFields().Where(f => f.IsLiteral))
      {
        var browsable = f.GetCustomAttributes(typeof(BrowsableAttribute), false).OfType<BrowsableAttribute>().FirstOrDefault();
        if (browsable != null && !browsable.Browsable)
          continue;

        var orderAttribute = f.GetCustomAttributes(typeof (EnumOrderAttribute), false).OfType<EnumOrderAttribute>().FirstOrDefault();
        // Fields without EnumOrder get int.MaxValue, so they sort after every ordered field.
        var order = orderAttribute == null ? int.MaxValue : orderAttribute.Order;
        // The argument is ignored, because a literal field is static.
        var entityAction = (EntityAction)f.GetValue(enumType);

        var displayName = f.GetCustomAttributes(false).OfType<DisplayNameAttribute>().FirstOrDefault();


        // Falls back to the enum name when the field has no DisplayName attribute.
        yield return displayName == null ? new RightItem(entityAction, entityAction.ToString(), order) : new RightItem(entityAction, displayName.DisplayName, order);
      }
    }

    protected override void OnItemSelectionChanged(ItemSelectionChangedEventArgs e)
    {
      base.OnItemSelectionChanged(e);

      var items = SelectedItems.Cast<RightItem>();

      // A new set is assigned each time so the property callback runs and resyncs the checks and
      // the text.
      SelectedRights = new HashSet<EntityAction>(items.Select(e2 => e2.Value));
    }
  }
}
