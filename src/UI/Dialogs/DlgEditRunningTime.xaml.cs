/*
 * Asks for a running time as a number of at most three digits. Execute optionally pre-fills the
 * box and shows the window modally, returning true only when OK closed it. RunTime reads the box
 * again at each access. Each text change enables OK only for values 1 to 999, and key filtering
 * keeps input to digits plus editing and navigation keys.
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
    public partial class DlgEditRunningTime: Window, IInternationalizable
    {
        public DlgEditRunningTime()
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
            // The initial focus on the box is reached only when PerformTranslation is true.
            if (!LanguageManager.GetInstance().PerformTranslation) return;

            txtRunTime.Focus();
        } // Window_Loaded()

        private void txtRunTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Enables OK only for 1–999. An empty or unparsable box reads as -1, and 0 also fails,
            // so neither can be confirmed.
            btnOK.IsEnabled = (RunTime > 0) && (RunTime <= 999);
        } // txtRunTime_TextChanged()

        public int RunTime
        {
            // Passes -1 to ToIntDef so that a non-number falls below the valid range checked
            // above.
            get { return txtRunTime.Text.Trim().ToIntDef(-1); }
        }

        public bool Execute(int runTime = -1)
        {
            // Only non-negative values are written into the box. A pre-filled 0 still fails the OK
            // check.
            if (runTime >= 0)
            {
                txtRunTime.Text = runTime.ToString();
            }
            return ShowDialog() == true;
        } // Execute()

        private void txtRunTime_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool ok = false;

            if (KeyUtilities.IsKeyNumber(e.Key))
            {
                ok = true;
                // Three digits match the 999 upper bound; the length is measured before the key is
                // applied.
                if (((TextBox)sender).Text.Trim().Length >= 3) ok = false; // limit to 3-chars
            }
            if ((e.Key == Key.Right) || (e.Key == Key.Left) || (e.Key == Key.Tab) || (e.Key == Key.Enter) ||
                (e.Key == Key.Return) || (e.Key == Key.Back) || (e.Key == Key.Delete)) ok = true;

            if (!ok) e.Handled = true;
        } // txtRunTime_PreviewKeyDown()

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Closes the modal window with a true result, which Execute passes on to the caller.
            DialogResult = true;
        } // btnOK_Click()

    #endregion Window
    }
}
