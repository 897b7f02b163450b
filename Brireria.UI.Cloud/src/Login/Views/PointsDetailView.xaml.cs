/*
 * Shows the account's points balance and pages through its ledger, loading the first page when the
 * window opens and further pages from the More button.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Brireria.BLL.Cloud.Login.Models;

namespace Brireria.UI.Cloud.Login.Views;

/// <summary>
/// 积分明细: the balance and the points ledger, 20 lines a page.
/// </summary>
public partial class PointsDetailView : Window
{
    private const int PageSize = 20;

    private readonly ObservableCollection<CreditDetailItem> _items = new();
    private int _total;

    public PointsDetailView()
    {
        InitializeComponent();
        DetailList.ItemsSource = _items;
        Loaded += async (_, _) =>
        {
            // A null balance shows as 0.
            BalanceText.Text = $"{await CloudLoginManager.Instance.GetPointsBalanceAsync(GetGmtOffset()) ?? 0}";
            await LoadNextPageAsync();
        };
    }

    /// <summary>
    /// The local offset in the balance's time-zone form, e.g. "GMT+08:00".
    /// </summary>
    private static string GetGmtOffset()
    {
        var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
        // The TimeSpan hh format drops the sign, so the sign is added by hand: an offset of -5:30
        // gives "GMT-05:30".
        return $"GMT{(offset < TimeSpan.Zero ? "-" : "+")}{offset:hh\\:mm}";
    }

    private async Task LoadNextPageAsync()
    {
        // Disabled during the request so a second click cannot fetch the same offset twice.
        MoreButton.IsEnabled = false;
        if (await CloudLoginManager.Instance.GetPointsDetailAsync(PageSize, _items.Count) is { } page)
        {
            _total = page.total;
            foreach (var item in page.items)
            {
                _items.Add(item);
            }
        }

        // Stays disabled once all items are loaded, and also when nothing has loaded, since _total
        // starts at 0.
        MoreButton.IsEnabled = _items.Count < _total;
    }

    private async void MoreButton_OnClick(object sender, RoutedEventArgs e)
    {
        await LoadNextPageAsync();
    }
}
