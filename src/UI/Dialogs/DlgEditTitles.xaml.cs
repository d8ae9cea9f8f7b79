/*
 * Edits a display title, a sort title and an optional cut name, each read back trimmed. Execute
 * fills any non-blank values passed in and can hide the cut-name field. It then shows the window
 * modally and returns true only when OK closed it. OK is enabled only while both display and sort
 * titles are non-blank. The sort title is generated from the display title through TitlingTool
 * when the display box loses focus and the sort box is still empty.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.WPF.Internationalization;

#endregion Using directives

namespace EltaTo.AMS.VideoImportUtility2.UI.Dialogs
{
    public partial class DlgEditTitles: Window, IInternationalizable
    {
        public DlgEditTitles()
        {
            InitializeComponent();
        }

    #region IInternationalizable

        public string L(string key)
        {
            if (key.IsNullOrReallyEmpty()) return "";

            return LanguageManager.GetInstance().Lookup(key);
        }

        public List<string> InternationalizationKeys()
        {
            return InternationalizationTool.WhatToTranslateInThisWindow(this);
        }

    #endregion IInternationalizable

    // ------------------------------------------------------------------------

    #region Window

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance());
            // The initial focus on the display-title box is reached only when PerformTranslation
            // is true.
            if (!LanguageManager.GetInstance().PerformTranslation) return;

            txtTitleDisplay.Focus();
        } // Window_Loaded()

        public string TitleDisplay
        {
            get { return txtTitleDisplay.Text.Trim(); }
        }

        public string TitleSort
        {
            get { return txtTitleSort.Text.Trim(); }
        }

        public string TitleCutName
        {
            get { return txtTitleCutName.Text.Trim(); }
        }

        public bool Execute(bool includeCutName, string titleDisplay = "", string titleSort = "", string titleCutName = "")
        {
            // Blank arguments leave the boxes as they are, so the default empty strings change
            // nothing.
            if (!titleDisplay.IsNullOrReallyEmpty()) txtTitleDisplay.Text = titleDisplay;
            if (!titleSort.IsNullOrReallyEmpty()) txtTitleSort.Text = titleSort;
            if (!titleCutName.IsNullOrReallyEmpty()) txtTitleCutName.Text = titleCutName;

            // Hidden keeps the space of the label and box in the layout. TitleCutName can still be
            // read, and it is never needed to enable OK.
            if (!includeCutName)
            {
                lblTitleCutName.Visibility = Visibility.Hidden;
                txtTitleCutName.Visibility = Visibility.Hidden;
            }
            return ShowDialog() == true;
        } // Execute()

        private void txtTitleDisplay_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The cut name plays no part here; only display and sort titles are required.
            btnOK.IsEnabled = !TitleDisplay.IsNullOrReallyEmpty() && !TitleSort.IsNullOrReallyEmpty();
        } // txtTitleDisplay_TextChanged()

        private void txtTitleDisplay_LostFocus(object sender, RoutedEventArgs e)
        {
            // when focus is lost, auto-generate a title sorting if none is provided
            if (!TitleDisplay.IsNullOrReallyEmpty() && TitleSort.IsNullOrReallyEmpty())
            {
                // Runs only when the sort box is blank, so a sort title typed by the user or
                // passed in is never overwritten.
                txtTitleSort.Text = TitlingTool.StrU_ForSortingPurposes(TitleDisplay);
            }
        } // txtTitleDisplay_LostFocus()

        private void txtTitleSort_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Repeats the display-title check so that editing either box updates the OK state.
            btnOK.IsEnabled = !TitleDisplay.IsNullOrReallyEmpty() && !TitleSort.IsNullOrReallyEmpty();
        } // txtTitleSort_TextChanged()

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Closes the modal window with a true result, which Execute passes on to the caller.
            DialogResult = true;
        } // btnOK_Click()

    #endregion Window
    }
}
