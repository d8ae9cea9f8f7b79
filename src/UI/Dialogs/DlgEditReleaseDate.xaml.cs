/*
 * Collects a release date as three separate numeric boxes for year, month and day, and reports it
 * as a ReleaseDate. A caller pre-fills the boxes through Execute, which shows the window modally
 * and returns true only when OK closed it. The properties then read the boxes again at each
 * access. Key filtering limits what each box accepts while typing, and every text change re-runs
 * CheckOK to enable or disable OK. A month or day of 0 means the part is left unspecified.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using EltaTo.Media.Generic;
using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.WPF;
using Alvotor.WPF.Internationalization;

#endregion Using directives

namespace EltaTo.AMS.VideoImportUtility2.UI.Dialogs
{
    public partial class DlgEditReleaseDate: Window, IInternationalizable
    {
        public DlgEditReleaseDate()
        {
            InitializeComponent();
        }

    #region IInternationalizable

        /// <summary>
        /// Returns an empty string for a null or blank key instead of querying the shared
        /// LanguageManager instance.
        /// </summary>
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
            // Translates the window's texts first; the initial focus on the year box is reached
            // only when PerformTranslation is true.
            InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance());
            if (!LanguageManager.GetInstance().PerformTranslation) return;

            txtYear.Focus();
        } // Window_Loaded()

        public int Year
        {
            // Re-parses the box on every read, passing 0 to ToIntDef; Month and Day below work the
            // same way.
            get { return txtYear.Text.Trim().ToIntDef(0); }
        }

        public int Month
        {
            get { return txtMonth.Text.Trim().ToIntDef(0); }
        }

        public int Day
        {
            get { return txtDay.Text.Trim().ToIntDef(0); }
        }

        public ReleaseDate RelDate
        {
            get
            {
                // Builds a new ReleaseDate from the three parsed parts on each access, so it
                // reflects the boxes at the moment it is read.
                return new ReleaseDate(Year, Month, Day);
            }
        }

        /// <summary>
        /// Each argument is applied only if every part before it was also given, so Execute(2010,
        /// -1, 5) fills only the year and ignores day 5. Negative values leave a box untouched.
        /// </summary>
        public bool Execute(int year = -1, int month = -1, int day = -1)
        {
            if (year >= 0)
            {
                txtYear.Text = year.ToString();
                if (month >= 0)
                {
                    txtMonth.Text = month.ToString();
                    if (day >= 0)
                    {
                        txtDay.Text = day.ToString();
                    }
                }
            }
            // ShowDialog returns a nullable bool; comparing with true makes a closed or cancelled
            // dialog count as false.
            return ShowDialog() == true;
        } // Execute()

        private void CheckOK()
        {
            // Year must be 1900–2999. Month may be 0 or 1–12, and day may be 0 or 1–31; there is
            // no per-month day check. For example, 2015/0/0 and 2015/2/31 both enable OK, while
            // 2015/13/1 or 1899/1/1 do not.
            btnOK.IsEnabled = (Year >= 1900 && Year < 3000) &&
                ((Month == 0) || (Month >= 1 && Month <= 12)) &&
                (((Day != 0) && (Day >= 1 && Day <= 31)) || (Day == 0));
        } // CheckOK()


        private void txtYear_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool ok = false;

            if (KeyUtilities.IsKeyNumber(e.Key))
            {
                ok = true;
                // The length test uses the text before the key is applied, so a fifth digit is
                // blocked even when a selection would be replaced.
                if (((TextBox)sender).Text.Trim().Length >= 4) ok = false; // limit to 4-chars
            }
            // Caret movement, Tab, Enter and deletion keys stay allowed whatever the length; any
            // other key is swallowed below.
            if ((e.Key == Key.Right) || (e.Key == Key.Left) || (e.Key == Key.Tab) || (e.Key == Key.Enter) ||
                (e.Key == Key.Return) || (e.Key == Key.Back) || (e.Key == Key.Delete)) ok = true;

            if (!ok) e.Handled = true;
        } // txtYear_PreviewKeyDown()

        private void txtYear_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckOK();
        } // txtYear_TextChanged()



        private void txtMonth_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool ok = false;

            if (KeyUtilities.IsKeyNumber(e.Key))
            {
                ok = true;
                if (((TextBox)sender).Text.Trim().Length >= 2) ok = false; // limit to 2-chars
            }
            if ((e.Key == Key.Right) || (e.Key == Key.Left) || (e.Key == Key.Tab) || (e.Key == Key.Enter) ||
                (e.Key == Key.Return) || (e.Key == Key.Back) || (e.Key == Key.Delete)) ok = true;

            if (!ok) e.Handled = true;
        } // txtMonth_PreviewKeyDown()

        private void txtMonth_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckOK();
        } // txtMonth_TextChanged()



        private void txtDay_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool ok = false;

            if (KeyUtilities.IsKeyNumber(e.Key))
            {
                ok = true;
                if (((TextBox)sender).Text.Trim().Length >= 2) ok = false; // limit to 2-chars
            }
            if ((e.Key == Key.Right) || (e.Key == Key.Left) || (e.Key == Key.Tab) || (e.Key == Key.Enter) ||
                (e.Key == Key.Return) || (e.Key == Key.Back) || (e.Key == Key.Delete)) ok = true;

            if (!ok) e.Handled = true;
        } // txtDay_PreviewKeyDown()

        private void txtDay_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckOK();
        } // txtDay_TextChanged()


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes Execute return true.
            DialogResult = true;
        } // btnOK_Click()

    #endregion Window
    }
}
