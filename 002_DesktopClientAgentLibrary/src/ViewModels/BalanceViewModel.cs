/*
 * Read-only balance entry holding a name, preformatted balance text, tooltip and a positive flag,
 * all fixed at construction and not checked here.
 */
namespace DesktopClient.Agent.Library.ViewModels
{
    public class BalanceViewModel
    {
        public string Name { get; }
        public string Balance { get; }
        public string Tooltip { get; }
        public bool IsBalancePositive { get; }

        public BalanceViewModel(string name, string balance, string tooltip, bool isBalancePositive)
        {
            Name = name;
            Balance = balance;
            Tooltip = tooltip;
            IsBalancePositive = isBalancePositive;
        }
    }
}
