// Stand-in for the Unity engine (UnityEngine.WWWForm): form fields encoded as Unity does: url-encoded, or
// multipart/form-data once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<string> names = new List<string>();
        private readonly List<byte[]> values = new List<byte[]>();
        private readonly List<string> fileNames = new List<string>();
        private readonly List<string> types = new List<string>();
        /// <summary>
        /// The boundary is a fixed prefix plus a GUID rather than Unity's randomly generated one;
        /// headers and data both read this same field.
        /// </summary>
        private readonly string boundary = "----UnityForm" + Guid.NewGuid().ToString("N");
        private bool multipart;

        /// <summary>
        /// Unity also has an overload taking an Encoding; here values are always UTF-8.
        /// </summary>
        public void AddField(string fieldName, string value)
        {
            Add(fieldName, Encoding.UTF8.GetBytes(value), null, "text/plain; charset=\"utf-8\"");
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            Add(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream");
        }

        private void Add(string fieldName, byte[] value, string fileName, string type)
        {
            names.Add(fieldName);
            values.Add(value);
            fileNames.Add(fileName);
            types.Add(type);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                result["Content-Type"] = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded";
                return result;
            }
        }

        public byte[] data
        {
            get
            {
                MemoryStream stream = new MemoryStream();
                for (int i = 0; i < names.Count; i++)
                {
                    if (multipart)
                    {
                        string disposition = "form-data; name=\"" + names[i] + "\"" + (fileNames[i] != null ? "; filename=\"" + fileNames[i] + "\"" : "");
                        Write(stream, "--" + boundary + "\r\nContent-Type: " + types[i] + "\r\nContent-disposition: " + disposition + "\r\n\r\n");
                        stream.Write(values[i], 0, values[i].Length);
                        Write(stream, "\r\n");
                    }
                    else
                    {
                        Write(stream, (i > 0 ? "&" : "") + WebUtility.UrlEncode(names[i]) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(values[i])));
                    }
                }
                if (multipart)
                {
                    Write(stream, "--" + boundary + "--\r\n");
                }
                return stream.ToArray();
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
