using System.Windows;
using System.Windows.Controls;

namespace PurrClick.App;

public partial class ScriptDescriptionDialog : Window
{
    public string Description { get; private set; } = string.Empty;

    public ScriptDescriptionDialog(string description)
    {
        InitializeComponent();
        UiLocalizer.Apply(this);
        DescriptionTextBox.Text = description ?? string.Empty;
        // Puts the caret at the end so typing appends to the existing text.
        DescriptionTextBox.CaretIndex = DescriptionTextBox.Text.Length;
        UpdateCharacterCount();
    }

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        // Description changes only on OK. Closing any other way leaves it empty, not the text
        // passed in.
        Description = DescriptionTextBox.Text;
        DialogResult = true;
    }

    private void DescriptionTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        UpdateCharacterCount();
    }

    private void UpdateCharacterCount()
    {
        // TextChanged can fire during InitializeComponent, before the count TextBlock declared
        // after the TextBox is assigned.
        if (DescriptionTextBox == null || CharacterCountTextBlock == null)
        {
            return;
        }

        // Text.Length counts UTF-16 code units.
        CharacterCountTextBlock.Text = UiLocalizer.Text(
            "ScriptDescriptionCharacterCount",
            DescriptionTextBox.Text.Length,
            4000);
    }
}
