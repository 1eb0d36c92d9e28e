/*
 * Defines an exception for a user name that is missing under single sign-on; the constructor
 * stores the name in UserName and also embeds it in the message.
 */
using System;

namespace DesktopClient.Agent.Library.Exceptions
{
    public class UserNotFoundException : Exception
    {
        /// <summary>
        /// Gets the name of missing user.
        /// </summary>
        public string UserName { get; }

        public UserNotFoundException(string username)
            : base($"User doesn't exist for sso authentication method. | Username={username}")
        {
            UserName = username;
        }
    }
}
