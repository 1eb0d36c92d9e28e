using System;
using DesktopClient.Shared.Providers;

namespace DesktopClient.Agent.Library.Providers;

public class UsernameProvider
{
    public string UserName { get; }

    public UsernameProvider(IUsernameFormatter usernameFormatter)
    {
        // Preferred constructor. The username is formatted once and is fixed for the lifetime of
        // the instance.
        UserName = usernameFormatter.FormatUsername(Environment.UserName);
    }

    // The parameterless constructor is intentional so that Autofac can deal with it and fallback to this one.
    public UsernameProvider()
    {
        UserName = Environment.UserName;
    }
}
