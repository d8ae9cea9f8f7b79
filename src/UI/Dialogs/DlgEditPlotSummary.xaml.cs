/*
 * Shows a modal dialog for entering or editing a plot summary. Execute prefills the text box when
 * given non-empty text, blocks until the window closes and returns true only after OK; the caller
 * then reads the trimmed text through PlotSummary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Utilities.Extensions;
using Alvotor.WPF;
using Alvotor.WPF.Internationalization;
using Alvotor.Utilities.Internationalization;

namespace EltaTo.AMS.VideoImportUtility2.UI.Dialogs
{
  public partial class DlgEditPlotSummary : Window, IInternationalizable
  {

    // ===========================================================================================
    // Construction & initialization
    // ===========================================================================================
    #region Construction & initialization

    public DlgEditPlotSummary()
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

    public string PlotSummary
    { 
      // Leading and trailing whitespace is removed, so a summary of only spaces reads back as an
      // empty string.
      get { return txtPlotSummary.Text.Trim(); }
    }

    #endregion

    // ===========================================================================================
    // Public methods
    // ===========================================================================================
    #region Public methods

    public bool Execute(string plotSummary = "")
    {
      // An empty argument, including the default, leaves the box's current text in place rather
      // than clearing it.
      if (plotSummary.IsNullOrReallyEmpty() == false)
        this.txtPlotSummary.Text = plotSummary;

      // Show the dialog window & get results.
      bool? dialogResult = ShowDialog();

      // A window closed without OK yields false or null, and both return false.
      return dialogResult.HasValue && dialogResult.Value;
    }

    #endregion

    // ===========================================================================================
    // Event handlers
    // ===========================================================================================
    #region Event handlers

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      InternationalizationTool.TranslateWindow(this, LanguageManager.GetInstance());

      // The method returns before focusing when PerformTranslation is false, so the text box is
      // focused only when it is true.
      if (LanguageManager.GetInstance().PerformTranslation == false)
        return;


      this.txtPlotSummary.Focus();
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult closes the window and makes ShowDialog return true; nothing checks
      // the text first, so an empty summary is also accepted.
      this.DialogResult = true;
    }

    #endregion
  }
}
