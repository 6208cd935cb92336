/*
 * Wraps the v7 CustomerContact REST endpoints as static async calls that upsert one contact, fetch
 * one or many contacts by kundeId, and map a contact id back to a kundeId. Each method follows the
 * same path: get the registration data, create an HttpClient with the given timeout in
 * milliseconds, add the registration query to the URI, send the request, and deserialize the JSON
 * body with Newtonsoft. A missing token, a non-success status or any exception gives a fallback
 * value instead of an error: null, an empty list or -1.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using WelriVo.Model;
using Newtonsoft.Json;

namespace WelriVo
{
    public class CustomerContact
    {
        /// <summary>
        /// Sends the contact as UTF-8 JSON in a PUT and returns the server's deserialized copy;
        /// callers should treat null as failure, since the empty catch discards the cause.
        /// </summary>
        public static async Task<Model.CustomerContact> UpsertCustomerContact(Model.CustomerContact customerContact, double timeout = 2000)
        {
            try
            {
                var registrationData = Registration.GetAuthenticationToken();
                // Without registration data no request is made, and control falls through to the
                // fallback return.
                if (registrationData != null)
                {
                    using (var client = RestServiceHelper.CreateHttpClient())
                    {
                        // The timeout is in milliseconds, so the default of 2000 gives two
                        // seconds; a request that runs longer throws, and the empty catch turns
                        // that into the fallback result.
                        client.Timeout = TimeSpan.FromMilliseconds(timeout);
                        var uri = RestServiceHelper.CreateApiUri($"v7/CustomerContact?{registrationData.CreateUriQuery()}");
                        var content = new StringContent(JsonConvert.SerializeObject(customerContact), Encoding.UTF8, "application/json");

                        var response = await client.PutAsync(uri, content);
                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert.DeserializeObject<Model.CustomerContact>(await response.Content.ReadAsStringAsync());
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        public static async Task<Model.CustomerContact> GetCustomerContactByKundeId(int kundeId, double timeout = 2000)
        {
            try
            {
                var registrationData = Registration.GetAuthenticationToken();
                if (registrationData != null)
                {
                    using (var client = RestServiceHelper.CreateHttpClient())
                    {
                        client.Timeout = TimeSpan.FromMilliseconds(timeout);
                        var uri = RestServiceHelper.CreateApiUri($"v7/CustomerContact?{registrationData.CreateUriQuery()}&kundeId={kundeId}");

                        var response = await client.GetAsync(uri);
                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert.DeserializeObject<Model.CustomerContact>(await response.Content.ReadAsStringAsync());
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        public static async Task<List<Model.CustomerContact>> GetCustomerContactsByKundeIds(List<int> kundeIds, double timeout = 2000)
        {
            try
            {
                var registrationData = Registration.GetAuthenticationToken();
                if (registrationData != null)
                {
                    using (var client = RestServiceHelper.CreateHttpClient())
                    {
                        client.Timeout = TimeSpan.FromMilliseconds(timeout);                        
                        var query = $"v7/CustomerContact/list?{registrationData.CreateUriQuery()}";                        
                        // Adds one kundeId parameter per id, so ids 3 and 7 give
                        // ...&kundeId=3&kundeId=7; an empty list adds none, and a null list throws
                        // inside the try and ends in an empty list.
                        foreach (var kundeId in kundeIds)
                        {
                            query += $"&kundeId={kundeId}";
                        }
                        var uri = RestServiceHelper.CreateApiUri(query);

                        var response = await client.GetAsync(uri);
                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert.DeserializeObject<List<Model.CustomerContact>>(await response.Content.ReadAsStringAsync());
                        }
                    }
                }
            }
            catch
            {
            }

            // On failure this method returns an empty list rather than null, unlike the
            // single-contact methods.
            return new List<Model.CustomerContact>(0);
        }

        public static async Task<int> GetKundeId(int contactId, double timeout = 2000)
        {
            try
            {
                var registrationData = Registration.GetAuthenticationToken();
                if (registrationData != null)
                {
                    using (var client = RestServiceHelper.CreateHttpClient())
                    {
                        client.Timeout = TimeSpan.FromMilliseconds(timeout);
                        // The contact id is sent as the adressId query parameter of the internal
                        // endpoint, whose response body is read as a bare JSON integer.
                        var uri = RestServiceHelper.CreateApiUri($"v7/CustomerContact/internal?{registrationData.CreateUriQuery()}&adressId={contactId}");

                        var response = await client.GetAsync(uri);
                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert.DeserializeObject<int>(await response.Content.ReadAsStringAsync());
                        }
                    }
                }
            }
            catch
            {
            }

            // -1 means no kundeId was obtained, whatever the cause.
            return -1;
        }
    }
}
