// Stand-in for the content update server: it holds one revision of the update files and
// serves each as URL-safe Base64.
using System;
using System.IO;

namespace MarsColonyServer
{
	public class UpdateService
	{
		/// <summary>The game's data files in the order of data.save's blocks (the loaders' indices).</summary>
		static readonly string[] DATA_SAVE_BLOCKS = { "Buildings.xml", "Skills.xml", null, "Journals.xml", "Missions.xml", null, null, "Rovers.xml" };

		public int Revision;
		readonly string folder;

		/// <summary>Serves the files of a folder; with no folder it holds no revision at all.</summary>
		public UpdateService(string _folder, int _revision)
		{
			folder = _folder;
			Revision = _folder == null ? 0 : _revision;
		}

		public string Check(int _clientRevision)
		{
			return Revision > _clientRevision ? "update_available " + Revision : "no_update";
		}

		public string GetFile(string _name)
		{
			return Convert.ToBase64String(ReadFile(Path.GetFileName(_name))).Replace('+', '-').Replace('/', '_');
		}

		/// <summary>The file from the folder; data.save, when the folder has none, is made of the data files.</summary>
		byte[] ReadFile(string _name)
		{
			if (folder == null)
			{
				return new byte[0];
			}
			string path = Path.Combine(folder, _name);
			if (File.Exists(path))
			{
				return File.ReadAllBytes(path);
			}
			if (_name != "data.save")
			{
				return new byte[0];
			}
			MemoryStream blocks = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(blocks);
			foreach (string file in DATA_SAVE_BLOCKS)
			{
				string blockPath = file == null ? null : Path.Combine(folder, file);
				byte[] block = blockPath != null && File.Exists(blockPath) ? File.ReadAllBytes(blockPath) : new byte[0];
				writer.Write(block.Length);
				writer.Write(block);
			}
			writer.Flush();
			return blocks.ToArray();
		}
	}
}
