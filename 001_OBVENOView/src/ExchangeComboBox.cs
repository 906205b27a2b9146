/*
 * Offers two pickers over the Exchange objects from ServiceProvider, each shown by Name: a
 * single-choice combo box and a multi-choice check combo box. The multi-choice box keeps
 * SelectedExchanges and its checked items in step both ways. User checks rebuild the list, and an
 * assigned list re-checks items and relabels Text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OBVENO.DataFeedsCore;
using OBVENO.View;
using Utils.Common;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace OBVENO.View
{

  public class ExchangeComboBox : ComboBox
  {
    public ExchangeComboBox()
    {
      DisplayMemberPath = "Name";

      // In designer mode no items are fetched, so the box stays empty.
      if (DesignerProperties.GetIsInDesignMode(this))
        return;

      ItemsSource = ServiceProvider.Get<IEnumerable<Exchange>>();
    }
  }


  public class ExchangesComboBox : CheckComboBox
  {
    public static readonly DependencyProperty SelectedExchangesProperty =
      DependencyProperty.Register("SelectedExchanges", typeof(List<Exchange>),
      typeof(ExchangesComboBox), new UIPropertyMetadata(OnSelectedItemChangedCallback));

    public List<Exchange> SelectedExchanges
    {
      get { return (List<Exchange>)GetValue(SelectedExchangesProperty); }
      set { SetValue(SelectedExchangesProperty, value); }
    }

    static ExchangesComboBox()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ExchangesComboBox), new FrameworkPropertyMetadata(typeof(ExchangesComboBox)));
    }

    public ExchangesComboBox()
    {
      DisplayMemberPath = "Name";

      if (DesignerProperties.GetIsInDesignMode(this))
        return;

      base.ItemsSource = ServiceProvider.Get<IEnumerable<Exchange>>();
      // Setting an empty list runs the callback at once, which unchecks nothing and sets Text to
      // "exchanges select 0".
      SelectedExchanges = new List<Exchange>();
    }

    protected override void OnItemSelectionChanged(ItemSelectionChangedEventArgs e)
    {
      base.OnItemSelectionChanged(e);
      // A new list differs by reference from the old one, so the change callback runs and
      // refreshes Text.
      SelectedExchanges = base.SelectedItems.Cast<Exchange>().ToList();
    }

    private static void OnSelectedItemChangedCallback(DependencyObject e, DependencyPropertyChangedEventArgs x)
    {
      var exchangesComboBox = e as ExchangesComboBox;
      if (exchangesComboBox == null || x.NewValue == null)
        return;

      int cnt = 0;
      // Items in the new list are struck from this copy, so what remains is what must be
      // unchecked.
      var originalItems = exchangesComboBox.SelectedItems.Cast<Exchange>().ToList();
      foreach (var selectedItem in (IEnumerable<Exchange>)x.NewValue)
      {
        if (!exchangesComboBox.SelectedItems.Contains(selectedItem))
          exchangesComboBox.SelectedItems.Add(selectedItem);
        originalItems.Remove(selectedItem);
        cnt++;
      }

      originalItems.ForEach(exchange => { exchangesComboBox.SelectedItems.Remove(exchange); });
      // Duplicates in the new list are counted too, so two entries give "exchanges select 2".
      exchangesComboBox.Text = "exchanges select " + cnt.ToString();
    }
  }
}
