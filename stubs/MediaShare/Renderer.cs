// Stand-in for a DLNA renderer (a TV) on the phone's network, as the engine drives it: it "plays" an item by
// changing state and calling back as a renderer would, and prints one line per change:
//     renderer <name>: <STATE> <item>      item: photo 1003 | video 30000 | music 20001 | external jpeg 12345 bytes
//     renderer <name>: connected | disconnected
//     local server: running on <ssid> | stopped           (printed by the engine)
//
// Read-only view for tests and the host: MediaSharing.Renderers, over the newest MediaShare3:
//     SelectedUdn                 the renderer the app selected (null when none)
//     State                       its RenderState as uint (STOPPED 1, PLAYING 2, TRANSITIONING 3, PAUSED 4; 0 = none selected)
//     ItemType, ItemId            what it shows: Photo/Music/Video and the media ID, or IntegratedPhoto and
//                                 0xFFFFFFFF for an external JPEG; ItemId 0 when nothing is loaded
//     ExternalJpeg                the bytes of that external JPEG (null otherwise)
//     PositionMs                  the position in the item (a running clock while PLAYING)
//     Present                     the UDNs of the renderers the engine sees on the network
//     LocalServerRunning, LocalServerSsid, AllowedNetworks   the phone's own media server
//     CallbacksDelivered          how many callbacks the engine has delivered to the app
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MediaSharing
{
    public static class Renderers
    {
        private static T Read<T>(Func<MediaShare3, T> read, T none)
        {
            MediaShare3 engine = MediaShare3.Current;
            if (engine == null)
            {
                return none;
            }
            lock (engine.Sync)
            {
                return read(engine);
            }
        }

        private static T ReadSelected<T>(Func<Renderer, T> read, T none)
        {
            return Read(delegate(MediaShare3 e) { return e.SelectedRenderer != null ? read(e.SelectedRenderer) : none; }, none);
        }

        public static string SelectedUdn
        {
            get { return ReadSelected(delegate(Renderer r) { return r.Udn; }, null); }
        }

        public static uint State
        {
            get { return ReadSelected(delegate(Renderer r) { return r.State; }, 0u); }
        }

        public static MediaType ItemType
        {
            get { return ReadSelected(delegate(Renderer r) { return r.Current != null ? r.Current.Kind : MediaType.Music; }, MediaType.Music); }
        }

        public static uint ItemId
        {
            get { return ReadSelected(delegate(Renderer r) { return r.Current != null ? r.Current.Id : 0u; }, 0u); }
        }

        public static byte[] ExternalJpeg
        {
            get { return ReadSelected(delegate(Renderer r) { return r.Current != null && r.Current.Jpeg != null ? (byte[])r.Current.Jpeg.Clone() : null; }, null); }
        }

        public static uint PositionMs
        {
            get { return ReadSelected(delegate(Renderer r) { return r.Position; }, 0u); }
        }

        public static string[] Present
        {
            get { return Read(delegate(MediaShare3 e) { return e.Present.Select(r => r.Udn).ToArray(); }, new string[0]); }
        }

        public static bool LocalServerRunning
        {
            get { return Read(delegate(MediaShare3 e) { return e.ServerRunning; }, false); }
        }

        public static string LocalServerSsid
        {
            get { return Read(delegate(MediaShare3 e) { return e.ServerSsid; }, null); }
        }

        public static string[] AllowedNetworks
        {
            get { return Read(delegate(MediaShare3 e) { return e.AllowedNetworks.Select(n => n.Ssid).ToArray(); }, new string[0]); }
        }

        public static int CallbacksDelivered
        {
            get { return Read(delegate(MediaShare3 e) { return e.CallbacksDelivered; }, 0); }
        }
    }

    /// <summary>An item in a renderer's playlist.</summary>
    internal class RendererItem
    {
        public MediaType Kind;
        public uint Id;
        public byte[] Jpeg;
        /// <summary>0 for pictures: they do not end.</summary>
        public uint LengthMs;

        public override string ToString()
        {
            if (Jpeg != null)
            {
                return "external jpeg " + Jpeg.Length + " bytes";
            }
            switch (Kind)
            {
                case MediaType.Photo: return "photo " + Id;
                case MediaType.Video: return "video " + Id;
                default: return "music " + Id;
            }
        }
    }

    /// <summary>The selected renderer. Every member runs under the engine's lock.</summary>
    internal class Renderer
    {
        private readonly MediaShare3 engine;
        private readonly Stopwatch clock = new Stopwatch();
        private long offsetMs;
        private int generation;

        public readonly string Udn;
        public readonly string Name;
        public readonly List<RendererItem> Playlist = new List<RendererItem>();
        public MediaType PlaylistType;
        public RendererItem Current;
        public uint State = (uint)RenderState.STOPPED;

        public Renderer(MediaShare3 engine, string udn, string name)
        {
            this.engine = engine;
            Udn = udn;
            Name = name;
        }

        public uint Position
        {
            get
            {
                if (Current == null)
                {
                    return 0;
                }
                long position = offsetMs + clock.ElapsedMilliseconds;
                if (Current.LengthMs > 0 && position > Current.LengthMs)
                {
                    position = Current.LengthMs;
                }
                return (uint)position;
            }
        }

        private void Rewind(long position, bool run)
        {
            clock.Reset();
            offsetMs = position;
            if (run)
            {
                clock.Start();
            }
        }

        private void SetState(RenderState state)
        {
            uint value = (uint)state;
            if (value == State)
            {
                return;
            }
            State = value;
            Console.WriteLine("renderer " + Name + ": " + state + (Current != null ? " " + Current : ""));
            engine.PostPlayback(delegate(IMSDPlaybackUpdateCallback cb) { cb.RendererStateUpdate(value); });
        }

        /// <summary>A renderer asked to load something new stops what it plays first.</summary>
        private void StopIfActive()
        {
            if (State != (uint)RenderState.STOPPED)
            {
                generation++;
                Rewind(0, false);
                SetState(RenderState.STOPPED);
            }
        }

        public void Reset(MediaType type)
        {
            StopIfActive();
            Playlist.Clear();
            PlaylistType = type;
            Current = null;
        }

        public void Insert(uint index, RendererItem item)
        {
            if (index > Playlist.Count)
            {
                throw MediaShare3.Failure("Playlist index " + index + " is beyond the playlist.");
            }
            Playlist.Insert((int)index, item);
        }

        /// <summary>Loads the item: TRANSITIONING now, PLAYING from the engine thread.</summary>
        public void IndexSet(uint index)
        {
            if (index >= Playlist.Count)
            {
                throw MediaShare3.Failure("Playlist index " + index + " is beyond the playlist.");
            }
            StopIfActive();
            Current = Playlist[(int)index];
            Rewind(0, false);
            SetState(RenderState.TRANSITIONING);
            int expected = ++generation;
            engine.Post(delegate
            {
                lock (engine.Sync)
                {
                    if (engine.SelectedRenderer == this && generation == expected && State == (uint)RenderState.TRANSITIONING)
                    {
                        Rewind(0, true);
                        SetState(RenderState.PLAYING);
                    }
                }
            });
        }

        public void Control(MediaCommand command, int value)
        {
            if (Current == null)
            {
                if (command == MediaCommand.Stop)
                {
                    return;
                }
                throw MediaShare3.Failure("The renderer has nothing loaded.");
            }
            switch (command)
            {
                case MediaCommand.Play:
                    if (State == (uint)RenderState.PAUSED)
                    {
                        clock.Start();
                        SetState(RenderState.PLAYING);
                    }
                    else if (State == (uint)RenderState.STOPPED)
                    {
                        Rewind(0, true);
                        SetState(RenderState.PLAYING);
                    }
                    break;
                case MediaCommand.Pause:
                    if (State == (uint)RenderState.PLAYING || State == (uint)RenderState.TRANSITIONING)
                    {
                        generation++;
                        Rewind(Position, false);
                        SetState(RenderState.PAUSED);
                    }
                    break;
                case MediaCommand.Stop:
                    StopIfActive();
                    break;
                case MediaCommand.Seek:
                    long target = Math.Max(0, value);
                    if (Current.LengthMs > 0)
                    {
                        target = Math.Min(target, Current.LengthMs);
                    }
                    Rewind(target, clock.IsRunning);
                    Console.WriteLine("renderer " + Name + ": " + (RenderState)State + " " + Current + " at " + target + " ms");
                    break;
                default:
                    throw new ArgumentException("Unknown command " + command + ".", "command");
            }
        }

        /// <summary>Called by the engine thread: an item with a length stops when it has run out.</summary>
        public void Tick()
        {
            if (State == (uint)RenderState.PLAYING && Current != null && Current.LengthMs > 0
                && offsetMs + clock.ElapsedMilliseconds >= Current.LengthMs)
            {
                Rewind(0, false);
                SetState(RenderState.STOPPED);
            }
        }

        /// <summary>The engine no longer drives this renderer.</summary>
        public void Drop()
        {
            generation++;
            clock.Stop();
        }
    }
}
