// Stand-in for the Sprout user, message and stats servers. A session (the PHPSESSID cookie)
// first fetches the certificate, then sends an AES key and IV wrapped with its RSA key; from then
// on each field and every answer is AES-256-CBC, URL-safe Base64. Users, sessions, saves, message
// threads and sales are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace MarsColonyServer
{
	public class SproutService
	{
		public class User
		{
			public string name;
			public string password;
			public string email;
			public string lastSync = "--";
			/// <summary>Base64 of each backed-up save by slot (0-3 bases, 4 global events).</summary>
			public Dictionary<int, string> saves = new Dictionary<int, string>();
		}

		public class Message
		{
			public bool read;
			public string date;
			public string author;
			public string text;
		}

		public class Thread
		{
			public int id;
			/// <summary>The device that started it.</summary>
			public string device;
			public string subject;
			public List<Message> messages = new List<Message>();
		}

		class Session
		{
			public byte[] key;
			public byte[] iv;
			public string username;
		}

		public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
		/// <summary>Claimed devices: device id to user name.</summary>
		public readonly Dictionary<string, string> DeviceOwners = new Dictionary<string, string>();
		public readonly List<Thread> Threads = new List<Thread>();
		/// <summary>The sale percentage of each product; 0 when not listed.</summary>
		public readonly Dictionary<string, int> SalePercents = new Dictionary<string, int>();
		public readonly List<string> SalesReported = new List<string>();

		readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
		readonly RSA rsa = RSA.Create(2048);
		readonly string certificate;

		public SproutService()
		{
			CertificateRequest request = new CertificateRequest("CN=Sprout", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)).ExportCertificatePem();
		}

		public string Answer(string _path, Dictionary<string, string> _form, Cookie _cookie, HttpListenerResponse _response)
		{
			Session session;
			if (_cookie == null || !sessions.TryGetValue(_cookie.Value, out session))
			{
				string id = Guid.NewGuid().ToString("N");
				session = sessions[id] = new Session();
				_response.AppendCookie(new Cookie("PHPSESSID", id, "/"));
			}
			if (_form.ContainsKey("getkey"))
			{
				return certificate;
			}
			if (_form.ContainsKey("key") && _form.ContainsKey("iv"))
			{
				session.key = rsa.Decrypt(FromUrlSafeBase64(_form["key"]), RSAEncryptionPadding.Pkcs1);
				session.iv = rsa.Decrypt(FromUrlSafeBase64(_form["iv"]), RSAEncryptionPadding.Pkcs1);
				return Encrypt(session, "AES OK");
			}
			bool secured = _form.ContainsKey("secured") && session.key != null;
			if (secured)
			{
				foreach (string name in _form.Keys.ToList())
				{
					_form[name] = Decrypt(session, _form[name]);
				}
			}
			string answer = Command(_path, StandInServer.Field(_form, "command"), _form, session);
			return secured ? Encrypt(session, answer) : answer;
		}

		string Command(string _path, string _command, Dictionary<string, string> _form, Session _session)
		{
			if (_command == "test_connection")
			{
				return "success";
			}
			if (_path == StandInServer.SPROUT_USER)
			{
				return UserCommand(_command, _form, _session);
			}
			if (_path == StandInServer.SPROUT_MESSAGE)
			{
				return MessageCommand(_command, _form);
			}
			switch (_command)
			{
				case "get_sales":
					return string.Join(",", StandInServer.Field(_form, "products").Split(',').Select(p => SalePercents.TryGetValue(p, out int percent) ? percent : 0));
				case "report_sale":
					SalesReported.Add(StandInServer.Field(_form, "product"));
					return "success";
			}
			return "error unknown command";
		}

		string UserCommand(string _command, Dictionary<string, string> _form, Session _session)
		{
			string username = StandInServer.Field(_form, "username");
			string password = StandInServer.Field(_form, "password");
			User user;
			switch (_command)
			{
				case "register":
					string email = StandInServer.Field(_form, "email");
					if (username.Length == 0 || username.Any(char.IsWhiteSpace))
					{
						return "error Usernames cannot be empty or contain spaces.";
					}
					if (Users.ContainsKey(username))
					{
						return "error That username is already taken.";
					}
					if (password.Length == 0 || email.Length == 0)
					{
						return "error Please enter a password and an email address.";
					}
					user = Users[username] = new User { name = username, password = password, email = email };
					_session.username = username;
					return "success " + user.name + " " + user.lastSync;
				case "login":
					if (!Users.TryGetValue(username, out user) || user.password != password)
					{
						return "error Wrong username or password.";
					}
					_session.username = username;
					return "success " + user.name + " " + user.lastSync;
				case "logout":
					_session.username = null;
					return "success";
			}
			if (_session.username == null)
			{
				return "error not_logged_in";
			}
			user = Users[_session.username];
			int slot;
			int.TryParse(StandInServer.Field(_form, "slot"), out slot);
			switch (_command)
			{
				case "claim_device":
					DeviceOwners[StandInServer.Field(_form, "device_id")] = user.name;
					return "success";
				case "backup_save":
					user.saves[slot] = StandInServer.Field(_form, "data");
					user.lastSync = Now();
					return "success " + user.lastSync;
				case "restore_save":
					string save;
					return user.saves.TryGetValue(slot, out save) ? save : "";
			}
			return "error unknown command";
		}

		string MessageCommand(string _command, Dictionary<string, string> _form)
		{
			string device = StandInServer.Field(_form, "device_id");
			switch (_command)
			{
				case "get_threads":
					List<Thread> threads = Threads.Where(t => t.device == device).ToList();
					StringBuilder answer = new StringBuilder().Append(threads.Count);
					foreach (Thread thread in threads)
					{
						answer.Append(" thread ").Append(thread.id).Append(' ').Append(Words(thread.subject)).Append(' ').Append(thread.messages.Count);
						foreach (Message message in thread.messages)
						{
							answer.Append(' ').Append(message.read ? "READ" : "UNREAD").Append(' ').Append(message.date)
								.Append(' ').Append(message.author).Append(' ').Append(Words(message.text));
							message.read = true;
						}
					}
					return answer.ToString();
				case "send_message":
					Thread started = new Thread { id = Threads.Count + 1, device = device, subject = StandInServer.Field(_form, "subject") };
					started.messages.Add(new Message { read = true, date = Now(), author = "me", text = StandInServer.Field(_form, "body") });
					Threads.Add(started);
					return "success " + started.id;
				case "send_reply":
					int id;
					int.TryParse(StandInServer.Field(_form, "thread_id"), out id);
					Thread replied = Threads.FirstOrDefault(t => t.id == id && t.device == device);
					if (replied == null)
					{
						return "error no such thread";
					}
					replied.messages.Add(new Message { read = true, date = Now(), author = "me", text = StandInServer.Field(_form, "body") });
					return "success";
			}
			return "error unknown command";
		}

		/// <summary>An admin's answer in a thread, unread until the player's next listing.</summary>
		public string AddAdminReply(int _threadID, string _author, string _text)
		{
			Thread thread = Threads.FirstOrDefault(t => t.id == _threadID);
			if (thread == null)
			{
				return "error no such thread";
			}
			string author = string.Join("_", _author.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			thread.messages.Add(new Message { read = false, date = Now(), author = author.Length > 0 ? author : "admin", text = _text });
			return "success";
		}

		/// <summary>A text as its word count and its words, as the game's thread parser reads it.</summary>
		static string Words(string _text)
		{
			string[] words = _text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			return words.Length == 0 ? "0" : words.Length + " " + string.Join(" ", words);
		}

		static string Now()
		{
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm");
		}

		static string Encrypt(Session _session, string _text)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = _session.key;
				return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(_text), _session.iv)).Replace('+', '-').Replace('/', '_');
			}
		}

		static string Decrypt(Session _session, string _text)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = _session.key;
				return Encoding.UTF8.GetString(aes.DecryptCbc(FromUrlSafeBase64(_text), _session.iv));
			}
		}

		static byte[] FromUrlSafeBase64(string _text)
		{
			return Convert.FromBase64String(_text.Replace('-', '+').Replace('_', '/'));
		}
	}
}
