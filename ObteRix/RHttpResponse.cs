/*
 * Upgrade server reply: Code 0 tells CheckUpgrade to download DownloadUrl, checked against Size.
 */
namespace ObteRix
{
    public class RHttpResponse
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public string DownloadUrl { get; set; }

        public long Size { get; set; }
    }
}
