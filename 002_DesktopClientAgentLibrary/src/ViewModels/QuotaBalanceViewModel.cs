/*
 * A balance row that also carries child balance rows, stored as the caller passes them.
 */
using System.Collections.Generic;

namespace DesktopClient.Agent.Library.ViewModels;

public class QuotaBalanceViewModel : BalanceViewModel
{
    public List<BalanceViewModel> SubItems { get; }

    public QuotaBalanceViewModel(string name, string balance, string tooltip, bool isBalancePositive, List<BalanceViewModel> subItems)
        : base(name, balance, tooltip, isBalancePositive)
    {
        SubItems = subItems;
    }
}
