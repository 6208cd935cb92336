/*
 * Fetches the discounts for one phone id from the REST API, sending the authentication query, and
 * returns the deserialized list.
 */
using System;
using System.Collections.Generic;

namespace WelriVo
{
	public class Discount
	{
		public static async System.Threading.Tasks.Task<List<WelriVo.Model.Discount>> GetDiscounts(int phoneId, double timeout = Constants.DEFAULT_CLIENT_TIMEOUT)
		{
			try
			{
				var authenticationToken = Registration.GetAuthenticationToken();
				if (authenticationToken != null)
				{
					using (var client = RestServiceHelper.CreateHttpClient())
					{
						// The timeout is given in milliseconds.
						client.Timeout = TimeSpan.FromMilliseconds(timeout);
						var uri = RestServiceHelper.CreateApiUri($"v4/Discount/search/phoneId?{authenticationToken.CreateUriQuery()}&phoneId={phoneId}");
						var response = await client.GetAsync(uri);
						if (response.IsSuccessStatusCode)
						{
							var data = await response.Content.ReadAsStringAsync();
							return Newtonsoft.Json.JsonConvert.DeserializeObject<List<WelriVo.Model.Discount>>(data);
						}
					}
				}
			}
			catch
			{
			}

			// Reached when no token exists, the status is not a success or an exception was
			// swallowed above, so null covers every failure.
			return null;
		}
	}
}
