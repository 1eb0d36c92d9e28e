/*
 * Balance view model for credit, passing every argument unchanged to BalanceViewModel.
 */
namespace DesktopClient.Agent.Library.ViewModels;

public class CreditBalanceViewModel : BalanceViewModel
{
	public CreditBalanceViewModel(string name, string balance, string tooltip, bool isBalancePositive) : base(name, balance, tooltip, isBalancePositive)
	{
	}
}
