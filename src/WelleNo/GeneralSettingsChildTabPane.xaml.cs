/*
 * Loads the saved contact-grouping, notification and audio-device choices into this settings
 * pane's controls, and writes each user change back to the saved settings and the shared
 * GlobalConfiguration values. UpdateView fills the recording and playback combo boxes from the
 * DirectSound device lists once, at construction. After that, a USB device detector raises added
 * and removed events. Each event starts a background thread that compares the live device lists
 * with the combo items and then updates the lists and the saved choice through the Dispatcher.
 * GlobalConfiguration.LoadingAudioSettings is held true while lists are rebuilt, so the combo
 * SelectionChanged handlers skip saving during those changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.DirectX.DirectSound;
using IxleLio.Configuration;
using DraveRo.WebDialerUtils;
using System.Threading;
using System.Windows.Threading;
using DraveRo.Properties;
using WaveLib.AudioMixer;

namespace WelleNo
{
	/// <summary>
	/// Interaction logic for GeneralSettingsChildTabPane.xaml
	/// </summary>
	public partial class GeneralSettingsChildTabPane : UserControl
	{
		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Created and wired in the constructor; StartDetector and StopDetector only forward to it.
		/// </summary>
		private USBDeviceDetector deviceDetector;
		/// <summary>
		/// These guards drop further events of the same kind while a worker of that kind runs, so a
		/// burst of events starts at most one rescan per kind at a time; each worker clears its own
		/// flag at its end.
		/// </summary>
		private bool deviceRemovedThreadRunning;
		private bool deviceAddedThreadRunning;

		public GeneralSettingsChildTabPane()
		{
			// Must run before UpdateView, which writes to the controls this creates.
			this.InitializeComponent();

			// The combo boxes are filled before the detector is wired, so they already hold the
			// lists that the worker threads compare against.
			this.UpdateView();

			deviceDetector = new USBDeviceDetector();
			deviceDetector.OnDeviceAdded += new USBDeviceDetector.DeviceEvent(deviceDetector_OnDeviceAdded);
			deviceDetector.OnDeviceRemoved += new USBDeviceDetector.DeviceEvent(deviceDetector_OnDeviceRemoved);

			deviceDetector.initDetector();
		}

		public void StartDetector()
		{
			deviceDetector.startDetector();
		}

		public void StopDetector()
		{
			deviceDetector.stopDetector();
		}

		/// <summary>
		/// Only sets the guard and starts a thread, so the rescan, including its one-second wait,
		/// does not run on the thread that raised the event.
		/// </summary>
		private void deviceDetector_OnDeviceRemoved()
		{
			if (deviceRemovedThreadRunning == true)
			{
				return;
			}

			deviceRemovedThreadRunning = true;

			Thread thread = new Thread(OnDeviceRemovedThread);
			thread.Start();
		}

		private void OnDeviceRemovedThread()
		{
			// The rescan reads the device lists one second after the event.
			Thread.Sleep(1000);

			// Set before any list changes so the SelectionChanged handlers return early and do not
			// save the selections caused by Clear and the refill.
			GlobalConfiguration.LoadingAudioSettings = true;

			bool captureDeviceRemoved = false;
			bool playbackDeviceRemoved = false;

			CaptureDevicesCollection captureDeviceCollection = new CaptureDevicesCollection();
			// A removal is found only by count. For example, 2 capture devices now against 3 combo
			// items marks the recording list as changed. The combo items belong to the UI thread, so
			// they are counted through the Dispatcher.
			if (captureDeviceCollection.Count < this.cmbRecordingDevices.Dispatcher.Invoke(new Func<int>(() => this.cmbRecordingDevices.Items.Count)))
			{
				captureDeviceRemoved = true;
			}

			DevicesCollection playbackDeviceCollection = new DevicesCollection();
			if (playbackDeviceCollection.Count < this.cmbPlaybackDevices.Dispatcher.Invoke(new Func<int>(() => this.cmbPlaybackDevices.Items.Count)))
			{
				playbackDeviceRemoved = true;
			}
			
			// Total of both device lists minus one; for example, 3 capture and 2 playback devices
			// give 4.
			GlobalConfiguration.AudioDeviceCount = captureDeviceCollection.Count + playbackDeviceCollection.Count - 1;

			// Each branch clears the shrunken combo and refills it with the current descriptions.
			// It then selects index 1 and saves that item as the chosen device. When both lists
			// shrank, both are rebuilt in one Dispatcher call.
			if ((captureDeviceRemoved == true) && (playbackDeviceRemoved == true))
			{
				this.cmbPlaybackDevices.Dispatcher.Invoke(new Action(() =>
				{
					GlobalConfiguration.AreSoundDevicesUpdated = true;

					this.cmbRecordingDevices.Items.Clear();
					foreach (DeviceInformation info in captureDeviceCollection)
					{
						this.cmbRecordingDevices.Items.Add(info.Description);
					}
					this.cmbRecordingDevices.SelectedIndex = 1;

					this.cmbPlaybackDevices.Items.Clear();
					foreach (DeviceInformation info in playbackDeviceCollection)
					{
						this.cmbPlaybackDevices.Items.Add(info.Description);
					}
					this.cmbPlaybackDevices.SelectedIndex = 1;

					GlobalConfiguration.PlaybackDevice = this.cmbPlaybackDevices.Items[1] as string;
					// Cleared only after SelectedIndex is set, so the handler skipped that change,
					// and the explicit save below stores the choice instead.
					GlobalConfiguration.LoadingAudioSettings = false;

					GlobalConfiguration.CaptureDevice = this.cmbRecordingDevices.Items[1] as string;

					Settings.Default.PlaybackDevice = GlobalConfiguration.PlaybackDevice;
					Settings.Default.CaptureDevice = GlobalConfiguration.CaptureDevice;
					Settings.Default.Save();
				}));
			}
			else if (captureDeviceRemoved == true)
			{
				this.cmbRecordingDevices.Dispatcher.Invoke(new Action(() =>
				{
					GlobalConfiguration.AreSoundDevicesUpdated = true;

					this.cmbRecordingDevices.Items.Clear();
					foreach (DeviceInformation info in captureDeviceCollection)
					{
						this.cmbRecordingDevices.Items.Add(info.Description);
					}
					this.cmbRecordingDevices.SelectedIndex = 1;
					GlobalConfiguration.LoadingAudioSettings = false;

					GlobalConfiguration.CaptureDevice = this.cmbRecordingDevices.Items[1] as string;

					Settings.Default.CaptureDevice = GlobalConfiguration.CaptureDevice;
					Settings.Default.Save();
				}));
			}
			else if (playbackDeviceRemoved == true)
			{
				this.cmbPlaybackDevices.Dispatcher.Invoke(new Action(() =>
				{
					GlobalConfiguration.AreSoundDevicesUpdated = true;

					this.cmbPlaybackDevices.Items.Clear();
					foreach (DeviceInformation info in playbackDeviceCollection)
					{
						this.cmbPlaybackDevices.Items.Add(info.Description);
					}
					this.cmbPlaybackDevices.SelectedIndex = 1;
					GlobalConfiguration.LoadingAudioSettings = false;

					GlobalConfiguration.PlaybackDevice = this.cmbPlaybackDevices.Items[1] as string;

					Settings.Default.PlaybackDevice = GlobalConfiguration.PlaybackDevice;
					Settings.Default.Save();
				}));
			}

			// Reset on the worker thread as well, so the flag is cleared even when no list shrank
			// and no branch ran.
			GlobalConfiguration.LoadingAudioSettings = false;
			deviceRemovedThreadRunning = false;
		}

		/// <summary>
		/// Uses the same single-worker guard as the removal handler, with its own flag.
		/// </summary>
		private void deviceDetector_OnDeviceAdded()
		{
			if (deviceAddedThreadRunning == true)
			{
				return;
			}

			deviceAddedThreadRunning = true;

			Thread thread = new Thread(OnDeviceAddedThread);
			thread.Start();
		}

		private void OnDeviceAddedThread()
		{
			Thread.Sleep(1000);

			GlobalConfiguration.LoadingAudioSettings = true;

			bool captureDeviceAdded = false;
			string captureDeviceName = string.Empty;
			// Starts at -1 so the first increment gives 0. For example, with combo items A, B and
			// devices A, B, C, the loop stops at C with index 2.
			int captureDeviceIndex = -1;
			CaptureDevicesCollection captureDeviceCollection = new CaptureDevicesCollection();
			foreach (DeviceInformation info in captureDeviceCollection)
			{
				// The index is raised before the check, so it ends at the position of the first
				// description not yet in the combo box. Only that first new device is added for
				// each list. The combo items belong to the UI thread, so they are searched through
				// the Dispatcher.
				captureDeviceIndex++;
				
				int result = this.cmbRecordingDevices.Dispatcher.Invoke(new Func<int>(() => this.cmbRecordingDevices.Items.IndexOf(info.Description)));
				if (result < 0)
				{
					captureDeviceAdded = true;
					captureDeviceName = info.Description;
					break;
				}
			}

			bool playbackDeviceAdded = false;
			string playbackDeviceName = string.Empty;
			int playbackDeviceIndex = -1;
			DevicesCollection playbackDeviceCollection = new DevicesCollection();
			foreach (DeviceInformation info in playbackDeviceCollection)
			{
				playbackDeviceIndex++;
				
				int result = this.cmbPlaybackDevices.Dispatcher.Invoke(new Func<int>(() => this.cmbPlaybackDevices.Items.IndexOf(info.Description)));
				if (result < 0)
				{
					playbackDeviceAdded = true;
					playbackDeviceName = info.Description;
					break;
				}
			}

			// Same count rule as in the removal worker: both lists together minus one.
			GlobalConfiguration.AudioDeviceCount = captureDeviceCollection.Count + playbackDeviceCollection.Count - 1;

			// Each branch inserts the new name at its position in the device list, selects it and
			// saves it as the chosen device. That position lines up with the combo when the
			// earlier items match the device order.
			if ((captureDeviceAdded == true) && (playbackDeviceAdded == true))
			{
				this.cmbPlaybackDevices.Dispatcher.Invoke(new Action(() => {

					GlobalConfiguration.AreSoundDevicesUpdated = true;

					this.cmbPlaybackDevices.Items.Insert(playbackDeviceIndex, playbackDeviceName);
					this.cmbPlaybackDevices.SelectedIndex = playbackDeviceIndex;

					this.cmbRecordingDevices.Items.Insert(captureDeviceIndex, captureDeviceName);
					this.cmbRecordingDevices.SelectedIndex = captureDeviceIndex;

					GlobalConfiguration.PlaybackDevice = playbackDeviceName;
					GlobalConfiguration.LoadingAudioSettings = false;

					GlobalConfiguration.CaptureDevice = captureDeviceName;

					Settings.Default.PlaybackDevice = GlobalConfiguration.PlaybackDevice;
					Settings.Default.CaptureDevice = GlobalConfiguration.CaptureDevice;
					Settings.Default.Save();

				}));
			}
			else if (playbackDeviceAdded == true)
			{
				this.cmbPlaybackDevices.Dispatcher.Invoke(new Action(() => {

					GlobalConfiguration.AreSoundDevicesUpdated = true;

					this.cmbPlaybackDevices.Items.Insert(playbackDeviceIndex, playbackDeviceName);
					this.cmbPlaybackDevices.SelectedIndex = playbackDeviceIndex;
					// Cleared after the selection is made, so the handler did not save that
					// change; the save below does.
					GlobalConfiguration.LoadingAudioSettings = false;

					GlobalConfiguration.PlaybackDevice = playbackDeviceName;

					Settings.Default.PlaybackDevice = GlobalConfiguration.PlaybackDevice;
					Settings.Default.Save();
					
				}));
			}
			else if (captureDeviceAdded == true)
			{
				this.cmbRecordingDevices.Dispatcher.Invoke(new Action(() => {

					GlobalConfiguration.AreSoundDevicesUpdated = true;

					this.cmbRecordingDevices.Items.Insert(captureDeviceIndex, captureDeviceName);
					this.cmbRecordingDevices.SelectedIndex = captureDeviceIndex;
					GlobalConfiguration.LoadingAudioSettings = false;

					GlobalConfiguration.CaptureDevice = captureDeviceName;

					Settings.Default.CaptureDevice = GlobalConfiguration.CaptureDevice;
					Settings.Default.Save();	
				}));
			}

			// Covers the case where no new device was found in either list.
			GlobalConfiguration.LoadingAudioSettings = false;
			deviceAddedThreadRunning = false;
		}

		/// <summary>
		/// Copies the saved settings into GlobalConfiguration and the controls, then fills both
		/// audio lists and resolves which device is selected in each.
		/// </summary>
		private void UpdateView()
		{
			// A stored 0 means Status and any other value means Gateways;
			// cmbGroupContacts_SelectionChanged writes back the enum cast to int.
			if (Settings.Default.Groupby == 0)
			{
				GlobalConfiguration.ContactsGroupingOrder = GlobalConfiguration.ContactsGrouping.Status;
			}
			else
			{
				GlobalConfiguration.ContactsGroupingOrder = GlobalConfiguration.ContactsGrouping.Gateways;
			}
			GlobalConfiguration.ShowOfflineContacts = Settings.Default.ShowOffline;

			if (GlobalConfiguration.ContactsGroupingOrder == GlobalConfiguration.ContactsGrouping.Status)
			{
				this.cmbGroupContacts.SelectedIndex = 0;
			}
			else
			{
				this.cmbGroupContacts.SelectedIndex = 1;
			}
			this.chkShowOfflineContacts.IsChecked = GlobalConfiguration.ShowOfflineContacts;

			this.cbNotificationStatus.IsChecked = Settings.Default.ShowNotificationStatus;
			this.cbNotificationMessage.IsChecked = Settings.Default.ShowNotificationMessage;

			this.cbSoundNotification.IsChecked = Settings.Default.PlaySoundNotification;

			try
			{
				// Held true while items are added and selected, so the SelectionChanged handlers
				// do not save during the fill.
				GlobalConfiguration.LoadingAudioSettings = true;

				GlobalConfiguration.PlaybackDevice = Settings.Default.PlaybackDevice;
				GlobalConfiguration.CaptureDevice = Settings.Default.CaptureDevice;

				// The mixer names of the current recording and playback devices serve as the match
				// when no device name is saved.
				Mixers mixers = new Mixers();
				string playbackMixerName = mixers.Playback.DeviceDetail.MixerName;
				string captureMixerName = mixers.Recording.DeviceDetail.MixerName;

				CaptureDevicesCollection captureDeviceCollection = new CaptureDevicesCollection();

				int index = 0;
				bool found = false;
				// Every description is added. Selection goes to an entry containing the saved
				// name, or the mixer name when none is saved, and a later match overwrites an
				// earlier one. For example, saved "USB" with entries "USB Mic" and "Headset USB"
				// selects index 1.
				foreach (DeviceInformation info in captureDeviceCollection)
				{
					this.cmbRecordingDevices.Items.Add(info.Description);
					if (string.IsNullOrEmpty(GlobalConfiguration.CaptureDevice))
					{
						if (info.Description.IndexOf(captureMixerName) >= 0)
						{
							this.cmbRecordingDevices.SelectedIndex = index;
							found = true;
						}
					}
					else
					{
						if (info.Description.IndexOf(GlobalConfiguration.CaptureDevice) >= 0)
						{
							this.cmbRecordingDevices.SelectedIndex = index;
							found = true;
						}
					}

					index++;
				}
				// With no saved name or no match, the mixer name becomes the chosen capture device
				// and the selection falls to index 1.
				if ((string.IsNullOrEmpty(GlobalConfiguration.CaptureDevice) == true) || (found == false))
				{
					GlobalConfiguration.CaptureDevice = captureMixerName;
				}
				if (found == false)
				{
					this.cmbRecordingDevices.SelectedIndex = 1;
				}

				DevicesCollection playbackDeviceCollection = new DevicesCollection();

				index = 0;
				found = false;
				foreach (DeviceInformation info in playbackDeviceCollection)
				{
					this.cmbPlaybackDevices.Items.Add(info.Description);
					if (string.IsNullOrEmpty(GlobalConfiguration.PlaybackDevice))
					{
						if (info.Description.IndexOf(playbackMixerName) >= 0)
						{
							this.cmbPlaybackDevices.SelectedIndex = index;
							found = true;
						}
					}
					else
					{
						if (info.Description.IndexOf(GlobalConfiguration.PlaybackDevice) >= 0)
						{
							this.cmbPlaybackDevices.SelectedIndex = index;
							found = true;
						}
					}

					index++;
				}
				// The playback list follows the same rule, using the playback mixer name as the
				// fallback.
				if ((string.IsNullOrEmpty(GlobalConfiguration.PlaybackDevice) == true) || (found == false))
				{
					GlobalConfiguration.PlaybackDevice = playbackMixerName;
				}
				if (found == false)
				{
					this.cmbPlaybackDevices.SelectedIndex = 1;
				}

				// Same count rule as in the worker threads.
				GlobalConfiguration.AudioDeviceCount = (captureDeviceCollection.Count + playbackDeviceCollection.Count) - 1;

				GlobalConfiguration.LoadingAudioSettings = false;

				// Saves the resolved names, so the next load matches them directly instead of
				// falling back.
				Settings.Default.PlaybackDevice = GlobalConfiguration.PlaybackDevice;
				Settings.Default.CaptureDevice = GlobalConfiguration.CaptureDevice;
				Settings.Default.Save();	
			}
			catch (Exception ex)
			{
				logger.ErrorException("Exception occurred while loading the Sound Devices. " + ex.Message + " - " + ex.StackTrace, ex);
				MessageBox.Show("Error occurred while loading the Sound Devices.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);

				// Items added before the exception stay in the list; a placeholder is added only
				// to a combo left empty, so it still shows an entry.
				if (this.cmbRecordingDevices.Items.Count == 0)
				{
					this.cmbRecordingDevices.Items.Add("No recording device found");
					this.cmbRecordingDevices.SelectedIndex = 0;
				}
				if (this.cmbPlaybackDevices.Items.Count == 0)
				{
					this.cmbPlaybackDevices.Items.Add("No playback device found");
					this.cmbPlaybackDevices.SelectedIndex = 0;
				}

				// Cleared so that later user selections are saved by the handlers.
				GlobalConfiguration.LoadingAudioSettings = false;
			}
		}

		private void cmbGroupContacts_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Covers events raised before the named field is assigned, such as during
			// InitializeComponent.
			if (this.cmbGroupContacts == null)
			{
				return;
			}

			if (this.cmbGroupContacts.SelectedIndex == 0)
			{
				GlobalConfiguration.ContactsGroupingOrder = GlobalConfiguration.ContactsGrouping.Status;
			}
			else
			{
				GlobalConfiguration.ContactsGroupingOrder = GlobalConfiguration.ContactsGrouping.Gateways;
			}

			Settings.Default.Groupby = (int)GlobalConfiguration.ContactsGroupingOrder;
			Settings.Default.Save();
		}

		private void cbNotificationMessage_Click(object sender, RoutedEventArgs e)
		{
			// IsChecked is null only in the indeterminate state, and nothing is saved for it.
			if (this.cbNotificationMessage.IsChecked == null)
			{
				return;
			}

			Settings.Default.ShowNotificationMessage = this.cbNotificationMessage.IsChecked.Value;
			Settings.Default.Save();
		}

		private void cbNotificationStatus_Click(object sender, RoutedEventArgs e)
		{
			if (this.cbNotificationStatus.IsChecked == null)
			{
				return;
			}

			Settings.Default.ShowNotificationStatus = this.cbNotificationStatus.IsChecked.Value;
			Settings.Default.Save();
		}

		private void chkShowOfflineContacts_Click(object sender, RoutedEventArgs e)
		{
			if (this.chkShowOfflineContacts.IsChecked == null)
			{
				return;
			}

			// Updates the runtime value as well as the saved setting, unlike the notification
			// boxes, which change only the settings.
			GlobalConfiguration.ShowOfflineContacts = this.chkShowOfflineContacts.IsChecked.Value;

			Settings.Default.ShowOffline = this.chkShowOfflineContacts.IsChecked.Value;
			Settings.Default.Save();
		}

		private void cbSoundNotification_Click(object sender, RoutedEventArgs e)
		{
			if (this.cbSoundNotification.IsChecked == null)
			{
				return;
			}

			Settings.Default.PlaySoundNotification = this.cbSoundNotification.IsChecked.Value;
			Settings.Default.Save();
		}

		private void cmbPlaybackDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.cmbPlaybackDevices == null)
			{
				return;
			}

			// Skips events caused by UpdateView or a worker rebuilding the list, since those code
			// paths save their own result.
			if (GlobalConfiguration.LoadingAudioSettings == true)
			{
				return;
			}

			// As string yields null when nothing is selected, and that null is stored and saved.
			GlobalConfiguration.PlaybackDevice = this.cmbPlaybackDevices.SelectedItem as string;

			Settings.Default.PlaybackDevice = GlobalConfiguration.PlaybackDevice;
			Settings.Default.Save();	}

		private void cmbRecordingDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.cmbRecordingDevices == null)
			{
				return;
			}

			if (GlobalConfiguration.LoadingAudioSettings == true)
			{
				return;
			}

			// Mirrors the playback handler for the recording list.
			GlobalConfiguration.CaptureDevice = this.cmbRecordingDevices.SelectedItem as string;

			Settings.Default.CaptureDevice = GlobalConfiguration.CaptureDevice;
			Settings.Default.Save();
		}
	}
}
