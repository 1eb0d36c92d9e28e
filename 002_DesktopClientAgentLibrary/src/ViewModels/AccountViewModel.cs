/*
 * Immutable account row for display: all five values are set once in the constructor and exposed
 * read-only, so a change needs a new instance.
 */
using System;
using DesktopClient.Shared.RestApi.Models.Accounts;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Extensions;

namespace DesktopClient.Agent.Library.ViewModels
{
    public class AccountViewModel : IAccountViewModel
    {
        public string Reference { get; }
        public string Name { get; }
        public string Balance { get; }
        public string Type { get; }
        /// <summary>
        /// The limit flag is supplied by the caller and not computed here.
        /// </summary>
        public bool IsLimitReached { get; }


        public AccountViewModel(string reference, string name, string balance, string type, bool isLimitReached)
        {
            Reference = reference;
            Name = name;
            Balance = balance;
            Type = type;
            IsLimitReached = isLimitReached;
        }

    }
}
