using System.Windows;

namespace Brireria.UI.Cloud.AIAgent;

/// <summary>
/// Non-modal hint shown when the AI page asks for a newer app version.
/// </summary>
public partial class AiAgentUpgradeTipsWindow : Window
{
    public AiAgentUpgradeTipsWindow(Window owner)
    {
        InitializeComponent();
        Owner = owner;
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
