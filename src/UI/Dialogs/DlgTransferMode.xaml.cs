using System.Collections.Generic;
using System.Windows;
using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.WPF.Internationalization;
using EltaTo.AMS.ClientTools.Agent.Video.ImportEx;

namespace EltaTo.AMS.VideoImportUtility2.UI.Dialogs
{
    /// <summary>
    /// Asks whether the files of an import are copied, moved or only indexed where they are.
    /// </summary>
    public partial class DlgTransferMode : Window, IInternationalizable
    {
        public DlgTransferMode()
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

        #region Properties

        /// <summary>The checked mode; Copy unless Move or Index only is checked.</summary>
        public MediaTransferMode Mode
        {
            get
            {
                if (optMove.IsChecked == true)
                    return MediaTransferMode.Move;
                if (optMakeIndex.IsChecked == true)
                    return MediaTransferMode.MakeIndex;
                return MediaTransferMode.Copy;
            }
        }

        #endregion

        #region Execute

        /// <summary>
        /// Shows the dialog with the preferred mode checked. The caller reads Mode after a true
        /// result.
        /// </summary>
        public bool Execute(MediaTransferMode preferred)
        {
            optMove.IsChecked = (preferred == MediaTransferMode.Move);
            optMakeIndex.IsChecked = (preferred == MediaTransferMode.MakeIndex);
            optCopy.IsChecked = (optMove.IsChecked != true) && (optMakeIndex.IsChecked != true);

            return ShowDialog() == true;
        }

        #endregion

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Translation
            this.TranslateWindow(LanguageManager.GetInstance());
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        #endregion
    }
}
