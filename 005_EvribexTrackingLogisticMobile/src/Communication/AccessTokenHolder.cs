using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Model;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile.Communication
{
    /// <summary>
    /// Holds the device's access token and its refresh token; the refresh token is kept in the token realm, and a new
    /// pair is fetched through FacadeService.Refresh when the access token is missing, expired or refused.
    /// </summary>
    public class AccessTokenHolder
    {
        private readonly RealmTokenGate tokenGate;
        private readonly Func<IFacadeService> facade;
        private readonly ILogger<AccessTokenHolder> logger;
        private readonly SemaphoreSlim refreshing = new SemaphoreSlim(1, 1);
        private string accessToken;
        private DateTimeOffset expires = DateTimeOffset.MinValue;

        public AccessTokenHolder(RealmTokenGate tokenGate, Func<IFacadeService> facade, ILogger<AccessTokenHolder> logger)
        {
            this.tokenGate = tokenGate;
            this.facade = facade;
            this.logger = logger;
        }

        private string RefreshToken
        {
            get
            {
                using var realm = tokenGate.GetInstance();
                return realm.Find<RToken>(1)?.RefreshToken;
            }
            set
            {
                using var realm = tokenGate.GetInstance();
                realm.Write(() =>
                {
                    if (value == null) realm.RemoveAll<RToken>();
                    else realm.Add(new RToken { Id = 1, RefreshToken = value }, update: true);
                });
            }
        }

        public bool HasRefreshToken => !string.IsNullOrEmpty(RefreshToken);

        public void Set(string refreshToken, string accessToken, int expiresInSeconds = 0)
        {
            RefreshToken = refreshToken;
            this.accessToken = accessToken;
            expires = expiresInSeconds > 0 ? DateTimeOffset.UtcNow.AddSeconds(expiresInSeconds) : DateTimeOffset.MaxValue;
        }

        public void Clear()
        {
            accessToken = null;
            expires = DateTimeOffset.MinValue;
            RefreshToken = null;
        }

        /// <summary>
        /// The current access token; a new one when forced, or when there is none or it has expired.
        /// </summary>
        public async Task<string> GetAccessToken(bool forceRefresh)
        {
            if (!forceRefresh && accessToken != null && DateTimeOffset.UtcNow < expires) return accessToken;
            var seen = accessToken;
            await refreshing.WaitAsync();
            try
            {
                // Another caller may have refreshed it meanwhile.
                if (accessToken != seen && accessToken != null) return accessToken;
                var refreshToken = RefreshToken;
                if (string.IsNullOrEmpty(refreshToken)) return null;
                var response = await facade().Refresh(refreshToken);
                if (response?.AccessToken == null)
                {
                    logger.LogWarning("AccessTokenHolder:GetAccessToken the server gave no access token");
                    return null;
                }
                Set(response.RefreshToken ?? refreshToken, response.AccessToken, response.ExpiresIn);
                return accessToken;
            }
            finally
            {
                refreshing.Release();
            }
        }
    }
}
