// Stand-in for Xamarin.FFImageLoading.Forms, which no registry here serves: a plain Xamarin.Forms
// Image with the caching properties the pages set, which it keeps and does not act on.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public ImageSource LoadingPlaceholder { get; set; }
        public ImageSource ErrorPlaceholder { get; set; }
        public TimeSpan? CacheDuration { get; set; }
        public int RetryCount { get; set; }
        public int RetryDelay { get; set; }
        public bool DownsampleToViewSize { get; set; }
    }
}
