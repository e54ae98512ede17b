// Stand-in for Unity's TextAsset: the contents of a data file that a scene references.
// Scene builders make one from a string or load one from a file.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] data;

        public TextAsset(string _text)
        {
            data = Encoding.UTF8.GetBytes(_text ?? "");
        }

        /// <summary>Loads a file as the asset the scene would hold, named after the file as Unity names assets.</summary>
        public static TextAsset FromFile(string _path)
        {
            TextAsset asset = new TextAsset("");
            asset.data = File.ReadAllBytes(_path);
            asset.name = Path.GetFileNameWithoutExtension(_path);
            return asset;
        }

        public byte[] bytes
        {
            get { return (byte[])data.Clone(); }
        }

        public string text
        {
            // Keeps a leading byte order mark, which Unity's text drops.
            get { return Encoding.UTF8.GetString(data); }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
