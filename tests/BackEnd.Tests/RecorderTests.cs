/*
 * Runs IExplorerRecorder as an HTTP proxy between an HttpClient and a local HttpListener origin,
 * then checks the requests it recorded, and tests BaseTemplateExecuteClass.ParseRequestData on
 * edge inputs. Both ports come from FreePort, and the recorded requests are read only after
 * recording and the origin have been stopped.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DataHolder.Containers;
using fwptt;
using fwptt.Data;
using RequestsPlayer;
using Xunit;

namespace BackEnd.Tests
{
	public class RecorderTests
	{
		internal static int FreePort()
		{
			// Port 0 lets the system pick a free port, which is released again before returning so
			// the caller can bind it.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// A small origin server answering "origin:" followed by the path and query it was asked for
		/// and the body it got.
		/// </summary>
		static System.Net.HttpListener StartOrigin(int port)
		{
			System.Net.HttpListener origin = new System.Net.HttpListener();
			origin.Prefixes.Add("http://127.0.0.1:" + port + "/");
			origin.Start();
			// The loop runs until Stop makes GetContext throw, and that exception ends the thread;
			// IsBackground keeps it from holding the process open.
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						HttpListenerContext ctx = origin.GetContext();
						string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
						byte[] answer = Encoding.UTF8.GetBytes("origin:" + ctx.Request.Url.PathAndQuery + body);
						ctx.Response.ContentLength64 = answer.Length;
						ctx.Response.OutputStream.Write(answer, 0, answer.Length);
						ctx.Response.Close();
					}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
			return origin;
		}

		[Fact]
		public void RecordsRequestsPassingThroughTheProxy()
		{
			int originPort = FreePort();
			System.Net.HttpListener origin = StartOrigin(originPort);
			IExplorerRecorder recorder = new IExplorerRecorder();
			recorder.ProxyIP = IPAddress.Loopback;
			recorder.ProxyPort = FreePort();
			recorder.StartRecording();
			try
			{
				// Every request from this client goes through the recorder's proxy port.
				HttpClientHandler handler = new HttpClientHandler { Proxy = new WebProxy("http://127.0.0.1:" + recorder.ProxyPort), UseProxy = true };
				using (HttpClient client = new HttpClient(handler))
				{
					string site = "http://127.0.0.1:" + originPort;
					Assert.Equal("origin:/a/b?x=1&y=two", client.GetStringAsync(site + "/a/b?x=1&y=two").Result);
					HttpContent form = new StringContent("name=J%20D&age=3&op=a%26b", Encoding.ASCII, "application/x-www-form-urlencoded");
					// The form body reaches the origin still encoded, exactly as sent.
					Assert.Equal("origin:/formname=J%20D&age=3&op=a%26b", client.PostAsync(site + "/form", form).Result.Content.ReadAsStringAsync().Result);
					// Three requests pass through, but only two are expected to be recorded, so
					// this one is not kept.
					Assert.Equal("origin:/lib/javascript", client.GetStringAsync(site + "/lib/javascript").Result);
				}
			}
			finally
			{
				recorder.StopRecording();
				origin.Stop();
			}

			GenericDataCollection<Request> requests = recorder.RequestsMade.Requests;
			Assert.Equal(2, requests.Count);
			Request get = requests[0];
			Request post = requests[1];
			Assert.Equal(1, get.Index);
			Assert.Equal(2, post.Index);
			// The URL is stored without port or query; the port is kept in its own field.
			Assert.Equal("http://127.0.0.1/a/b", get.URL);
			Assert.Equal(originPort, get.Port);
			Assert.Equal("GET", get.RequestType);
			Assert.Equal("POST", post.RequestType);
			// Query parameters are kept in order, x then y, so index 1 is y=two.
			Assert.Equal("y", get.QueryParams[1].ParamName);
			Assert.Equal("two", get.QueryParams[1].ParamValue);
			// Post values are stored decoded: J%20D becomes "J D" and a%26b becomes "a&b".
			Assert.Equal("J D", post.PostParams[0].ParamValue);
			Assert.Equal("3", post.PostParams[1].ParamValue);
			Assert.Equal("a&b", post.PostParams[2].ParamValue);
			Assert.Equal(GenericDataState.Unchanged, get.State);
			Assert.Equal(GenericDataState.Unchanged, post.PostParams[0].State);
			recorder.Dispose();
		}

		[Fact]
		public void ParseRequestDataEdgeInputs()
		{
			Assert.Empty(BaseTemplateExecuteClass.ParseRequestData(""));
			Assert.Empty(BaseTemplateExecuteClass.ParseRequestData(null));
			// A name with no = gets an empty value, values stay encoded here, and only the first =
			// splits, so c=1=2 gives 1=2.
			GenericDataCollection<RequestParam> ps = BaseTemplateExecuteClass.ParseRequestData("flag&b=x%20y&c=1=2");
			Assert.Equal(3, ps.Count);
			Assert.Equal("flag", ps[0].ParamName);
			Assert.Equal("", ps[0].ParamValue);
			Assert.Equal("x%20y", ps[1].ParamValue);
			Assert.Equal("1=2", ps[2].ParamValue);
		}
	}
}
