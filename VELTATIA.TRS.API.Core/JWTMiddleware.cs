/*
 * ASP.NET Core middleware that runs on each request. It reads the token from the Authorization
 * header, decrypting it first on the two hub negotiate paths, then validates it and records a
 * session id in HttpContext.Items. When the JWTMiddleware cache holds no entry under the channel
 * key, it sets that entry and subscribes to a Redis channel whose messages evict cached user info.
 * The next middleware is awaited last, whether or not a token was present or valid.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using StackExchange.Redis;
using System.IdentityModel.Tokens.Jwt;
using System.Text;

namespace VELTATIA.TRS.API.Core
{
    public class JWTMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly IConfiguration _configuration;
        private readonly IDistributedCache _distributedCache;
        protected Func<ICacheFactory> GetCacheFactory;
        /// <summary>
        /// Redis channel name, also used as the cache key that records that the subscription was
        /// made.
        /// </summary>
        private string EXPIRED_KEYS_CHANNEL = "__keyevent@0__:set";
        public JWTMiddleware(RequestDelegate next, IConfiguration configuration, IDistributedCache cache, ICacheFactory cacheFactor)
        {
            _next = next;
            _configuration = configuration;
            _distributedCache = cache;
            this.GetCacheFactory = () => cacheFactor;
        }

        public async Task Invoke(HttpContext context)
        {
            // Takes the last space-separated part, so "Bearer abc" gives "abc". A header without a
            // space is used whole, and no header gives null.
            string token = context.Request.Headers["Authorization"].FirstOrDefault()?.Split(" ").Last();

            if (!string.IsNullOrEmpty(token) && (context.Request.Path.StartsWithSegments("/MessageHub/negotiate")
                || context.Request.Path.StartsWithSegments("/NotificationHub/negotiate")))
            {
                // Negotiate requests carry a TripleDES-encrypted token. The decrypted value
                // replaces the header, so code later in the pipeline sees a plain bearer token.
                token = CryptographyProvider.InitializeFactories()
                    .ExecuteCreation(CryptographyAlgorithm.TripleDES, token.ToString(), true)
                    .DecryptValue;
                context.Request.Headers.Remove("Authorization");
                context.Request.Headers.Add("Authorization", "Bearer " + token);
            }

            // An empty token still reaches AttachAccountToContext, where validation throws and the
            // catch leaves Items untouched.
            if (token != null)
            {
                AttachAccountToContext(context, token);
            }

            var cacheManager = this.GetCacheFactory().GetCacheManager("JWTMiddleware", "JWTMiddleware");
            // The cache flag stops a new Redis connection and subscription from being made on
            // every request while the flag entry remains.
            if (cacheManager.GetData(EXPIRED_KEYS_CHANNEL) == null)
            {
                cacheManager.AddOrUpdatePermanently(EXPIRED_KEYS_CHANNEL, "Notification_UserMap");
                RegisterRedisEvent();
            }
            await _next(context);
        }

        private void AttachAccountToContext(HttpContext context, string token)
        {
            try
            {
                var tokenHandler = new JwtSecurityTokenHandler();
                var key = Encoding.UTF8.GetBytes(_configuration["Tokens:Key"]);
                // Only the signing key and lifetime are checked, with zero clock skew, so a token
                // is rejected the moment it expires. Issuer and audience are ignored.
                tokenHandler.ValidateToken(token, new TokenValidationParameters
                {
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = new SymmetricSecurityKey(key),
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ClockSkew = TimeSpan.Zero
                }, out SecurityToken validatedToken);
                var sid = ((JwtSecurityToken)validatedToken).Claims.First(x => x.Type == "SessionId").Value;
                // With the IntegrationMode header, the claim alone counts as a live session.
                // Otherwise the session id must still be present in the distributed cache.
                var checkSID = context.Request.Headers.ContainsKey("IntegrationMode") ? sid : _distributedCache.GetString(sid);

                if (!context.Response.Headers.ContainsKey("response-time"))
                {
                    context.Response.Headers.Add("response-time", DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"));
                }

                // A missing cache entry stores "Expired" rather than leaving the item out. Any
                // exception above leaves SessionId unset.
                context.Items["SessionId"] = string.IsNullOrEmpty(checkSID) ? "Expired" : sid;

            }
            catch { }
        }

        private void RegisterRedisEvent()
        {
            // A missing or unparsable setting leaves result false, so no subscription is made.
            bool.TryParse(_configuration["RedisCache:Enable"], out bool result);
            if (!result)
                return;

            var redis = ConnectionMultiplexer.Connect(_configuration["RedisCache:Configuration"]);
            var subscriber = redis.GetSubscriber();
            subscriber.Subscribe(EXPIRED_KEYS_CHANNEL, delegate (StackExchange.Redis.RedisChannel channel, StackExchange.Redis.RedisValue key)
            {
                string keyName = key.ToString();
                string regionName = "";
                string itemName = "";
                // The key is split at the first double underscore: "u1__t9" gives region "u1" and
                // item "t9". Without one, both stay empty.
                int indexOfSplit = keyName.IndexOf("__");
                if (indexOfSplit != -1)
                {
                    regionName = keyName.Substring(0, indexOfSplit);
                    itemName = keyName.Substring(indexOfSplit + 2);
                }
                // Removes the item and its Viewer_ counterpart from the per-user region, the same
                // region and name scheme ApiLoginService uses for cached users.
                var _userLoginInfo = GetCacheFactory().GetCacheManager(regionName, "User_Info_" + regionName);
                _userLoginInfo.RemoveData(itemName);
                _userLoginInfo.RemoveData("Viewer_" + itemName);
            }, CommandFlags.None);
        }
    }
}
