// Stand-in for the AWS Lambda client and the remote functions it invokes (AWSSDK.Lambda is not
// served by any registry here, and no Lambda service can be reached). An invocation is answered with
// the JSON document stored as <LAMBDA_STANDIN_DIR>/<FunctionName>/<id>.json, where id is the value
// in the request payload ({"CompanyId": 5} reads 5.json); with no such document it answers null.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Amazon.Lambda.Model;

namespace Amazon.Lambda
{
    public enum InvocationType
    {
        RequestResponse
    }

    public class AmazonLambdaClient : IDisposable
    {
        public AmazonLambdaClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
        }

        public InvokeResponse Invoke(InvokeRequest request)
        {
            string id;
            using (var payload = JsonDocument.Parse(request.Payload))
            {
                id = payload.RootElement.EnumerateObject().First().Value.ToString();
            }
            var folder = Environment.GetEnvironmentVariable("LAMBDA_STANDIN_DIR") ?? string.Empty;
            var document = Path.Combine(folder, request.FunctionName, id + ".json");
            var json = File.Exists(document) ? File.ReadAllText(document) : "null";
            return new InvokeResponse { Payload = new MemoryStream(Encoding.UTF8.GetBytes(json)) };
        }

        // The stand-in holds no connection, so there is nothing to release.
        public void Dispose()
        {
        }
    }
}

namespace Amazon.Lambda.Model
{
    public class InvokeRequest
    {
        public string FunctionName { get; set; }
        public InvocationType InvocationType { get; set; }
        public string Payload { get; set; }
    }

    public class InvokeResponse
    {
        public MemoryStream Payload { get; set; }
    }
}
