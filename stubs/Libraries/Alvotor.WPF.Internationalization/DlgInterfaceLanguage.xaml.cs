// Stand-in for the Alvotor.WPF.Internationalization library: the interface language dialog (list, preview, select, new language file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Utilities.Internationalization;
using Microsoft.Win32;

namespace Alvotor.WPF.Internationalization
{
    /// <summary>
    /// Lists the built-in language and the language files of the LanguageManager's folder. Picking
    /// one previews it (OnPreviewSelected first, then it is selected and this dialog shows it); OK
    /// raises OnSelected, Cancel selects the previous language again and, after a preview, raises
    /// OnSelected with it so that the owner translates itself back. The built-in language is the
    /// entry whose File is null; after Cancel it is handed on as null.
    /// </summary>
    public partial class DlgInterfaceLanguage : Window, IInternationalizable
    {
        private List<Type> _windowTypes = new List<Type>();
        private List<string> _additionalKeys = new List<string>();
        private bool _filling;
        private bool _previewed;

        public DlgInterfaceLanguage()
        {
            InitializeComponent();
        }

        #region Internationalization

        public string L(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return "";
            return LanguageManager.GetInstance().Lookup(key);
        }

        public List<string> InternationalizationKeys()
        {
            List<string> keys = this.WhatToTranslateInThisWindow();
            keys.Add("English (built-in)");
            keys.Add("Save New Language File");
            keys.Add("Language Files");
            keys.Add("New Language");
            keys.Add("Unable to Save");
            keys.Add("Unable to Load");
            return keys;
        }

        #endregion

        #region Events

        private readonly object _eventLocker = new object();
        private LanguageSelectedDelegate _onPreviewSelected;
        private LanguageSelectedDelegate _onSelected;

        public delegate void LanguageSelectedDelegate(LanguageFileInformation information);

        /// <summary>Raised before a language is previewed (selected while the dialog is open).</summary>
        public event LanguageSelectedDelegate OnPreviewSelected
        {
            add { lock (_eventLocker) _onPreviewSelected += value; }
            remove { lock (_eventLocker) { if (value == null) _onPreviewSelected = null; else _onPreviewSelected -= value; } }
        }

        /// <summary>Raised once the language is chosen (OK), or restored (Cancel after a preview).</summary>
        public event LanguageSelectedDelegate OnSelected
        {
            add { lock (_eventLocker) _onSelected += value; }
            remove { lock (_eventLocker) { if (value == null) _onSelected = null; else _onSelected -= value; } }
        }

        private void Notify(bool preview, LanguageFileInformation information)
        {
            LanguageSelectedDelegate handler;
            lock (_eventLocker) handler = preview ? _onPreviewSelected : _onSelected;
            if (handler != null) handler(information);
        }

        #endregion

        #region Execute

        /// <summary>
        /// Shows the dialog. The window types (and the additional keys of code that is no window)
        /// give the keys of a new language file.
        /// </summary>
        public bool Execute(List<Type> windowTypes, List<string> additionalKeys)
        {
            if (windowTypes != null) _windowTypes = windowTypes;
            if (additionalKeys != null) _additionalKeys = additionalKeys;
            LanguageManager manager = LanguageManager.GetInstance();
            LanguageFileInformation previous = manager.Selected;
            FillList(previous);

            bool ok = ShowDialog() == true;
            if (!ok)
            {
                if (!_previewed) return false;
                try
                {
                    manager.Select(previous == null ? null : previous.File);
                }
                catch (Exception)
                {
                    // the previous file is gone: back to the built-in language
                    manager.Select(null);
                }
            }
            Notify(false, ok && manager.Selected == null ? (LanguageFileInformation)lstLanguages.Items[0] : manager.Selected);
            return ok;
        }

        // Lists the built-in language, the folder's languages and the selected one, and selects it.
        private void FillList(LanguageFileInformation selected)
        {
            _filling = true;
            List<LanguageFileInformation> languages = LanguageManager.GetInstance().Languages();
            languages.Insert(0, new LanguageFileInformation(null, L("English (built-in)")));
            LanguageFileInformation current = languages.FirstOrDefault(l => SameFile(l, selected));
            if (current == null) languages.Add(current = selected);
            lstLanguages.ItemsSource = languages;
            lstLanguages.SelectedItem = current;
            _filling = false;
        }

        private static bool SameFile(LanguageFileInformation a, LanguageFileInformation b)
        {
            return string.Equals(a == null || a.File == null ? null : a.File.FullName,
                b == null || b.File == null ? null : b.File.FullName, StringComparison.OrdinalIgnoreCase);
        }

        // The keys of this dialog, the additional keys and every given window's keys, once each.
        private List<string> CollectKeys()
        {
            List<string> keys = InternationalizationKeys();
            keys.AddRange(_additionalKeys);
            foreach (Type type in _windowTypes)
            {
                // An open window of the type (such as the owner) is asked as it is; any other is
                // created without being shown, asked and closed.
                Window open = Application.Current == null ? null
                    : Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.GetType() == type && w.IsLoaded);
                Window window = open;
                try
                {
                    if (window == null) window = (Window)Activator.CreateInstance(type, true);
                    IInternationalizable translatable = window as IInternationalizable;
                    keys.AddRange(translatable != null ? translatable.InternationalizationKeys() : window.WhatToTranslateInThisWindow());
                }
                catch (Exception)
                {
                    // a window that cannot be created gives no keys
                }
                if (window != null && window != open)
                {
                    try
                    {
                        window.Close();
                    }
                    catch (Exception)
                    {
                        // its Closed handler expected a window that had been used
                    }
                }
            }
            return keys.Where(k => !string.IsNullOrWhiteSpace(k)).Distinct().ToList();
        }

        #endregion

        #region Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.TranslateWindow(LanguageManager.GetInstance());
            lstLanguages.Focus();
        }

        private void lstLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LanguageFileInformation information = lstLanguages.SelectedItem as LanguageFileInformation;
            if (_filling || information == null) return;
            Notify(true, information);
            _previewed = true;
            try
            {
                LanguageManager.GetInstance().Select(information.File);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, L("Unable to Load"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            this.TranslateWindow(LanguageManager.GetInstance());
        }

        private void btnSaveNew_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = L("Save New Language File");
            dialog.Filter = L("Language Files") + " (*.xml)|*.xml";
            dialog.DefaultExt = ".xml";
            dialog.FileName = L("New Language") + ".xml";
            DirectoryInfo folder = LanguageManager.GetInstance().Folder;
            if (folder != null && Directory.Exists(folder.FullName)) dialog.InitialDirectory = folder.FullName;
            if (dialog.ShowDialog(this) != true) return;
            try
            {
                FileInfo file = new FileInfo(dialog.FileName);
                LanguageFileInformation.Write(file, Path.GetFileNameWithoutExtension(file.Name), CollectKeys());
                FillList(LanguageManager.GetInstance().Selected);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, L("Unable to Save"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        #endregion
    }
}
