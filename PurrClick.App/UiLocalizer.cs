using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PurrClick.Core;

namespace PurrClick.App;

/// <summary>
/// Static facade over one catalogue loaded lazily from the embedded resource; every public member
/// calls EnsureInitialized first, so callers need not call Initialize themselves.
/// </summary>
public static class UiLocalizer
{
    private const string LocalizationResourceName = "PurrClick.Localization.xml";

    public static readonly DependencyProperty KeyProperty =
        DependencyProperty.RegisterAttached(
            "Key",
            typeof(string),
            typeof(UiLocalizer),
            new PropertyMetadata(null));

    public static readonly DependencyProperty ToolTipKeyProperty =
        DependencyProperty.RegisterAttached(
            "ToolTipKey",
            typeof(string),
            typeof(UiLocalizer),
            new PropertyMetadata(null));

    private static XmlLocalizationCatalog? catalog;

    public static string CurrentLanguageCode { get; private set; } = "en-US";

    public static ReadOnlyCollection<LocalizationLanguage> Languages
    {
        get
        {
            EnsureInitialized();
            return catalog!.Languages;
        }
    }

    public static void Initialize()
    {
        if (catalog is not null)
        {
            return;
        }

        // A missing embedded resource fails loudly here instead of leaving the catalogue null, so
        // later catalog! dereferences never hit null.
        using var stream = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream(LocalizationResourceName)
            ?? throw new InvalidDataException("Localization resource is missing.");

        catalog = XmlLocalizationCatalog.Load(stream);
        // Loading resets the current language to the catalogue default, so a code set before first
        // load would be lost; that cannot happen because SetLanguage initializes first.
        CurrentLanguageCode = catalog.DefaultLanguageCode;
    }

    /// <summary>
    /// Stores the normalized code, so Text always looks up with a code the catalogue knows.
    /// </summary>
    public static void SetLanguage(string? languageCode)
    {
        EnsureInitialized();
        CurrentLanguageCode = catalog!.NormalizeLanguageCode(languageCode);
    }

    public static string NormalizeLanguageCode(string? languageCode)
    {
        EnsureInitialized();
        return catalog!.NormalizeLanguageCode(languageCode);
    }

    public static string Text(string key, params object[] arguments)
    {
        EnsureInitialized();
        return catalog!.GetText(CurrentLanguageCode, key, arguments);
    }

    public static string TextForLanguage(
        string? languageCode,
        string key,
        params object[] arguments)
    {
        EnsureInitialized();
        return catalog!.GetText(languageCode, key, arguments);
    }

    public static ReadOnlyCollection<LocalizedRelease> ReleaseHistoryForLanguage(
        string? languageCode)
    {
        EnsureInitialized();
        return catalog!.GetReleaseHistory(languageCode);
    }

    /// <summary>
    /// Exceptions may carry a catalogue key as their message; only known keys are translated, any
    /// other message is shown as it stands.
    /// </summary>
    public static string ErrorText(Exception exception)
    {
        EnsureInitialized();
        return catalog!.ContainsKey(exception.Message)
            ? Text(exception.Message)
            : exception.Message;
    }

    public static bool IsKnownKey(string key)
    {
        EnsureInitialized();
        return catalog!.ContainsKey(key);
    }

    /// <summary>
    /// The visited set is shared across the whole walk because the visual and logical trees
    /// overlap, so each element is translated once.
    /// </summary>
    public static void Apply(Window window)
    {
        EnsureInitialized();
        ApplyTree(window, new HashSet<DependencyObject>());
    }

    public static string? GetKey(DependencyObject element)
    {
        return (string?)element.GetValue(KeyProperty);
    }

    public static void SetKey(DependencyObject element, string? value)
    {
        element.SetValue(KeyProperty, value);
    }

    public static string? GetToolTipKey(DependencyObject element)
    {
        return (string?)element.GetValue(ToolTipKeyProperty);
    }

    public static void SetToolTipKey(DependencyObject element, string? value)
    {
        element.SetValue(ToolTipKeyProperty, value);
    }

    private static void EnsureInitialized()
    {
        if (catalog is null)
        {
            Initialize();
        }
    }

    /// <summary>
    /// Order matters: Window and HeaderedContentControl are both ContentControls, so they must be
    /// tested first or their Content would be overwritten instead of Title or Header.
    /// </summary>
    private static void ApplyElement(DependencyObject element)
    {
        var key = GetKey(element);
        // Blank or whitespace keys leave the element's existing text untouched.
        if (!string.IsNullOrWhiteSpace(key))
        {
            var text = Text(key);
            switch (element)
            {
                case Window window:
                    window.Title = text;
                    break;
                case TextBlock textBlock:
                    textBlock.Text = text;
                    break;
                case HeaderedContentControl headeredControl:
                    headeredControl.Header = text;
                    break;
                case ContentControl contentControl:
                    contentControl.Content = text;
                    break;
            }
        }

        var toolTipKey = GetToolTipKey(element);
        if (!string.IsNullOrWhiteSpace(toolTipKey) &&
            element is FrameworkElement frameworkElement)
        {
            frameworkElement.ToolTip = Text(toolTipKey);
        }
    }

    private static void ApplyTree(
        DependencyObject parent,
        ISet<DependencyObject> visited)
    {
        // Add returns false for an element already reached through the other tree, which stops
        // both duplicate work and endless recursion.
        if (!visited.Add(parent))
        {
            return;
        }

        ApplyElement(parent);

        // Visual children cover template parts; logical children cover content not yet in the
        // visual tree, such as items in collapsed or unloaded panels.
        if (parent is Visual)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var index = 0; index < childCount; index++)
            {
                ApplyTree(VisualTreeHelper.GetChild(parent, index), visited);
            }
        }

        foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
        {
            ApplyTree(child, visited);
        }
    }
}
