using System;
using Facebook.Unity;

namespace Nordarex
{
    /// <summary>
    /// Wrapper for Facebook sharing.
    /// </summary>
    public class FacebookManager
    {
        public void Initialize()
        {
            if (!FB.IsInitialized)
            {
                FB.Init();
            }
        }

        /// <summary>
        /// onComplete gets true only when the link was posted: neither cancelled nor failed.
        /// </summary>
        public void ShareLink(Uri link, string title, string description, Action<bool> onComplete)
        {
            FB.ShareLink(link, title, description, null, (result) => {
                bool succeeded = !result.Cancelled && string.IsNullOrEmpty(result.Error);

                if (onComplete != null)
                {
                    onComplete(succeeded);
                }
            });
        }
    }
}
