using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using norvinia.Exceptions;
using norvinia.Model;
using norvinia.MSALClient;

namespace norvinia.Services
{
    /// <summary>
    /// The app's calls to its server. A procedure is posted by name with its argument list; a name
    /// starting "service:" is a GET of that server path with the arguments as its query.
    /// </summary>
    public class AppService
    {
        private readonly HttpClient client = new HttpClient();

        public async Task<string> GetResults(string name, string args)
        {
            HttpRequestMessage request;
            if (name.StartsWith("service:"))
            {
                request = new HttpRequestMessage(HttpMethod.Get, $"{AppParams.Server}{name.Substring("service:".Length)}?{args}");
            }
            else
            {
                request = new HttpRequestMessage(HttpMethod.Post, $"{AppParams.Server}exec")
                {
                    Content = new StringContent(JsonConvert.SerializeObject(new { name, args }), Encoding.UTF8, "application/json")
                };
            }
            var response = await SendAsync(request);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<Stream> GetStream(string key)
        {
            var response = await SendAsync(new HttpRequestMessage(HttpMethod.Get, $"{AppParams.Server}files/{key}"));
            return await response.Content.ReadAsStreamAsync();
        }

        /// <summary>
        /// The server e-mails the document at path to the signed-in employee.
        /// </summary>
        public async Task EmailPdf(string path)
        {
            await GetResults("device_EmailPdf", $"N'{path?.Replace("'", "''")}'");
        }

        /// <summary>
        /// The server e-mails the employee's roster of that month to the employee.
        /// </summary>
        public async Task EmailProgram(int year, int month)
        {
            await GetResults("device_EmailProgram", $"{year}, {month}");
        }

        private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await PCAWrapper.Instance.AcquireTokenAsync());
            var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync();
                DBError error = null;
                try { error = JsonConvert.DeserializeObject<DBError>(body); } catch (JsonException) { }
                throw new ServerException(error?.message ?? $"{(int)response.StatusCode} {response.ReasonPhrase}");
            }
            return response;
        }
    }
}
