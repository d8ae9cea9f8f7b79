/*
 * Shows a modal settings dialog for the metadata language. Execute copies the language from the
 * core's configuration into the text box and shows the dialog. The language list writes a
 * two-letter code into that box, and OK is enabled only while the box text resolves to a culture.
 * Metadata_Language then gives the caller that culture's two-letter ISO code, or an empty string.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Utilities.Internationalization;
using Alvotor.Utilities.Extensions;
using Alvotor.WPF.Internationalization;
using EltaTo.AMS.VideoImportUtility2.Core;

namespace EltaTo.AMS.VideoImportUtility2.UI.Dialogs
{
    public partial class DlgSettings : IInternationalizable
    {
        public DlgSettings()
        {
            InitializeComponent();
            // CheckOK does nothing until this is cleared, so change events raised while
            // InitializeComponent builds the controls leave the OK button alone.
            Initializing = false;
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
            var keys = this.WhatToTranslateInThisWindow();

            return keys;
        }

        #endregion

        #region Properties

        bool Initializing = true;

        public ImporterCore Core { get; private set; }

        /// <summary>
        /// Resolves the trimmed box text through CultureInfo and keeps only the language part, so
        /// "fr-CA" gives "fr". Empty text maps to the invariant culture, whose empty Name is
        /// rejected here. Any exception, such as for an unknown name, also gives an empty string.
        /// </summary>
        public string Metadata_Language
        {
            get
            {
                try
                {
                    var ci = System.Globalization.CultureInfo.GetCultureInfo(txtMetadata_Language.Text.Trim());
                    if ((ci != null) && (ci.Name != ""))
                        return ci.TwoLetterISOLanguageName;
                }
                catch
                {
                }
                return "";
            }
        }


        #endregion

        #region Execute

        public bool Execute(ImporterCore core)
        {
            // With no core nothing is shown and the result is false.
            if (core == null) 
                return false;

            Core = core;

            // Metadata language
            txtMetadata_Language.Text = Core.Config.MetadataLanguage;

            var result = ShowDialog();
            // ShowDialog returns true only after btnOK_Click sets DialogResult; closing any other
            // way gives false or null, both reported as false.
            return result != null && result.Value;
        }

        void CheckOK()
        {
            if (Initializing)
                return;

            btnOK.IsEnabled = !Metadata_Language.IsNullOrReallyEmpty();
        }

        #endregion
        
        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Translation
            this.TranslateWindow(LanguageManager.GetInstance());

            // With translation turned off the handler returns before moving focus to the text box.
            if (!LanguageManager.GetInstance().PerformTranslation)
                return;

            txtMetadata_Language.Focus();
        }

        // Metadata
        private void txtMetadata_Language_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckOK();
        }
        private void lstMetadata_Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //      1 = english    
            //      2 = french     
            //      3 = german     
            //      4 = italian    
            //      5 = russian    
            //      6 = spanish
            switch (lstMetadata_Language.SelectedIndex)
            {
                //
                // !!! We get the 2-letter iso string, not the 3-letter iso string
                //     because the .NET CultureInfo function we use returns the 2-letter iso string
                //     as the Two letter native language name. This makes it easier for us to use in
                //     other places.
                //
                case  1: txtMetadata_Language.Text = "en"; break;
                case  2: txtMetadata_Language.Text = "fr"; break;
                case  3: txtMetadata_Language.Text = "de"; break;
                case  4: txtMetadata_Language.Text = "it"; break;
                case  5: txtMetadata_Language.Text = "ru"; break;
                case  6: txtMetadata_Language.Text = "es"; break;
            }

            // Entries other than 1 to 6 leave the text unchanged. Resetting to index 0 raises this
            // handler once more, which matches no case, so the list always shows its first entry
            // again and the same language can be picked twice in a row.
            lstMetadata_Language.SelectedIndex = 0;
        }

        // Buttons
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        #endregion
    }
}
