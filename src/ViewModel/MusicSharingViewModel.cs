/*
 * Controls music playback on a DMR from a phone page. It tracks the current song as an index into
 * XnaSongs, shows its cover and its neighbours' covers in three rotating Image slots, and keeps a
 * local elapsed-time counter. Every renderer command goes through one BackgroundWorker: a caller
 * stores a DMROperations value in operation, then calls RunWorkerAsync only when the worker is
 * idle. DMRStartRequest dispatches on that value, and DMRComplete restarts timers or reapplies a
 * deferred AllowSharing change. Three DispatcherTimers drive the counter (1 s poll, 20 ms scrub)
 * and a 1.5 s swipe debounce, while DMREventHandler folds renderer events back into the index and
 * play state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using DlnaApplication.L10n;
using DlnaApplication.Model;
using DlnaApplication.Utils;
using DlnaApplication.View.Controls;
using DlnaApplication.ViewModel.Classes;
using MediaSharing;

namespace DlnaApplication.ViewModel
{
	public class MusicSharingViewModel : PageViewModel
	{

		/// <summary>
		/// Stored in operation before each RunWorkerAsync; DMRStartRequest chooses the renderer
		/// call from it and DMRComplete chooses the follow-up.
		/// </summary>
		private enum DMROperations
		{
			Idle,
			Play,
			Stop,
			PlayPause,
			Next,
			Prev,
			Seek,
			Update
		}

		/// <summary>
		/// Reads the shared sharing status; bindings learn of changes through
		/// MusicSharingViewModel_PropertyChanged, which forwards only "Sharing".
		/// </summary>
		public bool Sharing
		{
			get
			{
                return mydmr.SharingStatus.Sharing;
			}
			set
			{
			}
		}

        /// <summary>
        /// Enabling starts playing songNowplaying if the worker is idle. Disabling first waits for
        /// the worker. If it is still busy, allowSharingPending makes DMRComplete call this setter
        /// again with the stored value. Otherwise it stops playback and resets the counter. The
        /// value is persisted in both cases.
        /// </summary>
        public bool AllowSharing
        {
            get { return allowSharing; }
            set
            {
                if (value)
                {
                    if (!dmrWorker.IsBusy)
                    {
                        // The worker's DoWork handler reads this field, so it must be set before
                        // RunWorkerAsync.
                        operation = DMROperations.Play;
                        // The argument reaches vmPlayContent as the media to play; a null song
                        // makes it load songNowPlayingIndex into the renderer playlist instead.
                        dmrWorker.RunWorkerAsync(songNowplaying);
                    }
                }
                else
                {
                    WaitForDMRWorker();
                    allowSharingPending = dmrWorker.IsBusy; // DMRComplete switches then
                    if (!dmrWorker.IsBusy)
                    {
                        operation = DMROperations.Stop;
                        seekPoller.Stop();
                        ElapsedTime = 0;
                        dmrWorker.RunWorkerAsync();
                    }
                }
                // Stored even when the stop was deferred, so the re-entry from DMRComplete applies
                // the latest choice.
                allowSharing = value;
                AppUtils.SetAllowSharing(allowSharing);
            }
        }

        /// <summary>
        /// Milliseconds, since the poll timer adds 1000 each second. While the view is seeking,
        /// passing the end moves to the next song and going below zero moves to the previous one;
        /// those calls set the counter themselves. Otherwise the value is stored and then clamped
        /// to 0..length. For example, length 200000 and value 200500 while not seeking stores
        /// 200500, which the clamp lowers to 200000.
        /// </summary>
        public int ElapsedTime
        {
            get { return timeElapsed; }
            set
            {
                // If vmNextContent does not advance (renderer state not positive), timeElapsed
                // keeps its old value here.
                if (value >= length && view.isSeeking)
                {
                    vmNextContent();
                }
                else if (value < 0 && view.isSeeking)
                {
                    vmPreviousContent();
                }
                else
                {
                    timeElapsed = value;
                }
                if (timeElapsed > length)
                {
                    timeElapsed = length;
                }
                if (timeElapsed < 0)
                {
                    timeElapsed = 0;
                }
                // Posted to the dispatcher because this setter also runs on the worker thread,
                // during the Update operation. RemainingTime is raised too, because it is derived
                // from this counter.
                if (HasPropertyChanged())
                {
                    
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        SendPropertyChangedEvent("ElapsedTime");
                    });
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        SendPropertyChangedEvent("RemainingTime");
                    });
                }
            }
        }

        /// <summary>
        /// DMRStartRequest sets this false while a renderer call runs and true afterwards, so the
        /// notification is posted rather than raised on the worker thread.
        /// </summary>
        public bool SharingEnabled
        {
            get { return sharingenabled; }
            set
            {
                sharingenabled = value;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    SendPropertyChangedEvent("SharingEnabled");
                });
            }
        }

        /// <summary>
        /// Negative by design of the formula: length 200000 and elapsed 50000 give -150000.
        /// </summary>
        public int RemainingTime
        {
            get { return (length - timeElapsed)*(-1); }
        }

        /// <summary>
        /// Starts at 999999999, so until a real length is set, the clamp in ElapsedTime never caps
        /// the counter.
        /// </summary>
        public int SongLength
        {
            get { return length; }
            set
            {
                length = value;
                if (HasPropertyChanged())
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                                  {
                                                                      SendPropertyChangedEvent("SongLength");
                                                                  });
                }
            }
        }

        /// <summary>
        /// Setting a song also loads its cover at width 480 into whichever Image currently occupies
        /// the middle slot. A null value leaves the image unchanged. Notifications are sent only
        /// when HasPropertyChanged() returns true.
        /// </summary>
        public XnaMusicItem NowPlaying
        {
            get { return songNowplaying; }
            set
            {
                songNowplaying = value;
                if (HasPropertyChanged())
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        SendPropertyChangedEvent("NowPlaying");
                    });
                }
               
                Deployment.Current.Dispatcher.BeginInvoke(() =>
               {
                   if (value != null)
                   {
                       middleImage.Source = GetFastImage(value.MediaId, 480);
                   }

                   if (HasPropertyChanged())
                   {
                       SendPropertyChangedEvent("NowPlayingImage");
                   }

               });
            }
        }

        /// <summary>
        /// These return the three Image objects made in the constructor. The left, middle and right
        /// slots rotate among those same objects, so after a swipe a property may refer to an image
        /// shown in another slot.
        /// </summary>
        public Image NowPlayingImage { get { return nowPlayingImage; } }
        public Image NextPlayingImage { get { return nextImage; } }
        public Image PreviousPlayingImage { get { return previousImage; } }
		
        private uint idNowPlaying;
        private XnaMusicItem songNowplaying;
		/// <summary>
		/// Position in XnaSongs of the displayed song; every step wraps around at both ends of the
		/// list.
		/// </summary>
		private int songNowPlayingIndex;
        public XnaMusicLibrary XnaSongs;
		/// <summary>
		/// Milliseconds added per 20 ms scrub tick: +1000 forward, -1000 rewind, 0 when idle.
		/// </summary>
		private int seekInterval;
		private MusicSharingScreen view;
		private bool loaded;
        /// <summary>
        /// -1 means none. Otherwise it holds an index chosen while the renderer was stopped, which
        /// a later PauseContent/vmPauseContent loads into the renderer.
        /// </summary>
        private int newSongPlayingIndex = -1;
        private int timeElapsed;
        /// <summary>
        /// Position to resume at after a pause or seek; 0 means start of the song.
        /// </summary>
        private int timeElapsedSave;
        private int length = 999999999;
        /// <summary>
        /// Field initialisers run before the constructor body, so this reads the persisted flag
        /// once per instance.
        /// </summary>
        private bool allowSharing = AppUtils.GetAllowSharing();
        private bool sharingenabled = true;
        /// <summary>
        /// Set when AllowSharing was turned off while the worker was still busy; cleared and acted
        /// on in DMRComplete.
        /// </summary>
        private bool allowSharingPending;
        private BackgroundWorker dmrWorker;
        /// <summary>
        /// Read once in the constructor, after which the persisted flag is cleared, so only this
        /// instance opens in now-playing mode.
        /// </summary>
        private bool openNowPlaying;
		private DispatcherTimer seekSyncTimer;
        /// <summary>
        /// Shared across instances and created lazily by GetFastImage for songs without artwork.
        /// </summary>
        private static BitmapImage emptyBitmap;
		/// <summary>
		/// Set when a scrub crossed into another song; SeekStopped then commits that song to the
		/// renderer.
		/// </summary>
		private bool seekSongChanged;
		/// <summary>
		/// Set when a scrub paused a playing renderer, so PlaySeekContent issues a Seek to resume
		/// rather than only saving the position.
		/// </summary>
		private bool isResumePlaying;
		public DispatcherTimer sharingTimer;
		private DispatcherTimer seekPoller;
		/// <summary>
		/// Asks the next poll tick to read the true position from the DMR instead of trusting the
		/// local counter.
		/// </summary>
		private bool pollPosition;
		private DMROperations operation;
        /// <summary>
        /// Raised when a play request is made and cleared by a playing event, by an idle event
        /// after a play start, or by a media error.
        /// </summary>
        public bool swipingNotAllowed;
        public bool playStartedEvent;
        private Image nowPlayingImage;
        private Image nextImage;
        private Image previousImage;
        /// <summary>
        /// Slot references rotated by ImageGoLeft/ImageGoRight; each points at one of the three
        /// Image objects.
        /// </summary>
        private Image leftImage;
        private Image middleImage;
        private Image rightImage;
 
		/// <summary>
		/// Reads and then clears the now-playing flag, and creates the timers (1 s, 20 ms, 1.5 s)
		/// and a worker without progress or cancellation. It also subscribes to the sharing status,
		/// a subscription that ViewUnloaded removes. The slots start as previous/now/next.
		/// </summary>
		public MusicSharingViewModel(Microsoft.Phone.Controls.PhoneApplicationPage page, Dispatcher Dispatcher)
			: base(page, null)
		{
            openNowPlaying = AppUtils.GetOpenNowPlaying();
            AppUtils.SetOpenNowPlaying(false);
			view = (MusicSharingScreen)page;
			seekPoller = new DispatcherTimer();
			seekPoller.Interval = new TimeSpan(0, 0, 0, 1, 0);
			seekPoller.Tick += new EventHandler(seekPoller_Tick);

			seekSyncTimer = new DispatcherTimer();
			seekSyncTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
			seekSyncTimer.Tick += new EventHandler(seekSyncTimer_Tick);

			sharingTimer = new DispatcherTimer();
			sharingTimer.Interval = new TimeSpan(0, 0, 0, 0, 1500);
			sharingTimer.Tick += new EventHandler(sharingTimer_Tick);

			dmrWorker = new BackgroundWorker();
			dmrWorker.WorkerReportsProgress = false;
			dmrWorker.WorkerSupportsCancellation = false;
			dmrWorker.DoWork += new DoWorkEventHandler(DMRStartRequest);
			dmrWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DMRComplete);
           
            mydmr.SharingStatus.PropertyChanged += MusicSharingViewModel_PropertyChanged;

            nowPlayingImage = new Image();
           
            nextImage = new Image();
           
            previousImage = new Image();

            leftImage = previousImage;
            middleImage = NowPlayingImage;
            rightImage = nextImage;
		}

        /// <summary>
        /// Only "Sharing" changes are forwarded to bindings; other status properties are ignored
        /// here.
        /// </summary>
        void MusicSharingViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Sharing")
            {
                if (HasPropertyChanged())
                {
                    SendSharingUpdate();
                }
            }
        }

		/// <summary>
		/// The full set-up runs only while loaded is false, which holds initially and after
		/// BackKeyPressed. Later navigations only resynchronise with the DMR state.
		/// </summary>
		public override void ViewOnNavigatedTo(IDictionary<string, string> args, NavigationEventArgs e)
		{
			base.ViewOnNavigatedTo(args, e);

			if (!loaded)
			{
				try
				{
					// Reset and auto-advance only apply to a fresh session. On a DMRException the
					// page navigates back, but the method does not return and continues below.
					if (!openNowPlaying)
					{
						mydmr.Playlist.Reset(MediaItemBase.MediaExtendedType.Music);
                        mydmr.Playlist.ToggleAutoAdvance(true);
					}
				}
                catch(DMRException)
				{
					view.NavigationService.GoBack();
				}

			    // Opening into now-playing reuses the last library, rebuilding the renderer
			    // playlist from it if it is no longer valid. Otherwise the app resource supplies
			    // the list, falling back to the last library when nothing is selected, and a new
			    // selection is recorded as the last library.
			    if (openNowPlaying && mydmr.SharingStatus.LastNowPlayingLibrary != null)
			    {
					XnaSongs = (XnaMusicLibrary)mydmr.SharingStatus.LastNowPlayingLibrary;
				    if (!mydmr.Playlist.IsPlayListValid())
				    {
					    mydmr.Playlist.SetPlaylist(XnaSongs, mydmr.SharingStatus.LastSuccessfullyShared.MediaId);
				    }
				    view.Rebind();
			    }
			    else
			    {
					XnaSongs = (XnaMusicLibrary)Application.Current.Resources["Music2Data"];
				    if (XnaSongs.SelectedItem == null)
				    {
					    XnaSongs = (XnaMusicLibrary)mydmr.SharingStatus.LastNowPlayingLibrary;
				    }
				    else
				    {
					    mydmr.SharingStatus.LastNowPlayingLibrary = XnaSongs;
				    }
				    view.Rebind();
			    }

				allowSharing = AppUtils.GetAllowSharing();

				SendAllowSharingUpdate();

				try
				{
					if (openNowPlaying)
					{
						// Only a music item can be resumed; anything else navigates back. The
						// linear search maps the shared MediaId to its index, and if it is not
						// found the index keeps its previous value.
						if (mydmr.SharingStatus.LastSuccessfullyShared.MediaType == MediaItemBase.MediaExtendedType.Music && mydmr.SharingStatus.LastNowPlayingLibrary != null)
						{
							idNowPlaying = mydmr.SharingStatus.LastSuccessfullyShared.MediaId;
							ElapsedTime = 0;
							SongLength = (int)((XnaMusicItem)mydmr.SharingStatus.LastSuccessfullyShared).Length;

							for (int i = 0; i < mydmr.SharingStatus.LastNowPlayingLibrary.Count; i++)
							{
								if (idNowPlaying == mydmr.SharingStatus.LastNowPlayingLibrary[i].MediaId)
								{
									songNowPlayingIndex = i;
									break;
								}
							}
						}
						else
						{
							view.NavigationService.GoBack();
						}
					}
					else if (XnaSongs != null && XnaSongs.CurrentMedia != uint.MaxValue)
					{
						idNowPlaying = XnaSongs.SelectedItem.MediaId;
						songNowPlayingIndex = XnaSongs.IndexOf(XnaSongs.SelectedItem);
						songNowPlayingIndex = songNowPlayingIndex >= 0 ? songNowPlayingIndex : 0;
						ElapsedTime = 0;
						SongLength = (int)XnaSongs.SelectedItem.Length;
                        nowPlayingImage.Source = GetFastImage(XnaSongs[songNowPlayingIndex].MediaId, 240);
						XnaSongs.CurrentMedia = XnaSongs[songNowPlayingIndex].MediaId;
					}

					// Neighbour covers wrap: in a 5-song list, index 0 shows song 4 as previous,
					// and index 4 shows song 0 as next.
					if (XnaSongs != null)
					{
						if (songNowPlayingIndex > 0)
						{
                            previousImage.Source = GetFastImage(XnaSongs[songNowPlayingIndex - 1].MediaId, 240);
						}
						else
						{
                            previousImage.Source = GetFastImage(XnaSongs[XnaSongs.Count - 1].MediaId, 240);
						}

						if (songNowPlayingIndex < XnaSongs.Count - 1)
						{
                            nextImage.Source = GetFastImage(XnaSongs[songNowPlayingIndex + 1].MediaId, 240);
						}
						else
						{
                            nextImage.Source = GetFastImage(XnaSongs[0].MediaId, 240);

						}

                        // Passing false refreshes the images without starting the debounce timer,
                        // so loading the page alone does not issue a play.
                        UpdateImagesBindings(false);
					}

				}
                catch(DMRException ex)
				{
					DebugUtils.printExceptionToTrace("Error loading recent songs", ex);
				}

				loaded = true;
				// In now-playing mode the renderer is already playing, so its state is read and
				// polling starts immediately.
				if (openNowPlaying)
				{
					GetDMRState();
                    seekPoller.Start();
				}
			}
			else
			{
				GetDMRState();
			}
		}

		public override void ViewOnNavigatedFrom(NavigationEventArgs e)
		{
			base.ViewOnNavigatedFrom(e);

			seekPoller.Stop();
			seekSyncTimer.Stop();
		}

		/// <summary>
		/// Clearing loaded makes the next ViewOnNavigatedTo redo the full set-up.
		/// </summary>
		public void BackKeyPressed()
		{
			loaded = false;
			seekPoller.Stop();
			seekSyncTimer.Stop();
		}

        /// <summary>
        /// One-shot debounce. UpdateImagesBindings restarts this timer on every swipe, so several
        /// swipes within 1.5 s yield a single Play. No argument is passed, so vmPlayContent loads
        /// songNowPlayingIndex into the renderer playlist. A busy worker makes the timer restart
        /// and retry 1.5 s later.
        /// </summary>
        void sharingTimer_Tick(object sender, EventArgs e)
        {
            sharingTimer.Stop();
            swipingNotAllowed = true;
            playStartedEvent = false;

            if (!dmrWorker.IsBusy)
            {
                operation = DMROperations.Play;
                dmrWorker.RunWorkerAsync();
            }
            else
            {
                sharingTimer.Start();
            }
        }

		/// <summary>
		/// Outside now-playing mode, shows the selected song and, when sharing is allowed, starts
		/// playing it on the DMR.
		/// </summary>
		public override void ViewLoaded()
		{
			if (!openNowPlaying)
			{
                swipingNotAllowed = true;
                NowPlaying = (XnaMusicItem)XnaSongs[songNowPlayingIndex];
                if (allowSharing)
                {
                    seekSyncTimer.Stop();
                    if (!dmrWorker.IsBusy)
                    {
                        operation = DMROperations.Play;
                        dmrWorker.RunWorkerAsync(songNowplaying);
                    }
                }
			}
		}

		public void ViewUnloaded()
		{
			seekPoller.Stop();
			seekSyncTimer.Stop();
            mydmr.SharingStatus.PropertyChanged -= MusicSharingViewModel_PropertyChanged;
		}

		public override void PlayContent(MediaShareMediaItem media)
		{
			seekSyncTimer.Stop();
			if (!dmrWorker.IsBusy)
			{
				operation = DMROperations.Play;
				dmrWorker.RunWorkerAsync(media);
			}
		}

		/// <summary>
		/// Called at the end of a scrub. If playback was not running when the scrub began, only the
		/// position is saved for the next PauseContent. If it was running, a Seek to the scrubbed
		/// position resumes it.
		/// </summary>
		private void PlaySeekContent()
		{
			if (allowSharing)
			{
				if (!isResumePlaying)
				{
					timeElapsedSave = timeElapsed;
				}
				else
				{
					timeElapsedSave = 0;
					isResumePlaying = false;
					WaitForDMRWorker();	
					if (!dmrWorker.IsBusy)
					{
						operation = DMROperations.Seek;
						dmrWorker.RunWorkerAsync(ElapsedTime);
					}
				}
			}
		}

		/// <summary>
		/// Toggles playback. A stopped renderer with a pending index gets PlayPause, which loads
		/// the current song. A stopped renderer without one gets a Seek to the saved position.
		/// Otherwise the position is saved before PlayPause pauses or resumes.
		/// </summary>
		public override void PauseContent()
		{
			if (allowSharing)
			{
				WaitForDMRWorker();
				if (!dmrWorker.IsBusy)
				{
					if ((RendererState)DMR.State == RendererState.Stopped)
					{
						if (newSongPlayingIndex >= 0)
						{
							operation = DMROperations.PlayPause;
							dmrWorker.RunWorkerAsync();
						}
						else
						{
							operation = DMROperations.Seek;
							dmrWorker.RunWorkerAsync(timeElapsedSave);
						}
					}
					else
					{
						operation = DMROperations.PlayPause;
						timeElapsedSave = timeElapsed;
						dmrWorker.RunWorkerAsync();
					}
				}
			}
		}

		/// <summary>
		/// The counter is reset even when the worker is busy or sharing is off. The Prev operation
		/// itself is posted back to the UI thread by DMRStartRequest.
		/// </summary>
		public override void PreviousContent()
		{
			timeElapsedSave = 0;
			ElapsedTime = 0;
			if (!dmrWorker.IsBusy && allowSharing)
			{
				operation = DMROperations.Prev;
				dmrWorker.RunWorkerAsync();
			}
		}

		public override void NextContent()
		{
			timeElapsedSave = 0;
			ElapsedTime = 0;
			if (!dmrWorker.IsBusy && allowSharing)
			{
				operation = DMROperations.Next;
				dmrWorker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Turns off auto-advance so the renderer does not move on during the scrub, and pauses
		/// playing audio. The 20 ms timer then adds 1000 ms per tick, scrubbing at 50 times real
		/// speed. The poll timer is stopped so it does not add time as well.
		/// </summary>
		public void SeekForwardStarted()
		{
			if (!dmrWorker.IsBusy && allowSharing)
			{
				seekSongChanged = false;
                newSongPlayingIndex = -1;
                mydmr.Playlist.ToggleAutoAdvance(false);
			    if ((RendererState) DMR.State != RendererState.Stopped)
				{
					PauseContent();
					isResumePlaying = true;
				}
				seekInterval = 1000;
				seekPoller.Stop();
				seekSyncTimer.Start();
			}
		}

		/// <summary>
		/// Same as the forward scrub but backwards; when the renderer is already stopped, it first
		/// steps to the previous song.
		/// </summary>
		public void SeekRewindStarted()
		{
		if (!dmrWorker.IsBusy && allowSharing)
		{
			seekSongChanged = false;
            newSongPlayingIndex = -1;
            mydmr.Playlist.ToggleAutoAdvance(false);
			if ((RendererState)DMR.State != RendererState.Stopped)
			{
				PauseContent();
				isResumePlaying = true;
			}
			else
			{
				vmPreviousContent();
			}
			seekInterval = -1000;
			seekPoller.Stop();
			seekSyncTimer.Start();
		}
		}

		/// <summary>
		/// If the scrub changed songs, a running renderer is switched to the new index at once. A
		/// stopped renderer instead keeps the index and position pending for the next PauseContent.
		/// PlaySeekContent then resumes or saves the position.
		/// </summary>
		public void SeekStopped()
		{
			view.isSeeking = false;
			seekSyncTimer.Stop();
			seekInterval = 0;
			if (allowSharing)
			{
				WaitForDMRWorker();

				if (!dmrWorker.IsBusy)
				{
					if (seekSongChanged)
					{
						if ((RendererState)DMR.State != RendererState.Stopped)
						{
                            SongLength = (int)NowPlaying.Length;
                            mydmr.Playlist.SetPlayListIndex((uint)songNowPlayingIndex);
						}
						else
						{
							timeElapsedSave = ElapsedTime;
							newSongPlayingIndex = songNowPlayingIndex;
						}
						seekSongChanged = false;
					}
					PlaySeekContent();
				}
			}
		}

		/// <summary>
		/// The poll timer runs only in the Playing state; Transitioning leaves it as it was.
		/// </summary>
		public void SetPlayState(RendererState state)
		{
			view.SetPlayState(state);
			switch (state)
			{
				case RendererState.Paused:
					seekPoller.Stop();
					break;
                case RendererState.Playing:
                    seekPoller.Start();
                    break;
                case RendererState.Transitioning:
                    break;
                case RendererState.Stopped:
					seekPoller.Stop();
					break;
			}
		}

		public override void StopContent()
		{
			if (!dmrWorker.IsBusy)
			{
				operation = DMROperations.Stop;
				seekPoller.Stop();
				seekSyncTimer.Stop();
				dmrWorker.RunWorkerAsync();
			}
		}

		public override void NewContentSelected(MediaShareMediaItem media)
		{
		}

		/// <summary>
		/// Raises notifications for all three images. With startPlaying and sharing allowed, it
		/// restarts the 1.5 s debounce that eventually plays the new song.
		/// </summary>
		internal void UpdateImagesBindings(bool startPlaying = true)
		{

            if (HasPropertyChanged())
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    SendPropertyChangedEvent("NowPlayingImage");
                });

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    SendPropertyChangedEvent("NextPlayingImage");
                });

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    SendPropertyChangedEvent("PreviousPlayingImage");
                });
            }


		    if (allowSharing)
			{
				if (startPlaying)
				{
					sharingTimer.Stop();
					sharingTimer.Start();
				}
			}
		}

		/// <summary>
		/// Swiping left advances one song. Slots rotate left←middle, middle←right, right←old left,
		/// and the recycled image gets the cover of the song after the new current one. For
		/// example, with 3 songs at index 2, the index wraps to 0 and the right slot gets song 1.
		/// </summary>
		public void ImageGoLeft()
		{
            Image tempImg;
            tempImg = leftImage;
            leftImage = middleImage;
            middleImage = rightImage;
            rightImage = tempImg;

            if (XnaSongs != null)
			{
                if (songNowPlayingIndex < XnaSongs.Count - 1)
                {
                    songNowPlayingIndex++;
                }
                else
                {
                    songNowPlayingIndex = 0;
                }
				
                // Setting NowPlaying loads the large cover into the new middle slot.
                NowPlaying = (XnaMusicItem)XnaSongs[songNowPlayingIndex];
                XnaSongs.CurrentMedia = XnaSongs[songNowPlayingIndex].MediaId;
                if (songNowPlayingIndex < XnaSongs.Count - 1)
                {
                    rightImage.Source = GetFastImage(XnaSongs[songNowPlayingIndex + 1].MediaId, 240);
                }
                else if (songNowPlayingIndex == XnaSongs.Count - 1)
                {
                    rightImage.Source = GetFastImage(XnaSongs[0].MediaId, 240);
                }
			}

            UpdateImagesBindings();

		}

        /// <summary>
        /// Mirror of ImageGoLeft: steps back one song with wraparound, and the recycled left slot
        /// gets the cover of the song before the new current one.
        /// </summary>
        public void ImageGoRight()
		{
            Image tempImg;
            tempImg = rightImage;
            rightImage = middleImage;
            middleImage = leftImage;
            leftImage = tempImg;

            if (songNowPlayingIndex > 0)
            {
                songNowPlayingIndex--;
            }
            else if (XnaSongs != null)
            {
                songNowPlayingIndex = XnaSongs.Count - 1;
            }
		    if (XnaSongs != null)
			{
                NowPlaying = (XnaMusicItem)XnaSongs[songNowPlayingIndex];
                XnaSongs.CurrentMedia = XnaSongs[songNowPlayingIndex].MediaId;
			}
            if (songNowPlayingIndex > 0)
            {
                if (XnaSongs != null)
                {
                    leftImage.Source = GetFastImage(XnaSongs[songNowPlayingIndex - 1].MediaId, 240);
                }
            }
            else if (XnaSongs != null)
            {
                leftImage.Source = GetFastImage(XnaSongs[XnaSongs.Count - 1].MediaId, 240);
            }

            UpdateImagesBindings();
		}

		/// <summary>
		/// Runs on the worker thread. With a media item that is an XnaMusicItem, the renderer plays
		/// XnaSongs starting at that MediaId; other types are ignored because the as-cast gives
		/// null. Without an item, the renderer playlist jumps to the current index. DMR and COM
		/// failures are only traced.
		/// </summary>
		private void vmPlayContent(MediaShareMediaItem media)
		{
			try
			{
				if (media != null)
				{
					NowPlaying = media as XnaMusicItem;
					if (NowPlaying != null)
					{
						SongLength = (int)NowPlaying.Length;
						mydmr.Playlist.Play(MediaSharing.MediaType.Music, XnaSongs, media.MediaId);
					}
				}
				else
				{
					mydmr.Playlist.SetPlayListIndex((uint)songNowPlayingIndex);
					ElapsedTime = 0;
					SongLength = (int)NowPlaying.Length;
				}
			}
            catch (DMRException ex)
			{
				DebugUtils.printExceptionToTrace("MSVM: vmPlayContent(),", ex);
			}
			catch (COMException ex)
			{
				DebugUtils.printExceptionToTrace("MSVM: vmPlayContent(),", ex);
			}
		}

		private void vmStopContent()
		{
			try
			{
				mydmr.Playlist.IgnoreStopEvent = true;
				mydmr.Stop();
			}
            catch (DMRException ex)
			{
				DebugUtils.printExceptionToTrace("MSVM: vmStopContent(),", ex);
			}
			catch (COMException ex)
			{
				DebugUtils.printExceptionToTrace("MSVM: vmStopContent(),", ex);
			}
		}

		/// <summary>
		/// The action depends on the renderer state. If paused with a pending index, it loads that
		/// track and seeks to the saved position when that position is positive. If paused without
		/// one, it resumes and asks for a position resync. If stopped, it loads the current index.
		/// If playing, it pauses. Any failure sets pollPosition so the next tick rereads the true
		/// position.
		/// </summary>
		private void vmPauseContent()
		{
		try
		{
			if ((RendererState)DMR.State == RendererState.Paused)
			{
				if (newSongPlayingIndex >= 0)
				{
					mydmr.Playlist.SetPlayListIndex((uint)newSongPlayingIndex);
					newSongPlayingIndex = -1;
					if (timeElapsedSave > 0)
					{
						DMR.Seek(timeElapsedSave);
						timeElapsedSave = 0;
					}
				}
				else
				{
					DMR.Play();
                    pollPosition = true;
                    SongLength = (int)songNowplaying.Length;
				}
			}
			else
			{
				if ((RendererState)DMR.State == RendererState.Stopped)
				{
					mydmr.Playlist.SetPlayListIndex((uint)songNowPlayingIndex);
					newSongPlayingIndex = -1;
				}
				else
				{
					DMR.Pause();
				}
			}
		}
        catch(DMRException ex)
		{
            DebugUtils.printExceptionToTrace("MSVM: vmPauseContent(),", ex);
            pollPosition = true;
		}
		catch(COMException ex)
		{
			DebugUtils.printExceptionToTrace("MSVM: vmPauseContent(),", ex);
            pollPosition = true;
		}
        catch(NullReferenceException ex)
        {
            DebugUtils.printExceptionToTrace("MSVM: vmPauseContent(),", ex);
            pollPosition = true;
        }      
    	}

		/// <summary>
		/// On success the counter takes the target and auto-advance, turned off when the scrub
		/// began, is restored; on failure only a resync is requested.
		/// </summary>
		private void vmSeekContent(int target)
		{
			try
			{
				DMR.Seek(target);
				ElapsedTime = target;
                mydmr.Playlist.ToggleAutoAdvance(true);
			}
            catch(DMRException ex)
			{
                DebugUtils.printExceptionToTrace("MSVM: vmSeekContent(),", ex);
                pollPosition = true;
			}
			catch(COMException ex)
			{
				DebugUtils.printExceptionToTrace("MSVM: vmSeekContent(),", ex);
                pollPosition = true;
			}
		}

		/// <summary>
		/// A failed read reports 0, which the Update operation then writes into ElapsedTime.
		/// </summary>
		private static void vmUpdatePlaytime(out int playtime)
		{
			try
			{
				DMR.UpdatePlaytime(out playtime);
			}
            catch(DMRException ex)
			{
				DebugUtils.printExceptionToTrace("MSVM: vmUpdatePlaytime(),", ex);
				playtime = 0;
			}
			catch(COMException ex)
			{
				DebugUtils.printExceptionToTrace("MSVM: vmUpdatePlaytime(),", ex);
				playtime = 0;
			}
		}

		/// <summary>
		/// Reached from the ElapsedTime setter during a scrub and, through the dispatcher, from the
		/// Next operation. Only a positive state value allows advancing, and a failed read gives
		/// -1. When not seeking, the new index goes to the renderer now, or is kept pending if the
		/// renderer is stopped. During a scrub it is only flagged for SeekStopped.
		/// </summary>
		private void vmNextContent()
		{
			int playstate = 0;

			try
			{
				playstate = (int)DMR.State;
			}
            catch(DMRException ex)
			{
				DebugUtils.printExceptionToTrace("MSVM: vmNextContent(),", ex);
				playstate = -1;
			}
			catch (COMException ex)
			{
				DebugUtils.printExceptionToTrace("MSVM: vmNextContent(),", ex);
				playstate = -1;
			}

			int count = XnaSongs.Count;
			if (songNowPlayingIndex <= count - 1 && playstate > 0)
			{
				if (songNowPlayingIndex < count - 1)
				{
					songNowPlayingIndex++;
				}
				else
				{
					songNowPlayingIndex = 0;
				}
				NowPlaying = (XnaMusicItem)XnaSongs[songNowPlayingIndex];
				ElapsedTime = 0;
                if (view.isSeeking == false)
                {
                    SongLength = (int)NowPlaying.Length;
                    if ((RendererState)DMR.State == RendererState.Stopped)
                    {
                        newSongPlayingIndex = songNowPlayingIndex;
                    }
                    else
                    {
                        mydmr.Playlist.SetPlayListIndex((uint)songNowPlayingIndex);
                    }
                }
				else
				{
					seekSongChanged = true;
				}
			}
		}

		/// <summary>
		/// At index 0 while scrubbing, it stays on the first song and stops the scrub timer instead
		/// of wrapping; when not scrubbing it wraps to the last song.
		/// </summary>
		private void vmPreviousContent()
		{
			int playstate = 0;

			try
			{
				playstate = (int)DMR.State;
			}
            catch(DMRException ex)
			{
				DebugUtils.printExceptionToTrace("MSVM: vmPreviousContent(),", ex);
				playstate = -1;
			}
			catch (COMException ex)
			{
				DebugUtils.printExceptionToTrace("MSVM: vmPreviousContent(),", ex);
				playstate = -1;
			}

			int itemcount = XnaSongs.Count;
			if (songNowPlayingIndex >= 0 && songNowPlayingIndex < itemcount && playstate > 0)
			{
				if (songNowPlayingIndex > 0)
				{
					songNowPlayingIndex--;
				}
				else
				{
					if (view.isSeeking)
					{
						seekSyncTimer.Stop();
					}
					else
					{
						songNowPlayingIndex = itemcount - 1;
					}
				}
				NowPlaying = (XnaMusicItem)XnaSongs[songNowPlayingIndex];
				if (view.isSeeking == false)
				{
					ElapsedTime = 0;
					SongLength = (int)NowPlaying.Length;
					if ((RendererState)DMR.State == RendererState.Stopped)
					{
						newSongPlayingIndex = songNowPlayingIndex;
					}
					else
					{
						mydmr.Playlist.SetPlayListIndex((uint)songNowPlayingIndex);
					}
				}
				else
				{
					SongLength = (int)NowPlaying.Length;
					ElapsedTime = SongLength - 1;
					seekSongChanged = true;
				}
			}
		}

		/// <summary>
		/// Advances the local counter by one second per tick. When a resync is requested and the
		/// worker is idle, it queues an Update and stops itself so that local ticks do not overlap
		/// the read; DMRComplete restarts it.
		/// </summary>
		void seekPoller_Tick(object sender, EventArgs e)
		{
			ElapsedTime += 1000;
			if (pollPosition && !dmrWorker.IsBusy)
			{
				pollPosition = false;
				operation = DMROperations.Update;
				seekPoller.Stop();
				dmrWorker.RunWorkerAsync();
			}
		}

		void seekSyncTimer_Tick(object sender, EventArgs e)
		{
			ElapsedTime += seekInterval;
		}

		/// <summary>
		/// Handles renderer events that the base connect handler does not consume: state changes,
		/// media errors and connection changes.
		/// </summary>
		protected override void DMREventHandler(DMREvent dmrEvent, PropertyChangedEventArgs args)
		{
			if (!HandleZuneConnect(dmrEvent, args))
			{
				if (args.PropertyName == "DMRState")
				{
					uint state = (uint)dmrEvent.Data;

					// DMR State Changed
					switch (state)
					{
						case DMR.STATE_IDLE:
							{
								SetPlayState(RendererState.Stopped);
								ElapsedTime = 0;
                                // Swiping is re-enabled on idle only if a playing event arrived
                                // since sharingTimer_Tick cleared playStartedEvent.
                                if (swipingNotAllowed && playStartedEvent)
                                {
                                    swipingNotAllowed = false;
                                }
							}
							break;
						case DMR.STATE_PLAYING:
							{
								try
								{
                                    playStartedEvent = true;
                                    if (swipingNotAllowed)
                                    {
                                        swipingNotAllowed = false;
                                    }
                                    pollPosition = true;
                                    SetPlayState(RendererState.Playing);
                                    SendAllowSharingUpdate();
									// The renderer may have auto-advanced, so its playlist index
									// wins. A uint too large for int becomes negative after the
									// unchecked cast and is ignored. An index outside XnaSongs
									// throws ArgumentOutOfRangeException, which is swallowed and
									// leaves the display unchanged.
									int actualPlayIndex = (int)mydmr.Playlist.GetRendererPlaylistIndex();
					
									if (actualPlayIndex >= 0 && actualPlayIndex != songNowPlayingIndex)
									{
										songNowPlayingIndex = actualPlayIndex;
										NowPlaying = (XnaMusicItem)XnaSongs[songNowPlayingIndex];
										ElapsedTime = 0;
										SongLength = (int)NowPlaying.Length;
									}
								}
								catch (ArgumentOutOfRangeException)
								{
								}
							}
							break;
						case DMR.STATE_PAUSED:
							{
								SetPlayState(RendererState.Paused);
							}
							break;
						// A stopped renderer is shown in the paused state, which also stops the
						// poll timer.
						case DMR.STATE_STOPPED:
							{
								SetPlayState(RendererState.Paused);
							}
							break;
						case DMR.STATE_TRACK_END:
							{
								// The counter restarts at each track end; a following playing
								// event updates the song.
								ElapsedTime = 0;
							}
							break;
						default:
							{
							}
							break;
					}
				}
				else if (args.PropertyName == "DMRMediaError")
				{
					uint errorcode = (uint)dmrEvent.Data;

                    // A media error shows the stopped state and lets the user swipe again.
                    SetPlayState(RendererState.Stopped);
					if (swipingNotAllowed)
					{
						swipingNotAllowed = false;
					}
				}
				else if (args.PropertyName == "DMRConnection")
				{
					// DMR Connection Status Changed (Invalid IP, Connect, Disconnect)
					DMRConnection dmrConnection = (DMRConnection)dmrEvent.Data;
				    // The failure dialog is shown only while this page is in the foreground;
				    // playback is then shown as stopped.
				    if (dmrConnection.Error != DMRConnection.ErrorType.none && this.InForeground)
				    {
				        MainPage.Show(
				            AppResources.NwwpDLNAConnectionFailedText,
				            AppResources.NwwpDLNAConnectToAnotherDeviceText,
				            AppResources.NwwpDLNAOkButtonText,
				            AppResources.NwwpDLNASetupButtonText,
				            115, 475, 23);

				        this.SetPlayState(RendererState.Stopped);
				    }
				}
			}
		}

		/// <summary>
		/// Resynchronises the view with the DMR when loading into now-playing or returning to the
		/// page. Only the playing and paused states are carried over. The current song comes from
		/// the last shared item, or from the first id in the renderer playlist string matched
		/// against XnaSongs. Format, COM and cast failures are swallowed and leave the view
		/// unchanged.
		/// </summary>
		private void GetDMRState()
		{
			uint state = 0;
			try
			{
				state = DMR.State;
				if (state == DMR.STATE_PLAYING || state == DMR.STATE_PAUSED)
				{
					pollPosition = true;
					string pout;
					MediaSharing.MediaType type;
					if (openNowPlaying && mydmr.SharingStatus.LastSuccessfullyShared != null)
					{
						type = (MediaSharing.MediaType)mydmr.SharingStatus.LastSuccessfullyShared.MediaType;
						if (type == MediaSharing.MediaType.Music)
						{
							NowPlaying = (XnaMusicItem)mydmr.SharingStatus.LastSuccessfullyShared;
						}
					}
					else
					{
						DMRPlaylist.PlaylistGet(out pout, out type);
						uint[] mediaIds = MediaComConverters.StringToArrayUInt32(pout);
						for (int i = 0; i < XnaSongs.Count; i++)
						{
							if (XnaSongs[i].MediaId == mediaIds[0])
							{
								XnaSongs.CurrentMedia = XnaSongs[i].MediaId;
								NowPlaying = (XnaMusicItem)XnaSongs[i];
								break;
							}
						}
					}

					if (type == MediaSharing.MediaType.Music)
					{
						SetPlayState((RendererState)state);
					}
					else
					{
						SetPlayState(RendererState.Stopped);
					}
				}
				else
				{
					SetPlayState(RendererState.Stopped);
				}
			}
			catch (FormatException){}
			catch (COMException){}
			catch (InvalidCastException){}
		}

		/// <summary>
		/// Runs on the worker thread and disables the sharing controls for the duration of the
		/// call. Next and Prev are posted to the UI thread (see the note below), so the worker can
		/// finish before they run. Update writes the read position into ElapsedTime, whose setter
		/// posts its notifications.
		/// </summary>
		private void DMRStartRequest(object sender, DoWorkEventArgs e)
		{
            SharingEnabled = false;
            switch (this.operation)
			{
				case DMROperations.Play:
					vmPlayContent((XnaMusicItem)e.Argument);
					break;
				
				case DMROperations.PlayPause:
					vmPauseContent();
					break;

				case DMROperations.Stop:
					vmStopContent();
					break;

				case DMROperations.Next:
					Deployment.Current.Dispatcher.BeginInvoke(() => vmNextContent()); // the index is changed on the UI thread only, as swipes and seeks do
					break;

				case DMROperations.Prev:
					Deployment.Current.Dispatcher.BeginInvoke(() => vmPreviousContent());
					break;

				case DMROperations.Seek:
					vmSeekContent((int)e.Argument);
					break;

				case DMROperations.Update:
					int curTime = 0;
					vmUpdatePlaytime(out curTime);
					ElapsedTime = curTime;
					break;
			}
			SharingEnabled = true;
		}

		/// <summary>
		/// Follow-up once the worker has finished. After Play, the playing state is shown unless
		/// sharing has ended. After Stop, the stopped state is shown. Seek and Update restart the
		/// poll timer that was stopped for them. Finally, an AllowSharing change deferred while the
		/// worker was busy is reapplied.
		/// </summary>
		private void DMRComplete(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				SharingEnabled = true; // DMRStartRequest ended on the exception before enabling the controls again
			}
			switch (operation)
			{
				case DMROperations.Play:
					{
						if (mydmr.SharingStatus.State != DMRSharingStatus.ShareState.NotSharing)
						{
							SetPlayState(RendererState.Playing);
						}
					}
					break;
				case DMROperations.Stop:
					{
						SetPlayState(RendererState.Stopped);
					}
					break;

				case DMROperations.Seek:
					{
						seekPoller.Start();
					}
					break;
				case DMROperations.Update:
					{
						seekPoller.Start();
					}
					break;
			}

			if (allowSharingPending)
			{
				allowSharingPending = false;
				AllowSharing = allowSharing;
			}
		}
		/// <summary>
		/// Posted to the dispatcher because the sharing status may change off the UI thread.
		/// </summary>
		private void SendSharingUpdate()
		{
			if (HasPropertyChanged())
			{
				Deployment.Current.Dispatcher.BeginInvoke(() =>
				{
					SendPropertyChangedEvent("Sharing");
				});
			}
		}

        private void SendAllowSharingUpdate()
        {
            if (HasPropertyChanged())
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    SendPropertyChangedEvent("AllowSharing");
                });
            }
        }

        /// <summary>
        /// Artwork arrives as a string. A non-empty string is converted to a memory stream and
        /// decoded into a new bitmap, while an empty one yields the shared placeholder, created on
        /// first use.
        /// </summary>
        private static BitmapImage GetFastImage(uint mediaId, double maxWidth)
        {
            string imgData;
            MediaComBridge.mediaShareInterface.GetImage(mediaId, ArtSize.Normal, out imgData);

            BitmapImage bitmap;
            if (imgData.Length > 0)
            {
                MemoryStream artworkStream = MediaComConverters.StringToMS(imgData);
                bitmap = new BitmapImage();
                bitmap.SetSource(artworkStream);
            }
            else
            {
                if (emptyBitmap == null)
                {
                    emptyBitmap = new BitmapImage(new Uri("/Icons/album_240x240.png", UriKind.Relative));
                }
                bitmap = emptyBitmap;
            }
            return bitmap;
        }
        
        /// <summary>
        /// Waits in 200 ms steps for at most 60 steps, about 12 s, and returns at once on the
        /// dispatcher thread. Callers must still check IsBusy afterwards, since the worker may not
        /// have finished.
        /// </summary>
        private void WaitForDMRWorker()
        {
            int waitCount = 0;
            // The worker is done only once its completion has run on the UI thread, so that thread cannot wait for it
            while (dmrWorker.IsBusy && waitCount < 60 && !IsDispatcherThread())
            {
                Thread.Sleep(200);
                waitCount++;
            }
        }
    }
}
