/*
 * Lets the user edit an ordered list of participants, each paired with a ParticipantKind, in a
 * modal window. Execute loads the given entries into _items, which lvItems shows, and offers
 * source in lstItem for picking existing people. On OK it returns new entries ranked by the final
 * order. Entries are added either by picking from lstItem or by composing a new name from the four
 * name boxes. Both paths, and the kind-change menu, refuse a second entry with the same
 * participant and kind. Window_Loaded translates the window and, when translation is on, rebinds
 * the grid columns.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.WPF.Internationalization;

using EltaTo.AMS.VideoImportUtility2.UI.Tools;
using EltaTo.Media.Generic;
#endregion

namespace EltaTo.AMS.VideoImportUtility2.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for DlgEditVParticipantList.xaml
	/// </summary>
	public partial class DlgEditVParticipantList : Window, IInternationalizable
	{
		/// <summary>
		/// Backs lvItems. The remove and move handlers treat lvItems.Items indexes as indexes into
		/// this collection.
		/// </summary>
		ObservableCollection<ParticipantInSomething> _items = new ObservableCollection<ParticipantInSomething>();

		// =============================================================

		public DlgEditVParticipantList()
		{
			this.InitializeComponent();

			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			this.lvItems.ItemsSource = this._items;

			// The toolbar buttons reuse the popup menu handlers, so both act on the same lvItems
			// selection.
			this.btnUp.Click += (sender, e) => { this.puUp_Click(sender, e); };
			this.btnDown.Click += (sender, e) => { this.puDown_Click(sender, e); };
			this.btnRemove.Click += (sender, e) => { this.puRemove_Click(sender, e); };

			new Alvotor.WPF.SpinButton.ArrowButtonFunctionality(this.btnUp, Alvotor.WPF.SpinButton.SpinDirection.Up);
			new Alvotor.WPF.SpinButton.ArrowButtonFunctionality(this.btnDown, Alvotor.WPF.SpinButton.SpinDirection.Down);
		}

		private void ListView_ConfigureGridView()
		{
			// The columns are looked up using the translated header text, so this runs after
			// TranslateWindow. Kind is shown through a converter and the participant through
			// Part.Display.
			GridViewColumn kindColumn = ListViewTool.GetColumn(this.lvItems, this.L("Kind"));
			if (kindColumn != null)
			{
				kindColumn.DisplayMemberBinding = new Binding("Kind") { Converter = new UI.ValueConverters.ParticipantKindToStringConverter() };
			}

			GridViewColumn participantColumn = ListViewTool.GetColumn(this.lvItems, this.L("Participant"));
			if (participantColumn != null)
			{
				participantColumn.DisplayMemberBinding = new Binding("Part.Display");
			}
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
			keys.Add("Duplicate participants of the same 'kind' are not allowed.");
			keys.Add("Unable to Add");
			return keys;
		}

		public bool Replace
		{
			get { return this.optReplace.IsChecked.GetValueOrDefault(); }
		}

		private ParticipantKind GetKind()
		{
			// Each position in lstKind maps to one of six kinds in this order.
			switch (this.lstKind.SelectedIndex)
			{
				case 0:
					return ParticipantKind.Actor;

				case 1:
					return ParticipantKind.Director;

				case 2:
					return ParticipantKind.Producer;

				case 3:
					return ParticipantKind.ExecutiveProducer;

				case 4:
					return ParticipantKind.Creator;

				case 5:
					return ParticipantKind.Writer;
			}

			// No selection (index -1) or any other index gives None. btnAdd_Click and
			// btnCreate_Click do not reject None.
			return ParticipantKind.None;
		}

		/// <summary>
		/// Given entries are added as they are. On OK each is rebuilt from its Kind and Part.Name
		/// with ranks 1, 2, 3 in list order, so the placeholder rank 0 of added entries never
		/// reaches the caller. Returns null on Cancel.
		/// </summary>
		public List<ParticipantInSomething> Execute(List<ParticipantInSomething> items, ObservableCollection<Participant> source)
		{
			if (items != null)
				foreach (var item in items)
					this._items.Add(item);

			this.lstItem.ItemsSource = source;
			this.lstItem.DisplayMemberPath = "Display";

			if (this.ShowDialog() == true)
			{
				List<ParticipantInSomething> newItems = new List<ParticipantInSomething>();
				int rank = 1;
				foreach (var item in this._items)
					newItems.Add(new ParticipantInSomething(rank++, item.Kind, item.Part.Name));
				return newItems;
			}

			return null;
		}

		/// <summary>
		/// A match needs both the same participant by Equals and the same kind. One person may be
		/// listed as both Actor and Director, but not as Actor twice.
		/// </summary>
		private bool WouldDuplicate(Participant participant, ParticipantKind kind)
		{
			bool duplicate = false;
			foreach (var item in this._items)
			{
				if (item.Part.Equals(participant) && item.Kind == kind)
					duplicate = true;
			}

			return duplicate;
		}

		/// <summary>
		/// Returns true after showing the error box, and the caller then abandons the add or
		/// change.
		/// </summary>
		private bool WarnWouldDuplicate(Participant participant, ParticipantKind kind)
		{
			if (this.WouldDuplicate(participant, kind))
			{
				string message = this.L("Duplicate participants of the same 'kind' are not allowed.");
				MessageBox.Show(message, this.L("Unable to Add"), MessageBoxButton.OK, MessageBoxImage.Error);
				return true;
			}
			return false;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance());
			// The column rebinding is skipped when translation is off.
			if (LanguageManager.GetInstance().PerformTranslation)
				this.ListView_ConfigureGridView();
		}

		private void popup_Opened(object sender, RoutedEventArgs e)
		{
			// Changing the kind is offered only when exactly one row is selected, the same rule
			// GetSelectedParticipant applies.
			this.puKind.IsEnabled = this.lvItems.SelectedItems.Count == 1;
			this.puUp.IsEnabled = this.lvItems.SelectedItems.Count > 0;
			this.puDown.IsEnabled = this.lvItems.SelectedItems.Count > 0;
			this.puRemove.IsEnabled = this.lvItems.SelectedItems.Count > 0;
		}

		private ParticipantInSomething GetSelectedParticipant()
		{
			if (this.lvItems == null)
				return null;
			// Returns null when zero rows or several rows are selected.
			if (this.lvItems.SelectedItems == null || this.lvItems.SelectedItems.Count != 1)
				return null;
			return this.lvItems.SelectedItem as ParticipantInSomething;
		}

		private void puKind_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			// Clears every check first, so no mark is left over when there is no single selection.
			this.puKindActor.IsChecked = false;
			this.puKindDirector.IsChecked = false;
			this.puKindProducer.IsChecked = false;
			this.puKindExecProducer.IsChecked = false;
			this.puKindCreator.IsChecked = false;
			this.puKindWriter.IsChecked = false;

			ParticipantInSomething participant = this.GetSelectedParticipant();
			if (participant == null)
				return;

			this.puKindActor.IsChecked = (participant.Kind == ParticipantKind.Actor);
			this.puKindDirector.IsChecked = (participant.Kind == ParticipantKind.Director);
			this.puKindProducer.IsChecked = (participant.Kind == ParticipantKind.Producer);
			this.puKindExecProducer.IsChecked = (participant.Kind == ParticipantKind.ExecutiveProducer);
			this.puKindCreator.IsChecked = (participant.Kind == ParticipantKind.Creator);
			this.puKindWriter.IsChecked = (participant.Kind == ParticipantKind.Writer);
		}

		private void puKind_Click(object sender, RoutedEventArgs e)
		{
			MenuItem item = sender as MenuItem;
			if (item == null)
				return;

			// The kind comes from the clicked item's header text, so that text must be one that
			// ParticipantKindHelper.Parse accepts.
			ParticipantKind kind = ParticipantKindHelper.Parse(item.Header.ToString());

			ParticipantInSomething participant = this.GetSelectedParticipant();

			if (participant == null)
				return;

			if (this.WarnWouldDuplicate(participant.Part, kind))
				return;

			participant.Kind = kind;
			// Raises the change notice by hand so the grid's converted Kind column refreshes.
			participant.TriggerPropertyChanged("Kind");
		}

		private void puUp_Click(object sender, RoutedEventArgs e)
		{
			for (int i = 1; i < this.lvItems.Items.Count; ++i)
				if (this.lvItems.SelectedItems.Contains(this.lvItems.Items[i]))
					this._items.Move(i, i - 1);
		}

		private void puDown_Click(object sender, RoutedEventArgs e)
		{
			for (int i = this.lvItems.Items.Count - 2; i >= 0; --i)
				if (this.lvItems.SelectedItems.Contains(this.lvItems.Items[i]))
					this._items.Move(i, i + 1);
		}

		private void puRemove_Click(object sender, RoutedEventArgs e)
		{
			for (int i = this.lvItems.Items.Count - 1; i >= 0; --i)
				if (this.lvItems.SelectedItems.Contains(this.lvItems.Items[i]))
					this._items.RemoveAt(i);
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			ParticipantKind kind = this.GetKind();
			// The entry at index 0 of lstItem cannot be added, which matches
			// lstItem_SelectionChanged.
			if (this.lstItem.SelectedIndex <= 0)
				return;

			Participant participant = this.lstItem.SelectedItem as Participant;
			if (participant == null)
				return;

			if (this.WarnWouldDuplicate(participant, kind))
				return;

			// Rank 0 is a placeholder, and Execute renumbers every entry on OK.
			this._items.Add(new ParticipantInSomething(0, kind, participant.Name));
		}

		private void btnCreate_Click(object sender, RoutedEventArgs e)
		{
			ParticipantKind kind = this.GetKind();

			// Joins the trimmed parts as last;suffix;first;middle. For example, last "Doe", an
			// empty suffix, first "Jan" and an empty middle give "Doe;;Jan;".
			StringBuilder sb = new StringBuilder();
			sb.Append(this.txtNewNameLast.Text.Trim());
			sb.Append(";");
			sb.Append(this.txtNewNameSuffix.Text.Trim());
			sb.Append(";");
			sb.Append(this.txtNewNameFirst.Text.Trim());
			sb.Append(";");
			sb.Append(this.txtNewNameMiddle.Text.Trim());

			Participant participant = new Participant(sb.ToString());

			// The composed participant is checked by Equals against existing entries, the same way
			// a picked one is.
			if (this.WarnWouldDuplicate(participant, kind))
				return;

			this._items.Add(new ParticipantInSomething(0, kind, participant.Name));
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void lvItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.btnUp.IsEnabled = this.lvItems.SelectedItems.Count > 0;
			this.btnDown.IsEnabled = this.lvItems.SelectedItems.Count > 0;
			this.btnRemove.IsEnabled = this.lvItems.SelectedItems.Count > 0;
		}

		private void lstItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Excludes index 0, the same rule btnAdd_Click applies.
			this.btnAdd.IsEnabled = this.lstItem.SelectedIndex > 0;
		}

		private void txtNewNameLast_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Create needs a non-blank last name, and the other name parts may be empty.
			this.btnCreate.IsEnabled = !String.IsNullOrWhiteSpace(this.txtNewNameLast.Text);
		}

		private void txtNewNameLast_KeyUp(object sender, KeyEventArgs e)
		{
			this.btnCreate.IsEnabled = !String.IsNullOrWhiteSpace(this.txtNewNameLast.Text);
		}
	}
}
