/*
 * Sends one form-encoded HTTP request built from the Paramters dictionary and turns the JSON reply
 * into TResult. Start runs it on a background thread and StartAsync runs it on the thread pool,
 * and both go through RunStart. RunStart resolves the URL, adds the current user's access token
 * when IsAuthor is set, and puts the encoded parameters in the query for GET or in the body
 * otherwise. It raises Complated when Code is 0, and raises Errored for other codes, non-HTTP
 * responses or exceptions, on the worker thread.
 */
using Newtonsoft.Json;
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services.Ex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Q.MainExecute.Services.WebAPI
{
	public class HttpWebAPI_Base<TResult>
		: IWebAPI_Base<TResult> where TResult : IResultModelBase
	{
		/// <summary>
		/// Subclasses expose their fields as properties over this dictionary, and entries with null
		/// or empty values are left out when sent.
		/// </summary>
		public Dictionary<string, string> Paramters { get; set; } = new Dictionary<string, string>();
		public HttpMethod Method { get; set; }
		public string RUrl { get; set; }
		public string Url { get; set; }
		public TResult Result { get; set; }
		public string ResultText { get; set; }

		/// <summary>
		/// 是否需要登录状态
		/// </summary>
		protected bool IsAuthor = true;

		public event EventHandler<TEventArgs<TResult>> Complated;
		public event EventHandler<TEventArgs<string>> Errored;
		/// <summary>
		/// Returns at once, so the outcome is only available through Complated, Errored or the
		/// Result property afterwards.
		/// </summary>
		public virtual void Start()
		{
			new Thread(StartThd)
			{
				IsBackground = true
			}.Start();
		}

		/// <summary>
		/// Yields Result even when the server returns a nonzero Code, and yields default only after
		/// an exception or a non-HTTP response.
		/// </summary>
		public async Task<TResult> StartAsync()
		{
			return await Task.Run(() => RunStart());
		}

		private void StartThd()
		{
			RunStart();
		}

		protected TResult RunStart()
		{
			string url = string.Empty;
			// A set Url is used as is; otherwise RUrl is appended to the host with a slash
			// inserted when missing, so "login" becomes Host + "/login".
			if (this.Url != null)
			{
				url = this.Url;
			}
			else
			{
				url = ConstWebSocket.Host;
				if (RUrl[0] != '/')
				{
					url += "/";
				}
				url += RUrl;
			}
			string methodName = "";
			byte[] body = null;
			if (this.IsAuthor)
			{
				// Writes into Paramters itself, so the token stays in the dictionary for later
				// calls on the same instance.
				this.Paramters["access_token"] = MemCache.CurrentUser.AccessToken;
			}
			switch (Method)
			{
				case HttpMethod.POST:
					methodName = "POST";
					body = Encoding.UTF8.GetBytes(this.FillParamters());
					break;
				case HttpMethod.GET:
					methodName = "GET";
					// A fresh 32-hex-digit GUID comes first in the query so each URL differs; with
					// no parameters the URL ends in "&".
					url = $"{url}?{Guid.NewGuid().ToString("N")}&{this.FillParamters()}";
					break;
				case HttpMethod.PUT:
					methodName = "PUT";
					body = Encoding.UTF8.GetBytes(this.FillParamters());
					break;
				case HttpMethod.DELETE:
					methodName = "DELETE";
					body = Encoding.UTF8.GetBytes(this.FillParamters());
					break;
			}
			try
			{
				HttpWebRequest req = WebRequest.CreateHttp(url);
				req.Method = methodName;
				req.UserAgent = WindowEx.GetApiUserAgent(this);
				req.ContentType = "application/x-www-form-urlencoded";
				// Only non-GET requests write a body, so body is set for every other method.
				if (Method != HttpMethod.GET)
				{
					req.ContentLength = body.Length;
					using (BinaryWriter writer = new BinaryWriter(req.GetRequestStream()))
					{
						writer.Write(body);
					}
				}
				var resposn = req.GetResponse();
				if (resposn != null)
				{
					if (resposn is HttpWebResponse)
					{
						using (StreamReader sr = new StreamReader(resposn.GetResponseStream()))
						{
							string str = sr.ReadToEnd();
							Result = JsonConvert.DeserializeObject<TResult>(str);
							ResultText = str;
							// Result and ResultText are stored before the Code check, so they hold
							// server error replies too.
							if (Result.Code == 0)
							{
								Complated?.Invoke(this, new TEventArgs<TResult>(Result));
							}
							else
							{
								Errored?.Invoke(this, new TEventArgs<string>(Result.Msg.ToString()));
							}
							return Result;
						}
					}
					else
					{
						Errored?.Invoke(this, new TEventArgs<string>(resposn.GetType().FullName));
					}
				}
				else
				{
					Errored?.Invoke(this, new TEventArgs<string>());
				}
			}
			catch (Exception ex)
			{
				// Exceptions, including WebException for HTTP error statuses, are reported as text
				// rather than rethrown.
				Errored?.Invoke(this, new TEventArgs<string>($"请求服务器错误：{ex}"));
			}
			return default;
		}

		/// <summary>
		/// Joins URL-encoded key=value pairs with '&amp;', so {a:"1", b:"", c:"x y"} gives
		/// "a=1&amp;c=x+y" after trimming the trailing '&amp;'.
		/// </summary>
		private string FillParamters()
		{
			if (Paramters.Count == 0)
			{
				return string.Empty;
			}
			string param = "";
			foreach (var p in Paramters)
			{
				if (!string.IsNullOrEmpty(p.Value))
				{
					param += WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value) + "&";
				}
			}
			if (string.IsNullOrEmpty(param))
			{
				return "";
			}
			return param.Substring(0, param.Length - 1);
		}
	}
}
