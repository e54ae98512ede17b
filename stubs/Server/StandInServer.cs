// Stand-in for the game's web servers: one HttpListener on 127.0.0.1 answering for the content
// update server, the Sprout user, message and stats servers, the tester save server and the
// save-failure report. Every answer is 200, as the game's callbacks expect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace MarsColonyServer
{
	public class StandInServer
	{
		public const string UPDATE_CHECK = "/update/check";
		public const string SPROUT_USER = "/sprout/user";
		public const string SPROUT_MESSAGE = "/sprout/message";
		public const string SPROUT_STATS = "/sprout/stats";
		public const string SPROUT_ADMIN_REPLY = "/sprout/admin/reply";
		public const string SPROUT_ADMIN_SALE = "/sprout/admin/sale";
		public const string TESTER_SAVES = "/sprout/admin/jobs/upload_tester_save.php";
		public const string SAVE_FAILURE_REPORT = "/admin/jobs/report_save_failure.php";

		public readonly UpdateService Updates;
		public readonly SproutService Sprout = new SproutService();
		public readonly TesterSaveService TesterSaves = new TesterSaveService();
		/// <summary>The save-failure reports received, each as its form fields.</summary>
		public readonly List<Dictionary<string, string>> SaveFailureReports = new List<Dictionary<string, string>>();
		public TextWriter Log = TextWriter.Null;
		/// <summary>Held while a request is answered; hold it to read the state.</summary>
		public readonly object Gate = new object();

		readonly HttpListener listener = new HttpListener();
		Thread thread;

		public StandInServer(int _port, string _updateFolder, int _revision)
		{
			listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
			Updates = new UpdateService(_updateFolder, _revision);
		}

		public void Start()
		{
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true, Name = "StandInServer" };
			thread.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ =>
				{
					try
					{
						Answer(context);
					}
					catch (Exception)
					{
						// Stopped, or the client gone, while answering: the request goes unanswered.
					}
				});
			}
		}

		void Answer(HttpListenerContext _context)
		{
			string body;
			string answer;
			using (StreamReader reader = new StreamReader(_context.Request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			Dictionary<string, string> form = ParseForm(body);
			string path = _context.Request.Url.AbsolutePath;
			try
			{
				lock (Gate)
				{
					answer = Route(path, _context, form);
				}
			}
			catch (Exception e)
			{
				answer = "error " + e.Message;
			}
			Log.WriteLine(_context.Request.HttpMethod + " " + _context.Request.Url.PathAndQuery + " -> " + (answer.Length > 60 ? answer.Substring(0, 60) + "..." : answer));
			byte[] bytes = Encoding.UTF8.GetBytes(answer);
			_context.Response.StatusCode = 200;
			_context.Response.ContentType = "text/plain; charset=utf-8";
			_context.Response.ContentLength64 = bytes.Length;
			_context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			_context.Response.Close();
		}

		string Route(string _path, HttpListenerContext _context, Dictionary<string, string> _form)
		{
			switch (_path)
			{
				case UPDATE_CHECK:
					int revision;
					int.TryParse(_context.Request.QueryString["rev"], out revision);
					return Updates.Check(revision);
				case SPROUT_USER:
				case SPROUT_MESSAGE:
				case SPROUT_STATS:
					return Sprout.Answer(_path, _form, _context.Request.Cookies["PHPSESSID"], _context.Response);
				case SPROUT_ADMIN_REPLY:
					return Sprout.AddAdminReply(int.Parse(Field(_form, "thread_id")), Field(_form, "author"), Field(_form, "message"));
				case SPROUT_ADMIN_SALE:
					Sprout.SalePercents[Field(_form, "product")] = int.Parse(Field(_form, "percent"));
					return "success";
				case TESTER_SAVES:
					return TesterSaves.Answer(_form);
				case SAVE_FAILURE_REPORT:
					SaveFailureReports.Add(_form);
					Log.WriteLine("save failure: base " + Field(_form, "base") + ", handler " + Field(_form, "handler") + ": " + Field(_form, "error"));
					return "ok";
			}
			if (_path.StartsWith("/update/"))
			{
				return Updates.GetFile(_path.Substring("/update/".Length));
			}
			return "error unknown address " + _path;
		}

		public static string Field(Dictionary<string, string> _form, string _name)
		{
			string value;
			return _form.TryGetValue(_name, out value) ? value : "";
		}

		static Dictionary<string, string> ParseForm(string _body)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in _body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int equals = pair.IndexOf('=');
				string name = equals < 0 ? pair : pair.Substring(0, equals);
				string value = equals < 0 ? "" : pair.Substring(equals + 1);
				form[WebUtility.UrlDecode(name)] = WebUtility.UrlDecode(value);
			}
			return form;
		}
	}
}
