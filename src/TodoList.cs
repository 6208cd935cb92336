using System;
using System.Collections.Generic;
using WelriVo.Model;

namespace WelriVo
{
	public class TodoList
	{
		public static async System.Threading.Tasks.Task<List<TodoItem>> GetTodoList(double timeout = Constants.DEFAULT_CLIENT_TIMEOUT)
		{
			try
			{
				var authenticationToken = Registration.GetAuthenticationToken();
				if (authenticationToken != null)
				{

					using (var client = RestServiceHelper.CreateHttpClient())
					{
						client.Timeout = TimeSpan.FromMilliseconds(timeout);

						// isDone=false limits the result to open items; any failure returns null
						// below.
						var uri = RestServiceHelper.CreateApiUri("v5/TodoList?" + authenticationToken.CreateUriQuery() + "&isDone=false");
						var response = await client.GetAsync(uri);
						if (response.IsSuccessStatusCode)
						{
							var data = await response.Content.ReadAsStringAsync();
							return Newtonsoft.Json.JsonConvert.DeserializeObject<List<TodoItem>>(data);
						}
					}
				}
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// The default timeout here is 2000 ms rather than the shared constant.
		/// </summary>
		public static async System.Threading.Tasks.Task<bool> SetTodoItemToDone(int id, double timeout = 2000)
		{
			try
			{
				var authenticationToken = Registration.GetAuthenticationToken();
				if (authenticationToken != null)
				{
					using (var client = RestServiceHelper.CreateHttpClient())
					{
						client.Timeout = TimeSpan.FromMilliseconds(timeout);

						var uri = RestServiceHelper.CreateApiUri($"v5/TodoList?{authenticationToken.CreateUriQuery()}&id={id}");
						// Sends a PUT with no body; the item id travels in the query.
						var response = await client.PutAsync(uri, null);
						if (response.IsSuccessStatusCode)
						{
							return true;
						}
					}
				}
			}
			catch
			{
			}
			// False covers a missing token, a non-success status and any exception.
			return false;

		}
	}
}
