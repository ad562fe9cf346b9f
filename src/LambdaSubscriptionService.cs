/*
 * Calls AWS Lambda functions synchronously to get subscriptions, company profiles and user
 * profiles. Each method reads credentials and a function name from app settings and creates a
 * client for the APSoutheast1 region. It then sends a one-field JSON payload and waits for the
 * reply with RequestResponse. The client and stream reader are disposed when the method ends.
 * GetSubscription uses a different credential pair from the two profile methods.
 */
using System.Collections.Generic;
using System.IO;
using Amazon;
using Amazon.Lambda;
using Amazon.Lambda.Model;
using Newtonsoft.Json;
using Dallanix.Subscription;
using Core.Util;

namespace Dallanix
{
    public class LambdaSubscriptionService
    {
        /// <summary>
        /// Returns the ProductSubscriptions member of the CompanySubscription in the reply. If the
        /// payload is JSON null, result is null and reading its ProductSubscriptions throws.
        /// </summary>
        public List<ProductSubscription> GetSubscription(long companyId)
        {
            string awsAccessKeyId = ConfigurationManager.GetAppSetting("AwsAccessKeyId");
            string awsSecretAccessKey = ConfigurationManager.GetAppSetting("AwsSecretAccessKey");
            using AmazonLambdaClient client = new AmazonLambdaClient(awsAccessKeyId, awsSecretAccessKey, RegionEndpoint.APSoutheast1);

            var request = new
            {
                CompanyId = companyId
            };

            // For company 42 the payload is {"CompanyId":42}.
            string serializedRequest = JsonConvert.SerializeObject(request);

            InvokeRequest invokeRequest = new InvokeRequest
            {
                FunctionName = ConfigurationManager.GetAppSetting("GetSubscriptionFunctionName"),
                InvocationType = InvocationType.RequestResponse,
                Payload = serializedRequest
            };

            InvokeResponse invokeResponse = client.Invoke(invokeRequest);


            using StreamReader streamReader = new StreamReader(invokeResponse.Payload);


            JsonReader jsonReader = new JsonTextReader(streamReader);

            object jsonObj = new JsonSerializer().Deserialize(jsonReader);

            // The payload is parsed into a generic JSON object, written back to text and then read
            // into the target type. The outcome matches reading the text into that type directly.
            var jsonString = JsonConvert.SerializeObject(jsonObj);

            CompanySubscription result = JsonConvert.DeserializeObject<CompanySubscription>(jsonString);

            return result.ProductSubscriptions;
        }

        /// <summary>
        /// CompanyService.SetCompany uses this for advanced companies, so the returned profile
        /// replaces anything built locally.
        /// </summary>
        public CompanyProfile GenerateCompanyProfile(long companyId)
        {
            string awsAccessKeyId = ConfigurationManager.GetAppSetting("AwsAccessKeyIdSetProfileRedisProd");
            string awsSecretAccessKey = ConfigurationManager.GetAppSetting("AwsSecretAccessKeySetProfileRedisProd");
            using AmazonLambdaClient client = new AmazonLambdaClient(awsAccessKeyId, awsSecretAccessKey, RegionEndpoint.APSoutheast1);

            var request = new
            {
                CompanyId = companyId
            };

            string serializedRequest = JsonConvert.SerializeObject(request);

            InvokeRequest invokeRequest = new InvokeRequest
            {
                FunctionName = ConfigurationManager.GetAppSetting("SetCompanyProfileFunctionName"),
                InvocationType = InvocationType.RequestResponse,
                Payload = serializedRequest
            };

            InvokeResponse invokeResponse = client.Invoke(invokeRequest);

            using StreamReader streamReader = new StreamReader(invokeResponse.Payload);

            JsonReader jsonReader = new JsonTextReader(streamReader);

            object jsonObj = new JsonSerializer().Deserialize(jsonReader);

            var jsonString = JsonConvert.SerializeObject(jsonObj);

            CompanyProfile result = JsonConvert.DeserializeObject<CompanyProfile>(jsonString);

            return result;
        }

        /// <summary>
        /// Same pattern as the other calls, but the payload carries UserId and the reply is read as
        /// a UserProfile.
        /// </summary>
        public UserProfile GenerateUserProfile(long userId)
        {
            string awsAccessKeyId = ConfigurationManager.GetAppSetting("AwsAccessKeyIdSetProfileRedisProd");
            string awsSecretAccessKey = ConfigurationManager.GetAppSetting("AwsSecretAccessKeySetProfileRedisProd");
            using AmazonLambdaClient client = new AmazonLambdaClient(awsAccessKeyId, awsSecretAccessKey, RegionEndpoint.APSoutheast1);

            var request = new
            {
                UserId = userId
            };

            string serializedRequest = JsonConvert.SerializeObject(request);

            InvokeRequest invokeRequest = new InvokeRequest
            {
                FunctionName = ConfigurationManager.GetAppSetting("SetUserProfileFunctionName"),
                InvocationType = InvocationType.RequestResponse,
                Payload = serializedRequest
            };

            InvokeResponse invokeResponse = client.Invoke(invokeRequest);

            using StreamReader streamReader = new StreamReader(invokeResponse.Payload);

            JsonReader jsonReader = new JsonTextReader(streamReader);

            object jsonObj = new JsonSerializer().Deserialize(jsonReader);

            var jsonString = JsonConvert.SerializeObject(jsonObj);

            UserProfile result = JsonConvert.DeserializeObject<UserProfile>(jsonString);

            return result;
        }
    }
}
