// Stand-in for Silverlight for Windows Phone's touch input (System.Windows.Input): gesture and manipulation event args, settable so the host and tests can raise them.
using System;

namespace System.Windows.Input
{
    internal interface IHandledEventArgs
    {
        bool Handled { get; }
    }

    /// <summary>Tap, DoubleTap and Hold.</summary>
    public class GestureEventArgs : RoutedEventArgs, IHandledEventArgs
    {
        public GestureEventArgs()
        {
        }

        public bool Handled { get; set; }

        /// <summary>Where the gesture happened (settable by tests); GetPosition returns it whatever the element.</summary>
        public Point Position { get; set; }

        public Point GetPosition(UIElement relativeTo)
        {
            return Position;
        }
    }

    public sealed class ManipulationDelta
    {
        public ManipulationDelta()
        {
            Scale = new Point(1, 1);
        }

        public Point Translation { get; set; }

        public Point Scale { get; set; }
    }

    public sealed class ManipulationVelocities
    {
        public Point LinearVelocity { get; set; }

        public Point ExpansionVelocity { get; set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs, IHandledEventArgs
    {
        public ManipulationStartedEventArgs()
        {
        }

        public bool Handled { get; set; }

        public UIElement ManipulationContainer { get; set; }

        public Point ManipulationOrigin { get; set; }

        public void Complete()
        {
        }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs, IHandledEventArgs
    {
        public ManipulationDeltaEventArgs()
        {
            CumulativeManipulation = new ManipulationDelta();
            DeltaManipulation = new ManipulationDelta();
            Velocities = new ManipulationVelocities();
        }

        public bool Handled { get; set; }

        public UIElement ManipulationContainer { get; set; }

        public Point ManipulationOrigin { get; set; }

        public ManipulationDelta CumulativeManipulation { get; set; }

        public ManipulationDelta DeltaManipulation { get; set; }

        public ManipulationVelocities Velocities { get; set; }

        public bool IsInertial { get; set; }

        public void Complete()
        {
        }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs, IHandledEventArgs
    {
        public ManipulationCompletedEventArgs()
        {
            TotalManipulation = new ManipulationDelta();
            FinalVelocities = new ManipulationVelocities();
        }

        public bool Handled { get; set; }

        public UIElement ManipulationContainer { get; set; }

        public Point ManipulationOrigin { get; set; }

        public ManipulationDelta TotalManipulation { get; set; }

        public ManipulationVelocities FinalVelocities { get; set; }

        public bool IsInertial { get; set; }
    }
}
