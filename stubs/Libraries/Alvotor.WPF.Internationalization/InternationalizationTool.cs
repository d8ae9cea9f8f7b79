// Stand-in for the Alvotor.WPF.Internationalization library: collects, translates and restores the texts of a window.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Utilities.Internationalization;

namespace Alvotor.WPF.Internationalization
{
    /// <summary>What TranslateWindow replaced, so that UntranslateWindow can put the originals back.</summary>
    public class DeTranslateInfo
    {
        // element and property -> the original text and the text put in its place
        internal readonly Dictionary<(DependencyObject, DependencyProperty), (string Original, string Translated)> Texts
            = new Dictionary<(DependencyObject, DependencyProperty), (string Original, string Translated)>();
    }

    /// <summary>
    /// Works on the texts set on a window's elements (title; string Content and Header; TextBlock
    /// text; GridView column headers; context menus), walking the logical tree so that a window
    /// that was never shown works too. Bound texts are left alone.
    /// </summary>
    public static class InternationalizationTool
    {
        // The last translation of each window, so that a translated window still yields its original texts.
        private static readonly ConditionalWeakTable<Window, DeTranslateInfo> _lastTranslation = new ConditionalWeakTable<Window, DeTranslateInfo>();

        /// <summary>The window's texts (the untranslated originals), in tree order.</summary>
        public static List<string> WhatToTranslateInThisWindow(this Window window)
        {
            List<string> texts = new List<string>();
            Walk(window, (element, property) => texts.Add(Original(window, element, property)));
            return texts;
        }

        /// <summary>Replaces each text of the window with its translation; the result undoes it.</summary>
        public static DeTranslateInfo TranslateWindow(this Window window, LanguageManager languageManager)
        {
            DeTranslateInfo undo = new DeTranslateInfo();
            if (!languageManager.PerformTranslation) return undo;
            Walk(window, (element, property) =>
            {
                string original = Original(window, element, property);
                string translated = languageManager.Lookup(original);
                if (translated != (string)element.ReadLocalValue(property)) element.SetValue(property, translated);
                undo.Texts[(element, property)] = (original, translated);
            });
            _lastTranslation.AddOrUpdate(window, undo);
            return undo;
        }

        /// <summary>Puts back the original texts; a text that code has changed since is left alone.</summary>
        public static void UntranslateWindow(this Window window, DeTranslateInfo undo)
        {
            if (undo == null) return;
            foreach (KeyValuePair<(DependencyObject, DependencyProperty), (string Original, string Translated)> text in undo.Texts)
            {
                if (text.Key.Item1.ReadLocalValue(text.Key.Item2) as string == text.Value.Translated)
                    text.Key.Item1.SetValue(text.Key.Item2, text.Value.Original);
            }
        }

        // The current text, or its original when it is still what the last translation put there.
        private static string Original(Window window, DependencyObject element, DependencyProperty property)
        {
            string current = (string)element.ReadLocalValue(property);
            DeTranslateInfo last;
            (string Original, string Translated) text;
            if (_lastTranslation.TryGetValue(window, out last) && last.Texts.TryGetValue((element, property), out text) && text.Translated == current)
                return text.Original;
            return current;
        }

        private static void Walk(Window window, Action<DependencyObject, DependencyProperty> found)
        {
            Visit(window, found, new HashSet<DependencyObject>());
        }

        private static void Visit(DependencyObject element, Action<DependencyObject, DependencyProperty> found, HashSet<DependencyObject> seen)
        {
            if (element == null || !seen.Add(element)) return;

            if (element is Window) Check(element, Window.TitleProperty, found);
            if (element is ContentControl) Check(element, ContentControl.ContentProperty, found);
            if (element is HeaderedContentControl) Check(element, HeaderedContentControl.HeaderProperty, found);
            if (element is HeaderedItemsControl) Check(element, HeaderedItemsControl.HeaderProperty, found);
            if (element is TextBlock) Check(element, TextBlock.TextProperty, found);
            if (element is GridViewColumn) Check(element, GridViewColumn.HeaderProperty, found);

            // Neither context menus nor GridView columns are logical children.
            FrameworkElement frameworkElement = element as FrameworkElement;
            if (frameworkElement != null) Visit(frameworkElement.ContextMenu, found, seen);
            ListView listView = element as ListView;
            if (listView != null && listView.View is GridView)
            {
                foreach (GridViewColumn column in ((GridView)listView.View).Columns) Visit(column, found, seen);
            }
            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                Visit(child as DependencyObject, found, seen);
            }
        }

        // A text counts when it is a non-blank string set on the element itself (not bound, styled or inherited).
        private static void Check(DependencyObject element, DependencyProperty property, Action<DependencyObject, DependencyProperty> found)
        {
            string text = element.ReadLocalValue(property) as string;
            if (!string.IsNullOrWhiteSpace(text)) found(element, property);
        }
    }
}
