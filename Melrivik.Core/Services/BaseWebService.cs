using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.Http;
using MvvmCross;
using Newtonsoft.Json;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Core.Services
{
    // Wire format: paths relative to Constants.SERVER_URL; bodies JSON (Newtonsoft defaults: C# names, enums as numbers;
    // logout, deleteAccount and updateUserLastActivity post an empty body); "Authorization: Bearer {AccessToken}" once a
    // token is stored. Every api endpoint answers HTTP 200 with {"Result": int, "Message": "..."} for POST (ResponseMessage)
    // or {"Result": int, "Value": ...} for GET (ResponseModel<T>), Result as its Enums.Result number; 401 when a user
    // is needed and the token is missing or unknown. POST api/account/login (LoginModel) answers 200 with
    // {"access_token", "refresh_token"} or {"error": "<Result name, e.g. NotConfirmed>", "error_description"}.
    // GET api/ping answers 200. Timeouts are in seconds.
    public abstract class BaseWebService
    {
        private const int DEFAULT_TIMEOUT = 15;
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        protected async Task<bool> CheckForServerConnection()
        {
            try
            {
                await Send(HttpMethod.Get, "api/ping", null, 5).ConfigureAwait(false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected async Task<ResponseMessage> Post(string url, string json, int timeout = DEFAULT_TIMEOUT)
        {
            return JsonConvert.DeserializeObject<ResponseMessage>(await Send(HttpMethod.Post, url, json, timeout).ConfigureAwait(false));
        }

        protected async Task<ResponseModel<T>> Get<T>(string url, int timeout = DEFAULT_TIMEOUT)
        {
            return JsonConvert.DeserializeObject<ResponseModel<T>>(await Send(HttpMethod.Get, url, null, timeout).ConfigureAwait(false));
        }

        /// <summary>
        /// Stores both tokens on success; an error name that Result does not know gives Failure.
        /// </summary>
        protected async Task<Result> AuthorizationPost(LoginModel model)
        {
            var response = JsonConvert.DeserializeObject<AuthorizationResponseModel>(await Send(HttpMethod.Post, "api/account/login", JsonConvert.SerializeObject(model), DEFAULT_TIMEOUT).ConfigureAwait(false));
            if (!string.IsNullOrEmpty(response.error) || string.IsNullOrEmpty(response.access_token))
            {
                return Enum.TryParse(response.error, out Result result) ? result : Result.Failure;
            }

            SettingsService.AccessToken = response.access_token;
            SettingsService.RefreshToken = response.refresh_token;
            return Result.Success;
        }

        /// <summary>
        /// The connection check and error pattern of AccountService for the services that only pass calls through.
        /// </summary>
        protected async Task<ResponseModel<T>> TryGet<T>(string url)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return new ResponseModel<T>(Result.NoServerConnection);
                }

                return await Get<T>(url).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>().LogError(ex);
            }

            return new ResponseModel<T>(Result.Failure);
        }

        protected async Task<ResponseMessage> TryPost(string url, object body)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return new ResponseMessage(Result.NoServerConnection);
                }

                return await Post(url, JsonConvert.SerializeObject(body)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>().LogError(ex);
            }

            return new ResponseMessage(Result.Failure);
        }

        private static async Task<string> Send(HttpMethod method, string url, string json, int timeout)
        {
            using (var request = new HttpRequestMessage(method, Constants.SERVER_URL.TrimEnd('/') + "/" + url))
            using (var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(timeout)))
            {
                if (json != null)
                {
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                if (!string.IsNullOrEmpty(SettingsService.AccessToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", SettingsService.AccessToken);
                }

                using (var response = await client.SendAsync(request, cancellation.Token).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
        }
    }
}
