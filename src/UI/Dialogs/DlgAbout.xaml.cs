using Alvotor.Utilities;
using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Internationalization;
using Alvotor.WPF.Clipboard;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace EltaTo.AMS.VideoImportUtility2.UI.Dialogs
{
    public partial class DlgAbout : Window, IInternationalizable
    {
        #region IInternationalizable
        /// <summary>
        /// Returns an empty string for any key that IsNullOrReallyEmpty rejects, so the language
        /// manager is never asked about one; every other key is passed to the shared
        /// LanguageManager instance.
        /// </summary>
        public string L(string key)
        {
            if (key.IsNullOrReallyEmpty()) return "";
            return LanguageManager.GetInstance().Lookup(key);
        }

        /// <summary>
        /// Starts from the keys the WPF tool finds in this window's own controls, then adds the
        /// keys that only appear as literals in the L calls in this class, so a translator sees
        /// both sets; a new L("...") call needs its key added here.
        /// </summary>
        public List<string> InternationalizationKeys()
        {
            List<string> list = Alvotor.WPF.Internationalization.InternationalizationTool.WhatToTranslateInThisWindow(this);
            // Automatic
            list.Add("Visit Fusion Web Site");
            list.Add("Version");
            // Manual
            list.Add("Attribute");
            list.Add("Value");
            list.Add("System");
            list.Add("OS Version");
            list.Add("Processors");
            list.Add("Process");
            list.Add("CLR Version");
            list.Add("Domain");
            list.Add("Machine");
            list.Add("User");
            list.Add("interactive");
            list.Add("Cmd Line");
            list.Add("Current Directory");
            list.Add("System Directory");
            list.Add("System Page Size");
            list.Add("Working Set");
            list.Add("Assembly");
            list.Add("Version");
            list.Add("Web Browser Error");
            list.Add("Unable to open web browser to {0}");
            list.Add("Unable to open web browser.");
            // Returns
            return list;
        }
        #endregion

        #region Variables
        private AssemblyTool _assemblyTool;
        /// <summary>
        /// Target of the website label; an empty value makes the click do nothing.
        /// </summary>
        private string _url = "http://www.vendor.example";
        #endregion

        #region Constructors
        public DlgAbout()
        {
            InitializeComponent();
            _assemblyTool = new AssemblyTool();
        }
        #endregion

        #region Eventhandlers
        /// <summary>
        /// The window is translated first, and everything after the PerformTranslation check only
        /// runs when that flag is true, so with translation off the labels and lists keep whatever
        /// the XAML gives them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Alvotor.WPF.Internationalization.InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance());
            if (!LanguageManager.GetInstance().PerformTranslation) return;
            // Label
            lblTitle.Content = _assemblyTool.Title;
            lblProduct.Content = _assemblyTool.Product;
            lblVersion.Content = L("Version") + ": " + _assemblyTool.Version;
            lblCopyright.Content = _assemblyTool.Copyright;
            // Description
            reDescription.Text = _assemblyTool.Description;
            // Website
            lblUrl.Content = L("Visit Fusion Web Site");
            // Platform
            string txt = "";
            // Each list is rebuilt from nothing, items and columns alike, so running this handler
            // again does not leave duplicate rows or duplicate column headers.
            lvPlatform.Items.Clear();
            GridView gv = lvPlatform.View as GridView;
            gv.Columns.Clear(); // Remove any column already in
            GridViewColumn column = new GridViewColumn();
            column.Header = L("Attribute");
            column.Width = 150;
            // Each row's Content is a two-element string array, so the indexer paths [0] and [1]
            // bind the first column to the label and the second to the value.
            column.DisplayMemberBinding = new Binding("[0]");
            gv.Columns.Add(column);
            column = new GridViewColumn();
            column.Header = L("Value");
            column.Width = 250;
            column.DisplayMemberBinding = new Binding("[1]");
            gv.Columns.Add(column);
            ListViewItem lvItem = new ListViewItem();
            // The platform name gets the operating system's bitness appended, for example Win32NT
            // (64-bit), while the Process row below reports the bitness of this process, which can
            // be 32-bit on a 64-bit system.
            txt = Environment.OSVersion.Platform.ToString();
            if (Environment.Is64BitOperatingSystem)
                txt += " (64-bit)";
            else
                txt += " (32-bit)";
            lvItem.Content = new string[] { L("System"), txt };
            lvPlatform.Items.Add(lvItem);
            // OSVersion
            lvItem = new ListViewItem();
            lvItem.Content = new string[] { L("OS Version"), Environment.OSVersion.Version.ToString() };
            lvPlatform.Items.Add(lvItem);
            // Processor
            lvItem = new ListViewItem();
            lvItem.Content = new string[] { L("Processors"), Environment.ProcessorCount.ToString() };
            lvPlatform.Items.Add(lvItem);
            // Process
            lvItem = new ListViewItem();
            if (Environment.Is64BitProcess)
                lvItem.Content = new string[] { L("Process"), "64-bit" };
            else
                lvItem.Content = new string[] { L("Process"), "32-bit" };
            lvPlatform.Items.Add(lvItem);
            // Version
            lvItem = new ListViewItem();
            lvItem.Content = new string[] { L("CLR Version"), Environment.Version.ToString() };
            lvPlatform.Items.Add(lvItem);
            // Domain
            lvItem = new ListViewItem();
            lvItem.Content = new string[] { L("Domain"), Environment.UserDomainName };
            lvPlatform.Items.Add(lvItem);
            // Machine
            lvItem = new ListViewItem();
            lvItem.Content = new string[] { L("Machine"), Environment.MachineName };
            lvPlatform.Items.Add(lvItem);
            // User
            lvItem = new ListViewItem();
            txt = Environment.UserName;
            // The interactive suffix is only added when Environment.UserInteractive is true, so a
            // service-style run shows the bare user name.
            if (Environment.UserInteractive)
                txt += " (" + L("interactive") + ")";
            lvItem.Content = new string[] { L("User"), txt };
            lvPlatform.Items.Add(lvItem);
            // Commandline
            lvItem = new ListViewItem();
            lvItem.Content = new string[] { L("Cmd Line"), Environment.CommandLine };
            lvPlatform.Items.Add(lvItem);
            // Current directory
            lvItem = new ListViewItem();
            lvItem.Content = new string[] { L("Current Directory"), Environment.CurrentDirectory };
            lvPlatform.Items.Add(lvItem);
            // System directory
            lvItem = new ListViewItem();
            lvItem.Content = new string[] { L("System Directory"), Environment.SystemDirectory };
            lvPlatform.Items.Add(lvItem);
            // System page size
            lvItem = new ListViewItem();
            lvItem.Content = new string[] { L("System Page Size"), Environment.SystemPageSize.ToString() };
            lvPlatform.Items.Add(lvItem);
            // Working set
            lvItem = new ListViewItem();
            // Environment.WorkingSet is in bytes and is shown unformatted, like the page size
            // above.
            lvItem.Content = new string[] { L("Working Set"), Environment.WorkingSet.ToString() };
            lvPlatform.Items.Add(lvItem);
            // Referenced Assemblies
            lvReferencedAssemblies.Items.Clear();
            gv = lvReferencedAssemblies.View as GridView;
            gv.Columns.Clear(); // Remove any column already in
            column = new GridViewColumn();
            column.Header = L("Assembly");
            column.Width = 300;
            column.DisplayMemberBinding = new Binding("[0]");
            gv.Columns.Add(column);
            column = new GridViewColumn();
            column.Header = L("Version");
            column.Width = 100;
            column.DisplayMemberBinding = new Binding("[1]");
            gv.Columns.Add(column);
            // GetReferencedAssemblies returns the names recorded in the assembly's metadata, which
            // are the versions it was built against, not necessarily the ones loaded at run time.
            List<AssemblyName> referencedAssemblies = new List<AssemblyName>(_assemblyTool.Asm.GetReferencedAssemblies());
            // Sorts by simple name with string.CompareTo, which is culture-sensitive and not
            // ordinal.
            referencedAssemblies.Sort((x, y) => { return x.Name.CompareTo(y.Name); });
            foreach (AssemblyName a in referencedAssemblies)
            {
                lvItem = new ListViewItem();
                lvItem.Content = new string[] { a.Name, a.Version.ToString() };
                lvReferencedAssemblies.Items.Add(lvItem);
            }
            // Used Assemblies
            lvUsedAssemblies.Items.Clear();
            gv = lvUsedAssemblies.View as GridView;
            gv.Columns.Clear(); // Remove any column already in
            column = new GridViewColumn();
            column.Header = L("Assembly");
            column.Width = 300;
            column.DisplayMemberBinding = new Binding("[0]");
            gv.Columns.Add(column);
            column = new GridViewColumn();
            column.Header = L("Version");
            column.Width = 100;
            column.DisplayMemberBinding = new Binding("[1]");
            gv.Columns.Add(column);
            // Lists whatever the AppDomain has loaded at the moment the window loads, so
            // assemblies loaded later are missing until the dialog is opened again.
            List<Assembly> usedAssemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            // GetName is called for both operands on every comparison, and once more per row
            // below.
            usedAssemblies.Sort((x, y) => { return x.GetName().Name.CompareTo(y.GetName().Name); });
            foreach (Assembly u in usedAssemblies)
            {
                AssemblyName n = u.GetName();

                lvItem = new ListViewItem();
                lvItem.Content = new string[] { n.Name, n.Version.ToString() };
                lvUsedAssemblies.Items.Add(lvItem);
            }
        }

        /// <summary>
        /// Closing the window ends a ShowDialog call with no DialogResult set.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void lblUrl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // UseShellExecute is set so the URL is handed to the shell, which opens it with
                // the default browser instead of trying to start it as an executable.
                if (!String.IsNullOrEmpty(_url))
                    Process.Start(new ProcessStartInfo(_url) { UseShellExecute = true });
            }
            catch
            {
                // Any exception from the shell is caught and reported with the URL put into the
                // translated format string.
                MessageBox.Show(string.Format(L("Unable to open web browser to {0}"), _url), L("Web Browser Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Lines end with CR LF, and each section is followed by two blank lines.
            string nl = "\r\n";
            StringBuilder sb = new StringBuilder();
            // The header and the section titles are fixed English text and do not pass through L.
            sb.Append("About Contoso Media application:" + nl);
            // Relies on Window_Loaded having set these labels, because ToString is called on their
            // Content directly.
            sb.Append(lblTitle.Content.ToString() + nl);
            sb.Append(lblProduct.Content.ToString() + nl);
            sb.Append(lblVersion.Content.ToString() + nl);
            sb.Append(nl);
            sb.Append(nl);
            // Platform
            sb.Append("Platform\r\n");
            sb.Append(nl);
            foreach (ListViewItem lvItem in lvPlatform.Items)
            {
                // Rows whose Content is not a string array are skipped.
                string[] str = lvItem.Content as string[];
                if (str != null)
                {
                    // Platform rows are written as label then value, separated by a tab.
                    sb.Append(str[0] + "\t" + str[1] + "\r\n");
                }
            }
            sb.Append(nl);
            sb.Append(nl);
            // Referenced Assemblies
            sb.Append("Referenced Assemblies\r\n");
            sb.Append(nl);
            foreach (ListViewItem lvItem in lvReferencedAssemblies.Items)
            {
                string[] str = lvItem.Content as string[];
                if (str != null)
                {
                    sb.Append(str[1] + "\t" + str[0] + "\r\n");
                }
            }
            sb.Append(nl);
            sb.Append(nl);
            // Used Assemblies
            sb.Append("Used Assemblies\r\n");
            sb.Append(nl);
            foreach (ListViewItem lvItem in lvUsedAssemblies.Items)
            {
                string[] str = lvItem.Content as string[];
                if (str != null)
                {
                    sb.Append(str[1] + "\t" + str[0] + "\r\n");
                }
            }
            sb.Append(nl);
            sb.Append(nl);

            // The finished text is handed to SetClipboardHelper, which puts it on the clipboard
            // when Execute is called.
            var setClp = new SetClipboardHelper(sb.ToString());
            setClp.Execute();
        }

        private void lblMetadataUrl_TheMovieDBorg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the text of the clicked TextBlock as a URL, so the label's own text must be
            // the address; any other sender type or empty text does nothing.
            var tb = sender as TextBlock;
            try
            {
                if ((tb != null) && !String.IsNullOrEmpty(tb.Text))
                    Process.Start(new ProcessStartInfo(tb.Text) { UseShellExecute = true });
            }
            catch
            {
                // Unlike the website handler, this message carries no URL because the text may not
                // be available.
                MessageBox.Show(L("Unable to open web browser."), L("Web Browser Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
