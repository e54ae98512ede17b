// Stand-in for the tester save server: testers upload their saves under a name and get an id
// back; the saves are downloaded again by that id. Every value travels as standard Base64.
using System;
using System.Collections.Generic;
using System.Text;

namespace MarsColonyServer
{
	public class TesterSaveService
	{
		public class TesterSave
		{
			public string name;
			/// <summary>Base64 of globalEvents.save, or "none".</summary>
			public string global;
			/// <summary>Base64 of pelbebexbase0..3.save, or "none".</summary>
			public string[] bases = new string[4];
		}

		/// <summary>The uploads; an upload's id is its index plus one.</summary>
		public readonly List<TesterSave> Saves = new List<TesterSave>();

		public string Answer(Dictionary<string, string> _form)
		{
			string command = Decode(StandInServer.Field(_form, "command"));
			if (command == "upload")
			{
				TesterSave save = new TesterSave { name = Decode(StandInServer.Field(_form, "name")), global = StandInServer.Field(_form, "save_global") };
				for (int i = 0; i < 4; i++)
				{
					save.bases[i] = StandInServer.Field(_form, "save_00" + (i + 1));
				}
				Saves.Add(save);
				return "Uploaded as id " + Saves.Count;
			}
			int id;
			int.TryParse(Decode(StandInServer.Field(_form, "id")), out id);
			TesterSave found = id >= 1 && id <= Saves.Count ? Saves[id - 1] : null;
			if (command == "download_global")
			{
				return found == null || found.global == "none" ? "" : found.global;
			}
			if (command == "download")
			{
				int index;
				int.TryParse(Decode(StandInServer.Field(_form, "save_index")), out index);
				return found == null || index < 1 || index > 4 ? "none" : found.bases[index - 1];
			}
			return "error unknown command";
		}

		static string Decode(string _base64)
		{
			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(_base64));
			}
			catch (FormatException)
			{
				return "";
			}
		}
	}
}
