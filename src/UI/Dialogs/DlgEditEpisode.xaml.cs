/*
 * Shows a modal dialog where the user enters an episode number of up to three digits and chooses
 * whether to increment it. Execute can prefill the text box, always clears the increment box, then
 * blocks until the window closes; the caller then reads Episode and IncrementEpisodeNumber. Key
 * presses are filtered to digits and editing keys, and each text change re-checks the value, so OK
 * is enabled only for values from 1 to 999.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvotor.Utilities.Extensions;
using Alvotor.WPF;
using Alvotor.WPF.Internationalization;
using Alvotor.Utilities.Internationalization;

namespace EltaTo.AMS.VideoImportUtility2.UI.Dialogs
{
  public partial class DlgEditEpisode : Window, IInternationalizable
  {

    // ===========================================================================================
    // Construction & initialization
    // ===========================================================================================
    #region Construction & initialization

    public DlgEditEpisode()
    {
      InitializeComponent();
    }

    #endregion
    
    // ===========================================================================================
    // Internationalization
    // ===========================================================================================
    #region interface IInternationalizable

    public string L(string key)
    {
      // Null or empty keys return an empty string without a lookup.
      if (key.IsNullOrReallyEmpty())
        return "";

      return LanguageManager.GetInstance().Lookup(key);
    }

    // --------------------------------------------------------------
    //  Retrieve all the internationalization keys for this window.
    // --------------------------------------------------------------
    public List<string> InternationalizationKeys()
    {
      return InternationalizationTool.WhatToTranslateInThisWindow(this);
    }

    #endregion

    // ===========================================================================================
    // Accessors
    // ===========================================================================================
    #region Accessors

    public int Episode
    { 
      // The text is trimmed and parsed again on every read; 0 is passed as the fallback, and
      // CheckOK rejects 0.
      get { return txtEpisode.Text.Trim().ToIntDef(0); }
    }

    public bool IncrementEpisodeNumber
    {
      // An unset check state counts as not checked.
      get { return cbxIncrement.IsChecked.GetValueOrDefault(); }
    }

    #endregion

    // ===========================================================================================
    // Public methods
    // ===========================================================================================
    #region Public methods

    public bool Execute(int episode = -1)
    {
      // Zero or negative values, including the default -1, leave the box's current text in place;
      // setting the text raises TextChanged and so CheckOK, so Execute(1000) shows 1000 with OK
      // disabled.
      if (episode > 0)
        txtEpisode.Text = episode.ToString();

      cbxIncrement.IsChecked = false;

      // Show the dialog window & get results.
      bool? dialogResult = ShowDialog();

      // Closing without OK leaves the result false or null, and both return false.
      return dialogResult.HasValue && dialogResult.Value;
    }

    #endregion

    // ===========================================================================================
    // Event handlers
    // ===========================================================================================
    #region Event handlers

    private void CheckOK()
    {
      this.btnOK.IsEnabled = (Episode > 0 && Episode <= 999);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance());

      // The method returns before focusing when PerformTranslation is false, so the text box gets
      // focus only when it is true.
      if (LanguageManager.GetInstance().PerformTranslation == false)
        return;

      this.txtEpisode.Focus();
    }

    private void txtEpisode_TextChanged(object sender, TextChangedEventArgs e)
    {
      CheckOK();
    }

    private void txtEpisode_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      bool ok = false;

      if (e.Key.IsKeyNumber())
      {
        ok = true;

        // Once the trimmed text already has three characters, further digits are blocked, which
        // matches the 999 ceiling in CheckOK.
        if (txtEpisode.Text.Trim().Length >= 3)
          ok = false; //Only allow up to 3 digits.
      }

      // Navigation, confirm and delete keys always pass, so a full box can still be edited or
      // left.
      if (e.Key == Key.Right || e.Key == Key.Left || e.Key == Key.Tab || e.Key == Key.Return ||
          e.Key == Key.Enter || e.Key == Key.Back || e.Key == Key.Delete)
      {
        ok = true;
      }

      // Marking the event handled keeps every key not approved above out of the text box.
      if (!ok)
        e.Handled = true;
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult closes the modal window and makes ShowDialog in Execute return true.
      this.DialogResult = true;
    }

    #endregion
  }
}
