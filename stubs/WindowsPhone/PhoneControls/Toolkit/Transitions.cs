// Stand-in for the Windows Phone Toolkit's page transitions (TurnstileTransition, ITransition): nothing moves; Begin() ends by raising Completed on the UI thread.
using System;
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public enum TurnstileTransitionMode
    {
        ForwardIn,
        ForwardOut,
        BackwardIn,
        BackwardOut
    }

    public interface ITransition
    {
        event EventHandler Completed;

        void Begin();

        void Pause();

        void Stop();
    }

    public class TurnstileTransition
    {
        public TurnstileTransitionMode Mode { get; set; }

        /// <summary>
        /// Mode is ignored here; the toolkit builds a turnstile animation for that mode, which
        /// Pause and Stop then control.
        /// </summary>
        public ITransition GetTransition(UIElement element)
        {
            return new Transition(element);
        }

        private sealed class Transition : ITransition
        {
            private readonly UIElement element;

            public Transition(UIElement element)
            {
                this.element = element;
            }

            public event EventHandler Completed;

            public void Begin()
            {
                element.Dispatcher.BeginInvoke(delegate
                {
                    EventHandler handler = Completed;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                });
            }

            public void Pause()
            {
            }

            public void Stop()
            {
            }
        }
    }
}
