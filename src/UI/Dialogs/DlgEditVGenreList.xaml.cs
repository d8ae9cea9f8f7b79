/*
 * Lets the user edit an ordered list of genre names in a modal window. Execute copies the incoming
 * names into _items, shows the dialog, and on OK builds new GenreInSomething entries ranked by the
 * final order. The list box and the add box share _items, which the add, remove and move handlers
 * edit directly, and the popup menu items reuse the button handlers. Names are compared
 * case-insensitively when added. The caller reads the Replace checkbox after Execute returns.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.WPF.Internationalization;

using EltaTo.Media.Generic;
#endregion

namespace EltaTo.AMS.VideoImportUtility2.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for DlgEditVGenreList.xaml
	/// </summary>
	public partial class DlgEditVGenreList : Window, IInternationalizable
	{
		/// <summary>
		/// Backs lstItems. The remove and move handlers treat lstItems.Items indexes as indexes
		/// into this collection.
		/// </summary>
		ObservableCollection<string> _items = new ObservableCollection<string>();

		// =============================================================

		public DlgEditVGenreList()
		{
			this.InitializeComponent();
			this.lstItems.ItemsSource = this._items;

			// The popup commands are enabled only while at least one genre is selected, and this
			// is checked again each time the popup opens.
			this.popup.Opened += (sender, e) =>
			{
				this.puUp.IsEnabled = this.lstItems.SelectedItems.Count > 0;
				this.puDown.IsEnabled = this.lstItems.SelectedItems.Count > 0;
				this.puRemove.IsEnabled = this.lstItems.SelectedItems.Count > 0;
			};

			this.puUp.Click += (sender, e) => { this.btnUp_Click(sender, e); };
			this.puDown.Click += (sender, e) => { this.btnDown_Click(sender, e); };
			this.puRemove.Click += (sender, e) => { this.btnRemove_Click(sender, e); };

			new Alvotor.WPF.SpinButton.ArrowButtonFunctionality(this.btnUp, Alvotor.WPF.SpinButton.SpinDirection.Up);
			new Alvotor.WPF.SpinButton.ArrowButtonFunctionality(this.btnDown, Alvotor.WPF.SpinButton.SpinDirection.Down);
		}

		public string L(string key)
		{
			if (key.IsNullOrReallyEmpty())
				return "";
			return LanguageManager.GetInstance().Lookup(key);
		}

		public List<string> InternationalizationKeys()
		{
			List<string> keys = InternationalizationTool.WhatToTranslateInThisWindow(this);
			keys.Add("Duplicate genres are not allowed.");
			keys.Add("Unable to Add");
			return keys;
		}

		public bool Replace
		{
			get { return this.optReplace.IsChecked.GetValueOrDefault(); }
		}

		/// <summary>
		/// Returns null on Cancel or close, so the caller can tell that apart from an empty list.
		/// source only fills the item list of txtItem.
		/// </summary>
		public List<GenreInSomething> Execute(List<GenreInSomething> items, ObservableCollection<string> source)
		{
			if (items != null)
				foreach (var item in items)
					this._items.Add(item.Name);

			this.txtItem.ItemsSource = source;

			if (this.ShowDialog() == true)
			{
				List<GenreInSomething> newItems = new List<GenreInSomething>();
				// Ranks start at 1 and follow display order, so [Drama, Comedy] becomes Drama=1,
				// Comedy=2.
				int rank = 1;
				foreach (var item in this._items)
					newItems.Add(new GenreInSomething(rank++, item));
				return newItems;
			}

			return null;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance());
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			string item = this.txtItem.Text;
			if (String.IsNullOrWhiteSpace(item))
				return;

			// Uses CurrentCultureIgnoreCase, so "drama" is refused when "Drama" is already listed.
			if (this._items.Contains(item, StringComparer.CurrentCultureIgnoreCase))
			{
				string message = this.L("Duplicate genres are not allowed.");
				MessageBox.Show(message, this.L("Unable to Add"), MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			this._items.Add(item);
		}

		private void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			// Walks backwards so each RemoveAt leaves the indexes still to be visited unchanged.
			for (int i = this.lstItems.Items.Count - 1; i >= 0; --i)
				if (this.lstItems.SelectedItems.Contains(this.lstItems.Items[i]))
					this._items.RemoveAt(i);
		}

		private void btnUp_Click(object sender, RoutedEventArgs e)
		{
			// Starts at 1 because the top item cannot move up. For [A,B,C] with B and C selected,
			// B moves to 0 giving [B,A,C], then C moves to 1 giving [B,C,A].
			for (int i = 1; i < this.lstItems.Items.Count; ++i)
				if (this.lstItems.SelectedItems.Contains(this.lstItems.Items[i]))
					this._items.Move(i, i - 1);
		}

		private void btnDown_Click(object sender, RoutedEventArgs e)
		{
			// Starts at Count-2 because the last item cannot move down. It walks backwards so an
			// item just moved to i+1 is not met again.
			for (int i = this.lstItems.Items.Count - 2; i >= 0; --i)
				if (this.lstItems.SelectedItems.Contains(this.lstItems.Items[i]))
					this._items.Move(i, i + 1);
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void txtItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A picked entry counts only past index 0. Otherwise Add needs non-blank typed text.
			this.btnAdd.IsEnabled = this.txtItem.SelectedIndex > 0 || !String.IsNullOrWhiteSpace(this.txtItem.Text);
		}

		private void txtItem_KeyUp(object sender, KeyEventArgs e)
		{
			this.btnAdd.IsEnabled = this.txtItem.SelectedIndex > 0 || !String.IsNullOrWhiteSpace(this.txtItem.Text);
		}

		private void lstItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.btnUp.IsEnabled = this.lstItems.SelectedItems.Count > 0;
			this.btnDown.IsEnabled = this.lstItems.SelectedItems.Count > 0;
			this.btnRemove.IsEnabled = this.lstItems.SelectedItems.Count > 0;
		}
	}
}
