// Stand-in for Skywave.Net.WebApiClient (the maker's library): calls the game's web API with JSON over HTTP POST.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Skywave.Threading.Tasks;

namespace Skywave.Net
{
    public class WebApiClient
    {
        private static readonly HttpClient _Http = new HttpClient();
        private readonly string _BaseUrl;
        private readonly Func<object, string> _Serialize;
        private readonly Func<string, Type, object> _Deserialize;

        public WebApiClient(string baseUrl, Func<object, string> serialize, Func<string, Type, object> deserialize)
        {
            _BaseUrl = baseUrl; _Serialize = serialize; _Deserialize = deserialize;
        }

        /// <summary>POSTs the JSON of <paramref name="arg"/> to <c>{baseUrl}api/{apiName}</c> on a worker
        /// thread; the response body is read back as <typeparamref name="TRet"/>. A non-success status fails.</summary>
        public TaskRunResult<TRet> InvokeApi<TRet, TArg>(string apiName, TArg arg)
        {
            return new TaskRunResult<TRet>(Task.Run(async () =>
            {
                var content = new StringContent(_Serialize(arg), Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = await _Http.PostAsync(_BaseUrl + "api/" + apiName, content))
                {
                    response.EnsureSuccessStatusCode();
                    return (TRet)_Deserialize(await response.Content.ReadAsStringAsync(), typeof(TRet));
                }
            }));
        }
    }
}
