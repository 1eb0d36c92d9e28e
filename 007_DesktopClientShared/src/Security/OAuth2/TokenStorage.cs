/*
 * Secure storage section holding, per host compared without regard to case, the OAuth2 token of
 * each token type, with a new empty dictionary given to the base. It also defines the exception
 * raised when a user token is needed but none exists.
 */
using System;
using System.Collections.Generic;
using DesktopClient.Shared.RestApi.Models.Authentication;
using Microsoft.Extensions.Logging;
using Sellerex.Storage;

namespace DesktopClient.Shared.Security.OAuth2
{
    /// <inheritdoc />
    internal class TokenStorage : ScopedSecureStorage<CaseInsensitiveDictionary<Dictionary<TokenType,OAuth2Token>>>, ITokenStorage
    {
        /// <inheritdoc />
        public TokenStorage(ILogger<TokenStorage> logger, SecureJsonStorage secureStorage, string sectionName)
            : base(logger, secureStorage, sectionName, new())
        {}
    }

    public class UserTokenNotFoundException : Exception
    {
        public UserTokenNotFoundException() : this("User token not found.")
        {
        }

        public UserTokenNotFoundException(string message) : base(message)
        {
        }
    }
}
