// Stand-in for Unity's WWWForm: fields added in order, sent as an
// application/x-www-form-urlencoded body.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// This form holds only text fields; Unity's WWWForm can also add binary data and gives the
    /// request headers.
    /// </summary>
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string _fieldName, string _value)
        {
            fields.Add(new KeyValuePair<string, string>(_fieldName, _value ?? ""));
        }

        public void AddField(string _fieldName, int _i)
        {
            AddField(_fieldName, _i.ToString());
        }

        /// <summary>The fields URL-encoded as name=value pairs joined by '&amp;'.</summary>
        public byte[] data
        {
            get
            {
                StringBuilder body = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in fields)
                {
                    if (body.Length > 0)
                    {
                        body.Append('&');
                    }
                    body.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value));
                }
                return Encoding.UTF8.GetBytes(body.ToString());
            }
        }
    }
}
