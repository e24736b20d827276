// Stand-in for the sharing service (not the real one): it posts nothing, prints the link and
// answers posted; a test can make it answer cancelled or failed.
using System;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public static class FB
    {
        private class ShareResult : IShareResult
        {
            public string Error { get; set; }
            public bool Cancelled { get; set; }
            public string PostId { get; set; }
        }

        public enum StandInAnswer { Posted, Cancelled, Failed }
        public static StandInAnswer StandInNextAnswer = StandInAnswer.Posted;

        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// The title, description and photo arguments are ignored, and the callback runs before
        /// this call returns, whereas the SDK answers only after its share dialog closes.
        /// </summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "",
            Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Console.WriteLine("[share stand-in] sharing " + contentURL + ": " + StandInNextAnswer);
            ShareResult result = new ShareResult
            {
                Cancelled = StandInNextAnswer == StandInAnswer.Cancelled,
                Error = StandInNextAnswer == StandInAnswer.Failed ? "share failed" : null,
                PostId = StandInNextAnswer == StandInAnswer.Posted ? "post-" + Guid.NewGuid().ToString("N") : null,
            };
            callback?.Invoke(result);
        }
    }
}
