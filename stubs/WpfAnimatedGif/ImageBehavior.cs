// Stand-in for the NuGet package WpfAnimatedGif (ImageBehavior), which no registry here serves.
// Written from its callers (UserControlOutput.xaml and .xaml.cs): the attached property
// AnimatedSource, GetAnimationController and the attached routed event AnimationCompleted.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfAnimatedGif
{
    /// <summary>
    /// Plays the frames of an animated GIF on an Image, once, and raises AnimationCompleted on the
    /// Image after the last frame.
    /// </summary>
    public static class ImageBehavior
    {
        public static readonly DependencyProperty AnimatedSourceProperty =
            DependencyProperty.RegisterAttached("AnimatedSource", typeof(ImageSource), typeof(ImageBehavior),
                                                new PropertyMetadata(null, AnimatedSourceChanged));

        // The controller of an Image, kept with the Image itself
        private static readonly DependencyProperty AnimationControllerProperty =
            DependencyProperty.RegisterAttached("AnimationController", typeof(ImageAnimationController), typeof(ImageBehavior),
                                                new PropertyMetadata(null));

        public static readonly RoutedEvent AnimationCompletedEvent =
            EventManager.RegisterRoutedEvent("AnimationCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageBehavior));

        public static ImageSource GetAnimatedSource(Image image)
        {
            return (ImageSource)image.GetValue(AnimatedSourceProperty);
        }

        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.SetValue(AnimatedSourceProperty, value);
        }

        /// <summary>
        /// The controller of the image's animation, or null while the image has no animated source.
        /// </summary>
        public static ImageAnimationController GetAnimationController(Image image)
        {
            return (ImageAnimationController)image.GetValue(AnimationControllerProperty);
        }

        public static void AddAnimationCompletedHandler(DependencyObject d, RoutedEventHandler handler)
        {
            if (d is UIElement element)
            {
                element.AddHandler(AnimationCompletedEvent, handler);
            }
        }

        private static void AnimatedSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Image image = d as Image;
            if (image == null)
            {
                return;
            }

            // The old animation stops before the new source takes its place
            ImageAnimationController oldController = GetAnimationController(image);
            if (oldController != null)
            {
                oldController.Pause();
            }

            ImageSource source = e.NewValue as ImageSource;
            if (source == null)
            {
                image.ClearValue(AnimationControllerProperty);
                image.ClearValue(Image.SourceProperty);
            }
            else
            {
                // The new controller shows the first frame and waits for Play
                image.SetValue(AnimationControllerProperty, new ImageAnimationController(image, source));
            }
        }
    }
}
