// Stand-in for the engine's TextAsset (UnityEngine): a shipped file's contents, as text and as bytes.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(byte[] data) { this.data = data; }

        public string text => Encoding.UTF8.GetString(data);

        public byte[] bytes => data;
    }
}
