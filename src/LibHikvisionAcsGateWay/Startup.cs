using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
namespace LibHikvisionAcsGateWay
{
    // The gateway to an access control terminal over its ISAPI: HTTP with JSON bodies, login by HTTP
    // authentication. Each operation has finished its request when it returns, and returns the reply.
    public class Startup
    {
        public async Task<object> CreateInstance(dynamic input)
        {
            var client = new HttpClient(new HttpClientHandler { Credentials = new NetworkCredential(input.account, input.password) });
            client.BaseAddress = new Uri($"http://{input.ip}:{input.port}");
            (await client.GetAsync("/ISAPI/System/deviceInfo")).EnsureSuccessStatusCode();
            return client;
        }

        public object CreateCardItem(dynamic input)
        {
            object start = Field(input, "start");
            return Send(input.instance, HttpMethod.Post, "/ISAPI/AccessControl/CardInfo/Record?format=json", new { CardInfo = new { cardNo = Field(input, "cardno"), employeeNo = Field(input, "employeeno"), name = Field(input, "name"), Valid = new { enable = start != null, beginTime = start, endTime = Field(input, "end") } } });
        }

        public object RemoveCardItem(dynamic input)
        {
            return Send(input.instance, HttpMethod.Put, "/ISAPI/AccessControl/CardInfo/Delete?format=json", new { CardInfoDelCond = new { CardNoList = new[] { new { cardNo = Field(input, "cardno") } } } });
        }

        public object EnrollFace(dynamic input)
        {
            var content = new MultipartFormDataContent();
            content.Add(new StringContent(JsonSerializer.Serialize(new { faceLibType = "blackFD", FDID = "1", FPID = Field(input, "cardno") })), "FaceDataRecord");
            if (Field(input, "buffer") is byte[] buffer)
            {
                content.Add(new ByteArrayContent(buffer, 0, (int)input.facelen), "img", "face.jpg");
            }
            return Send(input.instance, HttpMethod.Post, "/ISAPI/Intelligent/FDLib/FaceDataRecord?format=json", content);
        }

        public object RemoveFace(dynamic input)
        {
            return Send(input.instance, HttpMethod.Put, "/ISAPI/Intelligent/FDLib/FDSearch/Delete?format=json&FDID=1&faceLibType=blackFD", new { FPID = new[] { new { value = Field(input, "cardno") } } });
        }

        public void DisposeInstance(dynamic input)
        {
            input.instance.Dispose();
        }

        // The body is ready content or an object sent as JSON; a refusal throws with the reply.
        private static object Send(HttpClient client, HttpMethod method, string path, object body)
        {
            var request = new HttpRequestMessage(method, path) { Content = body as HttpContent ?? new StringContent(JsonSerializer.Serialize(body), null, "application/json") };
            var response = client.Send(request);
            var reply = response.Content.ReadAsStringAsync().Result;
            return response.IsSuccessStatusCode ? reply : throw new HttpRequestException(reply);
        }

        // Program sets only the fields that were given; a missing one reads as null.
        private static object Field(IDictionary<string, object> input, string name)
        {
            return input.TryGetValue(name, out var value) ? value : null;
        }
    }
}
