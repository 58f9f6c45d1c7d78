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
        public bool Handled { get; set; }
    }

    public sealed class ManipulationDelta
    {
        public Point Translation { get; set; }
    }

    public sealed class ManipulationVelocities
    {
        public Point LinearVelocity { get; set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs, IHandledEventArgs
    {
        public bool Handled { get; set; }

        public UIElement ManipulationContainer { get; set; }

        public Point ManipulationOrigin { get; set; }

        /// <summary>
        /// Both Complete methods are empty in this stub, so calling one does not end the
        /// manipulation as it does in Silverlight. The host must raise ManipulationCompleted
        /// itself.
        /// </summary>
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
        }

        public bool Handled { get; set; }

        public UIElement ManipulationContainer { get; set; }

        public Point ManipulationOrigin { get; set; }

        public ManipulationDelta CumulativeManipulation { get; set; }

        public ManipulationDelta DeltaManipulation { get; set; }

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
    }
}
