// Stand-in for Silverlight's System.Windows.Media.Animation: timelines and key frames as value holders; Storyboard.Begin animates nothing and ends by raising Completed on the UI thread.
using System;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    public enum EasingMode
    {
        EaseOut
    }

    public struct Duration
    {
        /// <summary>
        /// The time span is dropped here, while Silverlight's Duration keeps it as its TimeSpan.
        /// </summary>
        public Duration(TimeSpan timeSpan)
        {
        }
    }

    public struct RepeatBehavior
    {
        private readonly bool forever;

        private RepeatBehavior(bool forever)
        {
            this.forever = forever;
        }

        public static RepeatBehavior Forever
        {
            get { return new RepeatBehavior(true); }
        }

        public bool IsForever
        {
            get { return forever; }
        }
    }

    public struct KeyTime
    {
        public static implicit operator KeyTime(TimeSpan timeSpan)
        {
            // Every time span becomes the same empty KeyTime here, while Silverlight's KeyTime
            // keeps the TimeSpan.
            return new KeyTime();
        }
    }

    public interface IEasingFunction
    {
    }

    public class QuadraticEase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; }
    }

    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }

        public bool AutoReverse { get; set; }

        public RepeatBehavior RepeatBehavior { get; set; }

        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            EventHandler handler = Completed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }

        public double Value { get; set; }
    }

    public sealed class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public IEasingFunction EasingFunction { get; set; }
    }

    public sealed class DoubleAnimationUsingKeyFrames : Timeline
    {
        private readonly Collection<DoubleKeyFrame> keyFrames = new Collection<DoubleKeyFrame>();

        public Collection<DoubleKeyFrame> KeyFrames
        {
            get { return keyFrames; }
        }
    }

    /// <summary>Begin() queues Completed on the UI thread unless Stop() or another Begin() comes first or it repeats forever; targets are not kept.</summary>
    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        private readonly Collection<Timeline> children = new Collection<Timeline>();
        private readonly object gate = new object();
        private int run;

        public Collection<Timeline> Children
        {
            get { return children; }
        }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
        }

        public static void SetTargetName(Timeline element, string name)
        {
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
        }

        public void Begin()
        {
            int thisRun;
            lock (gate)
            {
                thisRun = ++run;
            }
            if (RepeatBehavior.IsForever)
            {
                return;
            }
            // Completed is queued at once, whatever the Duration, AutoReverse or children are.
            // Silverlight raises it only when the timeline's active period ends.
            Dispatcher.UI.BeginInvoke(delegate
            {
                lock (gate)
                {
                    if (thisRun != run)
                    {
                        return;
                    }
                }
                RaiseCompleted();
            });
        }

        public void Stop()
        {
            lock (gate)
            {
                run++;
            }
        }

        /// <summary>
        /// This does nothing, so a Completed already queued still arrives. In Silverlight, Pause
        /// halts the storyboard's clock.
        /// </summary>
        public void Pause()
        {
        }

        public void Resume()
        {
        }
    }
}
