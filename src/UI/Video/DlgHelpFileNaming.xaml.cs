using System.Collections.Generic;
using System.Windows;
using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.WPF.Internationalization;

namespace EltaTo.AMS.VideoImportUtility2.UI.Video
{
    /// <summary>
    /// Explains the file names the import deduces titles, seasons and episodes from. Close (or
    /// Esc) ends the dialog through the button's IsCancel.
    /// </summary>
    public partial class DlgHelpFileNaming : Window, IInternationalizable
    {
        public DlgHelpFileNaming()
        {
            InitializeComponent();
        }

        #region Internationalization

        public string L(string key)
        {
            if (key.IsNullOrReallyEmpty())
            {
                return "";
            }

            return LanguageManager.GetInstance().Lookup(key);
        }

        public List<string> InternationalizationKeys()
        {
            return this.WhatToTranslateInThisWindow();
        }

        #endregion

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Translation
            this.TranslateWindow(LanguageManager.GetInstance());
        }

        #endregion
    }
}
