// Stand-in for Silverlight's System.Windows.Media.Animation: timelines and key frames as value holders; Storyboard.Begin animates nothing and ends by raising Completed on the UI thread.
using System;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    public enum EasingMode
    {
        EaseOut,
        EaseIn,
        EaseInOut
    }

    public enum FillBehavior
    {
        HoldEnd,
        Stop
    }

    public enum ClockState
    {
        Active,
        Filling,
        Stopped
    }

    public struct Duration
    {
        private readonly TimeSpan timeSpan;
        private readonly int kind;

        public Duration(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
            kind = 0;
        }

        private Duration(int kind)
        {
            timeSpan = TimeSpan.Zero;
            this.kind = kind;
        }

        public static Duration Automatic
        {
            get { return new Duration(1); }
        }

        public static Duration Forever
        {
            get { return new Duration(2); }
        }

        public bool HasTimeSpan
        {
            get { return kind == 0; }
        }

        public TimeSpan TimeSpan
        {
            get { return timeSpan; }
        }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }
    }

    public struct RepeatBehavior
    {
        private readonly double count;
        private readonly bool forever;

        public RepeatBehavior(double count)
        {
            this.count = count;
            forever = false;
        }

        private RepeatBehavior(bool forever)
        {
            count = 0;
            this.forever = forever;
        }

        public static RepeatBehavior Forever
        {
            get { return new RepeatBehavior(true); }
        }

        public double Count
        {
            get { return count; }
        }

        public bool HasCount
        {
            get { return !forever; }
        }

        public bool IsForever
        {
            get { return forever; }
        }
    }

    public struct KeyTime
    {
        private readonly TimeSpan timeSpan;

        private KeyTime(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
        }

        public TimeSpan TimeSpan
        {
            get { return timeSpan; }
        }

        public static KeyTime FromTimeSpan(TimeSpan timeSpan)
        {
            return new KeyTime(timeSpan);
        }

        public static implicit operator KeyTime(TimeSpan timeSpan)
        {
            return new KeyTime(timeSpan);
        }
    }

    public interface IEasingFunction
    {
        double Ease(double normalizedTime);
    }

    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; }

        public double Ease(double normalizedTime)
        {
            switch (EasingMode)
            {
                case EasingMode.EaseIn:
                    return EaseInCore(normalizedTime);
                case EasingMode.EaseOut:
                    return 1.0 - EaseInCore(1.0 - normalizedTime);
                default:
                    return normalizedTime < 0.5
                        ? EaseInCore(normalizedTime * 2.0) / 2.0
                        : (1.0 - EaseInCore((1.0 - normalizedTime) * 2.0)) / 2.0 + 0.5;
            }
        }

        protected abstract double EaseInCore(double normalizedTime);
    }

    public class QuadraticEase : EasingFunctionBase
    {
        protected override double EaseInCore(double normalizedTime)
        {
            return normalizedTime * normalizedTime;
        }
    }

    public class CubicEase : EasingFunctionBase
    {
        protected override double EaseInCore(double normalizedTime)
        {
            return normalizedTime * normalizedTime * normalizedTime;
        }
    }

    public abstract class Timeline : DependencyObject
    {
        protected Timeline()
        {
            Duration = Duration.Automatic;
            RepeatBehavior = new RepeatBehavior(1.0);
        }

        public Duration Duration { get; set; }

        public TimeSpan? BeginTime { get; set; }

        public bool AutoReverse { get; set; }

        public RepeatBehavior RepeatBehavior { get; set; }

        public FillBehavior FillBehavior { get; set; }

        public double SpeedRatio { get; set; }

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

    public sealed class TimelineCollection : Collection<Timeline>
    {
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }

        public double? By { get; set; }

        public IEasingFunction EasingFunction { get; set; }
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

    public sealed class LinearDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class DiscreteDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class DoubleKeyFrameCollection : Collection<DoubleKeyFrame>
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class DoubleAnimationUsingKeyFrames : Timeline
    {
        private readonly DoubleKeyFrameCollection keyFrames = new DoubleKeyFrameCollection();

        public DoubleKeyFrameCollection KeyFrames
        {
            get { return keyFrames; }
        }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }

        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
    }

    public sealed class ObjectKeyFrameCollection : Collection<ObjectKeyFrame>
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        private readonly ObjectKeyFrameCollection keyFrames = new ObjectKeyFrameCollection();

        public ObjectKeyFrameCollection KeyFrames
        {
            get { return keyFrames; }
        }
    }

    /// <summary>
    /// Begin() queues the end of the storyboard on the UI thread: Completed is raised there unless Stop() (or another Begin) came first,
    /// or the storyboard repeats forever. Nothing is animated: the code sets its final values itself.
    /// </summary>
    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);

        public static readonly DependencyProperty TargetPropertyProperty =
            DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        private static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), null);

        private readonly TimelineCollection children = new TimelineCollection();
        private readonly object gate = new object();
        private int run;
        private ClockState state = ClockState.Stopped;

        public TimelineCollection Children
        {
            get { return children; }
        }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.SetValue(TargetProperty, target);
        }

        /// <summary>The object set with SetTarget (not part of Silverlight; for tests).</summary>
        public static DependencyObject GetTarget(Timeline timeline)
        {
            return (DependencyObject)timeline.GetValue(TargetProperty);
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.SetValue(TargetNameProperty, name);
        }

        public static string GetTargetName(Timeline element)
        {
            return (string)element.GetValue(TargetNameProperty);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetValue(TargetPropertyProperty, path);
        }

        public static PropertyPath GetTargetProperty(Timeline element)
        {
            return (PropertyPath)element.GetValue(TargetPropertyProperty);
        }

        public void Begin()
        {
            int thisRun;
            lock (gate)
            {
                run++;
                thisRun = run;
                state = ClockState.Active;
            }
            if (RepeatBehavior.IsForever || !Duration.HasTimeSpan && Duration.Equals(Duration.Forever))
            {
                return;
            }
            Dispatcher.UI.BeginInvoke(delegate
            {
                lock (gate)
                {
                    if (thisRun != run || state != ClockState.Active)
                    {
                        return;
                    }
                    state = ClockState.Filling;
                }
                RaiseCompleted();
            });
        }

        public void Stop()
        {
            lock (gate)
            {
                run++;
                state = ClockState.Stopped;
            }
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }

        public void SkipToFill()
        {
        }

        public ClockState GetCurrentState()
        {
            lock (gate)
            {
                return state;
            }
        }
    }
}
