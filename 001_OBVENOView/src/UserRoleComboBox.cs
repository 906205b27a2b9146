/*
 * Lists user roles by their Name property, taking the UserRole collection from the service
 * provider when not in the designer.
 */
namespace OBVENO.View
{
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows.Controls;
  using Utils.Common;
  using DataFeedsCore;

  public class UserRoleComboBox : ComboBox
  {
    public UserRoleComboBox()
    {
      DisplayMemberPath = "Name";

      // In design mode this returns before the lookup, so the list stays empty.
      if (DesignerProperties.GetIsInDesignMode(this))
        return;

      ItemsSource = (IEnumerable)ServiceProvider.Get<IEnumerable<UserRole>>();
    }
  }
}
