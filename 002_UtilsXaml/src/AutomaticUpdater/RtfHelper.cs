/*
 * Moves RTF text into and out of rich text controls. Whenever the attached Text property changes,
 * its string is loaded as RTF into a WPF RichTextBox, replacing the whole document. ToPlainText
 * removes RTF formatting by running the string through a Windows Forms RichTextBox.
 */
using System.Windows;
using System.Windows.Controls;

using System.IO;
using System.Text;
using Utils.Common;
using Utils.Common.Logging;
using DataFormats = System.Windows.DataFormats;
using RichTextBox = System.Windows.Controls.RichTextBox;

namespace Utils.Xaml.AutomaticUpdater;

public static class RtfHelper
{
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.RegisterAttached("Text", typeof(string), typeof(RtfHelper),
            new FrameworkPropertyMetadata(OnTextChangedCallback));

    /// <summary>
    /// Attaching Text to anything other than a WPF RichTextBox makes the cast throw
    /// InvalidCastException.
    /// </summary>
    private static void OnTextChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        var rtb = (RichTextBox)sender;
        var newValue = (string)e.NewValue;

        // Text that passes the IsNullOrWhiteSpace check is encoded as UTF-8 bytes and loaded as
        // RTF; otherwise every block of the document is removed.
        if (!newValue.IsNullOrWhiteSpace())
            using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(newValue)))
            {
                memoryStream.Position = 0;
                // Selecting everything first makes the load replace the whole document instead of
                // inserting at the caret.
                rtb.SelectAll();
                rtb.Selection.Load(memoryStream, DataFormats.Rtf);
            }
        else
            rtb.Document.Blocks.Clear();
    }

    public static void SetText(DependencyObject element, string value)
    {
        element.SetValue(TextProperty, value);
    }

    public static string GetText(DependencyObject element)
    {
        return (string)element.GetValue(TextProperty);
    }

    public static string ToPlainText(string value)
    {
        if (value == null) return null;
        // Strings without the substring "rtf" (case-sensitive, anywhere in the text) are returned
        // unchanged, for example "Fixed crash".
        if (!value.Contains("rtf")) return value;

        try
        {
            using var rtb = new System.Windows.Forms.RichTextBox();
            rtb.Rtf = value;
            return rtb.Text;
        }
        catch (Exception ex)
        {
            // If the Windows Forms control rejects the text, the error is logged and the original
            // string is returned as given.
            LoggerHelper.LogError("Updater", "Parse RTF data error.", ex);
            return value;
        }
    }
}
