// Stand-in for the engine's WWW (UnityEngine): a download started on construction (the same HTTP path as
// UnityWebRequest, with the GAME_SERVER_URL rewrite of placeholder hosts); yield it to wait for the end.
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient Client = new HttpClient();
        readonly Task<byte[]> download;

        public WWW(string url)
        {
            string target = Networking.UnityWebRequest.Target(url);
            download = target == null ? Task.FromResult<byte[]>(null) : Fetch(target);
        }

        static async Task<byte[]> Fetch(string target)
        {
            try
            {
                return await Client.GetByteArrayAsync(target).ConfigureAwait(false);
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        public override bool keepWaiting => !download.IsCompleted;

        /// <summary>Null while downloading and after a success.</summary>
        public string error => download.IsCompleted && download.Result == null ? "download failed" : null;

        /// <summary>A texture of the downloaded image's size (read from a PNG header; 8x8 when unknown). Nothing is decoded.</summary>
        public Texture2D texture
        {
            get
            {
                byte[] data = download.IsCompleted ? download.Result : null;
                int width = 8, height = 8;
                if (data != null && data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
                {
                    width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                    height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                }
                return new Texture2D(width, height, TextureFormat.ARGB32, false);
            }
        }
    }
}
