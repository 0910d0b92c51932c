// Stand-in for the NuGet package WpfAnimatedGif (its animation controller), which no registry here
// serves. Written from its callers (UserControlOutput.xaml.cs): GotoFrame, Play and Pause.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace WpfAnimatedGif
{
    /// <summary>
    /// Shows the frames of one animated source on its Image. A timer moves on to the next frame
    /// after each frame's delay; after the last frame the animation stops and AnimationCompleted
    /// is raised on the Image.
    /// </summary>
    public class ImageAnimationController
    {
        // Delay of a frame whose GIF data gives none (GIF delays are in 1/100 s)
        private const int i32_DefaultDelayMs = 100;

        private readonly Image m_Image;
        private readonly List<ImageSource> m_Frames = new List<ImageSource>();
        private readonly List<TimeSpan> m_Delays = new List<TimeSpan>();
        private readonly DispatcherTimer m_Timer;
        private int i32_CurrentFrame = 0;
        private bool b_Completed = false;

        internal ImageAnimationController(Image image, ImageSource source)
        {
            m_Image = image;
            loadFrames(source);

            m_Timer = new DispatcherTimer(DispatcherPriority.Render, image.Dispatcher);
            m_Timer.Tick += Timer_Tick;

            showFrame(0);
        }

        /// <summary>
        /// Shows the frame with the given index (counted from 0); a running animation goes on from there.
        /// </summary>
        public void GotoFrame(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index > m_Frames.Count - 1)
            {
                index = m_Frames.Count - 1;
            }

            b_Completed = false;
            showFrame(index);

            if (m_Timer.IsEnabled)
            {
                m_Timer.Stop();
                m_Timer.Interval = m_Delays[i32_CurrentFrame];
                m_Timer.Start();
            }
        }

        /// <summary>
        /// Plays on from the current frame; an animation that has completed starts again from the first frame.
        /// </summary>
        public void Play()
        {
            if (b_Completed)
            {
                GotoFrame(0);
            }

            if (!m_Timer.IsEnabled)
            {
                m_Timer.Interval = m_Delays[i32_CurrentFrame];
                m_Timer.Start();
            }
        }

        /// <summary>
        /// Stops at the current frame.
        /// </summary>
        public void Pause()
        {
            m_Timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            m_Timer.Stop();

            if (i32_CurrentFrame < m_Frames.Count - 1)
            {
                showFrame(i32_CurrentFrame + 1);
                m_Timer.Interval = m_Delays[i32_CurrentFrame];
                m_Timer.Start();
            }
            else
            {
                // The last frame has been shown for its delay: played once, the image keeps it
                b_Completed = true;
                m_Image.RaiseEvent(new RoutedEventArgs(ImageBehavior.AnimationCompletedEvent, m_Image));
            }
        }

        private void showFrame(int index)
        {
            i32_CurrentFrame = index;
            m_Image.Source = m_Frames[index];
        }

        /// <summary>
        /// Decodes the frames of the source and their delays. A source with no file or stream
        /// behind it is shown as its only frame.
        /// </summary>
        private void loadFrames(ImageSource source)
        {
            BitmapDecoder decoder = null;

            if (source is BitmapImage bitmapImage)
            {
                // A BitmapImage keeps where its picture came from: a stream or a (relative) URI
                if (bitmapImage.StreamSource != null)
                {
                    Stream stream = bitmapImage.StreamSource;
                    if (stream.CanSeek)
                    {
                        stream.Position = 0;
                    }
                    decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                }
                else if (bitmapImage.UriSource != null)
                {
                    Uri uri = bitmapImage.UriSource;
                    if (!uri.IsAbsoluteUri)
                    {
                        // Resolved as the BitmapImage resolves it: against the XAML it was defined
                        // in, else against the application's resources
                        Uri baseUri = bitmapImage.BaseUri;
                        if (baseUri == null)
                        {
                            baseUri = new Uri("pack://application:,,,/");
                        }
                        uri = new Uri(baseUri, uri);
                    }
                    decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                }
            }
            else if (source is BitmapFrame bitmapFrame)
            {
                // A pack URI set in XAML arrives as a frame of its file's decoder
                decoder = bitmapFrame.Decoder;
            }

            if (decoder != null && decoder.Frames.Count > 0)
            {
                foreach (BitmapFrame frame in decoder.Frames)
                {
                    m_Frames.Add(frame);
                    m_Delays.Add(getFrameDelay(frame, decoder is GifBitmapDecoder));
                }
            }
            else
            {
                m_Frames.Add(source);
                m_Delays.Add(TimeSpan.FromMilliseconds(i32_DefaultDelayMs));
            }
        }

        private static TimeSpan getFrameDelay(BitmapFrame frame, bool b_IsGif)
        {
            int i32_DelayMs = i32_DefaultDelayMs;

            BitmapMetadata metadata = frame.Metadata as BitmapMetadata;
            if (b_IsGif && metadata != null && metadata.ContainsQuery("/grctlext/Delay"))
            {
                object delay = metadata.GetQuery("/grctlext/Delay");
                if (delay is ushort u16_Delay && u16_Delay > 0)
                {
                    i32_DelayMs = u16_Delay * 10;
                }
            }

            return TimeSpan.FromMilliseconds(i32_DelayMs);
        }
    }
}
