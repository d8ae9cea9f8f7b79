/*
 * Lets the user choose between a movie and a numbered season, using two option buttons and a
 * numeric box. Execute maps its argument onto that choice and shows the window modally, returning
 * true only when OK closed it. The check, option and text handlers all re-run CheckOK, which
 * enables OK for a movie or for a season from 1 to 99. Season reads the box whatever option is
 * chosen, so callers should test IsMovie first.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.WPF;
using Alvotor.WPF.Internationalization;

#endregion Using directives

namespace EltaTo.AMS.VideoImportUtility2.UI.Dialogs
{
    public partial class DlgEditSeason: Window, IInternationalizable
    {
        public DlgEditSeason()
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
            // The initial focus on the season box is reached only when PerformTranslation is true.
            if (!LanguageManager.GetInstance().PerformTranslation) return;

            txtSeason.Focus();
        } // Window_Loaded()

        public bool IsMovie
        {
            // An unset (null) check state counts as not a movie.
            get { return optMovie.IsChecked.GetValueOrDefault(); }
        }

        public int Season
        {
            get { return txtSeason.Text.Trim().ToIntDef(-1); }
        }

        public bool Execute(int season = -1)
        {
            // 0 selects movie and a positive value selects season. A negative value, the default,
            // leaves both options unchecked and the box empty.
            optMovie.IsChecked = (season == 0);
            optSeason.IsChecked = (season > 0);

            if (season > 0) txtSeason.Text = season.ToString();
            return ShowDialog() == true;
        } // Execute()

        private void CheckOK()
        {
            // A movie always enables OK. Otherwise the box must hold 1–99, and an empty box reads
            // as -1. For example, 5 with no option checked still enables OK.
            btnOK.IsEnabled = IsMovie || (!IsMovie && (Season > 0) && (Season <= 99));
        } // CheckOK()

        private void optSeason_Checked(object sender, RoutedEventArgs e)
        {
            CheckOK();
        } // optSeason_Checked()

        private void optMovie_Checked(object sender, RoutedEventArgs e)
        {
            CheckOK();
        } // optMovie_Checked()

        private void txtSeason_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckOK();
            // Typing a positive number switches the choice to season. This runs after CheckOK,
            // whose result does not depend on which option is set when the number is valid.
            if (Season > 0) optSeason.IsChecked = true;
        } // txtSeason_TextChanged()

        private void txtSeason_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool ok = false;

            if (KeyUtilities.IsKeyNumber(e.Key))
            {
                ok = true;
                // Two digits match the upper bound of 99 in CheckOK.
                if (((TextBox)sender).Text.Trim().Length >= 2) ok = false; // limit to 2-chars
            }
            if ((e.Key == Key.Right) || (e.Key == Key.Left) || (e.Key == Key.Tab) || (e.Key == Key.Enter) ||
                (e.Key == Key.Return) || (e.Key == Key.Back) || (e.Key == Key.Delete)) ok = true;

            if (!ok) e.Handled = true;
        } // txtSeason_PreviewKeyDown()

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Closes the modal window with a true result, which Execute passes on to the caller.
            DialogResult = true;
        } // btnOK_Click()

    #endregion Window
    }
}
