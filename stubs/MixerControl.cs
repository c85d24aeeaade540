// Stand-in for the sound card mixer library. The devices of each role, and whether a playback
// device has sidetone, come from devices.txt beside the program (lines Role|Name[|sidetone]). The
// configuration named by Tag (associations, volumes, sidetone and storage values) is kept in
// <name>.cfg beside the program, read by LoadConfiguration and written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Logger;

namespace MixerControl
{
    public enum StudyAudioDevice { Playback, Microphone, LineIn, Loopback }

    public enum DeviceType { NONE, INPUT, OUTPUT }

    public class AudioDevice
    {
        public DeviceType Type { get; set; }
        public string FullName { get; set; }
        public string DeviceName { get; set; }
        internal bool HasSidetone;

        public override string ToString()
        {
            return DeviceName ?? "";
        }
    }

    public class SetVolumeFailedException : Exception
    {
        public SetVolumeFailedException(string message) : base(message) { }
    }

    public class VolumeChangedEventArgs : EventArgs
    {
        public StudyAudioDevice Device { get; internal set; }
        public float Volume { get; internal set; }
    }

    public class SidetoneChangedEventArgs : EventArgs
    {
        public bool IsSidetoneSupported { get; internal set; }
        public bool IsMuted { get; internal set; }
        public float Volume { get; internal set; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public string Name { get; internal set; }
        public float Value { get; internal set; }
    }

    public class Mixer : IDisposable
    {
        public delegate void VolumeChangedHandler(object sender, VolumeChangedEventArgs arg);
        public delegate void SidetoneChangedHandler(object sender, SidetoneChangedEventArgs arg);
        public delegate void ValueChangedHandler(object sender, ValueChangedEventArgs args);

        public event VolumeChangedHandler VolumeChanged;
        public event SidetoneChangedHandler SidetoneChanged;
        public event ValueChangedHandler StorageValueChanged;

        public object Tag;

        private const float DEFAULT_VOLUME = 0.5f;
        private readonly Dictionary<StudyAudioDevice, List<AudioDevice>> devices = new Dictionary<StudyAudioDevice, List<AudioDevice>>();
        private readonly Dictionary<StudyAudioDevice, AudioDevice> associations = new Dictionary<StudyAudioDevice, AudioDevice>();
        private readonly Dictionary<string, float> volumes = new Dictionary<string, float>();
        private readonly Dictionary<string, float> storage = new Dictionary<string, float>();
        private bool sidetoneMuted = true;
        private float sidetoneVolume = DEFAULT_VOLUME;
        private string configFile;
        private readonly object sync = new object();

        public Mixer()
        {
            foreach (StudyAudioDevice role in Enum.GetValues(typeof(StudyAudioDevice)))
            {
                devices[role] = new List<AudioDevice>();
            }
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.txt");
            foreach (string line in File.ReadAllLines(file))
            {
                string[] p = line.Split('|');
                StudyAudioDevice role;
                if (line.StartsWith("#") || p.Length < 2 || !Enum.TryParse(p[0].Trim(), out role))
                {
                    continue;
                }
                AudioDevice d = new AudioDevice();
                d.DeviceName = d.FullName = p[1].Trim();
                d.Type = (role == StudyAudioDevice.Microphone || role == StudyAudioDevice.LineIn) ? DeviceType.INPUT : DeviceType.OUTPUT;
                d.HasSidetone = p.Length > 2 && p[2].Trim() == "sidetone";
                devices[role].Add(d);
            }
        }

        public List<AudioDevice> GetAudioDevices(StudyAudioDevice role)
        {
            return devices[role];
        }

        public void LoadConfiguration(string name)
        {
            lock (sync)
            {
                configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".cfg");
                if (File.Exists(configFile))
                {
                    foreach (string line in File.ReadAllLines(configFile))
                    {
                        int i = line.IndexOf('=');
                        if (i > 0)
                        {
                            Apply(line.Substring(0, i), line.Substring(i + 1));
                        }
                    }
                }
                LoggerClient.Log.LogInformation("Mixer", "Configuration loaded from " + configFile);
            }
            foreach (StudyAudioDevice role in new List<StudyAudioDevice>(associations.Keys))
            {
                RaiseVolumeChanged(role);
            }
            foreach (KeyValuePair<string, float> v in new List<KeyValuePair<string, float>>(storage))
            {
                RaiseStorageValueChanged(v.Key, v.Value);
            }
            RaiseSidetoneChanged();
        }

        private void Apply(string key, string value)
        {
            StudyAudioDevice role;
            if (key.StartsWith("Volume."))
            {
                volumes[key.Substring(7)] = float.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (key.StartsWith("Storage."))
            {
                storage[key.Substring(8)] = float.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (key == "SidetoneMuted")
            {
                sidetoneMuted = bool.Parse(value);
            }
            else if (key == "SidetoneVolume")
            {
                sidetoneVolume = float.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (Enum.TryParse(key, out role))
            {
                AudioDevice d = devices[role].Find(x => x.DeviceName == value);
                if (d != null)
                {
                    associations[role] = d;
                }
            }
        }

        private void Save()
        {
            if (configFile == null)
            {
                return;
            }
            List<string> lines = new List<string>();
            foreach (KeyValuePair<StudyAudioDevice, AudioDevice> a in associations)
            {
                lines.Add(a.Key + "=" + a.Value.DeviceName);
            }
            foreach (KeyValuePair<string, float> v in volumes)
            {
                lines.Add("Volume." + v.Key + "=" + v.Value.ToString("R", CultureInfo.InvariantCulture));
            }
            foreach (KeyValuePair<string, float> v in storage)
            {
                lines.Add("Storage." + v.Key + "=" + v.Value.ToString("R", CultureInfo.InvariantCulture));
            }
            lines.Add("SidetoneMuted=" + sidetoneMuted);
            lines.Add("SidetoneVolume=" + sidetoneVolume.ToString("R", CultureInfo.InvariantCulture));
            File.WriteAllLines(configFile, lines.ToArray());
        }

        public AudioDevice GetAssociatedDevice(StudyAudioDevice role)
        {
            lock (sync)
            {
                AudioDevice d;
                return associations.TryGetValue(role, out d) ? d : null;
            }
        }

        /// <summary>
        /// A null device clears the association.
        /// </summary>
        public void AssociateDevice(StudyAudioDevice role, AudioDevice device)
        {
            lock (sync)
            {
                if (device == null)
                {
                    associations.Remove(role);
                }
                else
                {
                    associations[role] = device;
                }
                Save();
            }
            LoggerClient.Log.LogInformation("Mixer", role + " associated with \"" + device + "\"");
            if (role == StudyAudioDevice.Playback)
            {
                RaiseSidetoneChanged();
            }
        }

        public float GetVolume(StudyAudioDevice role)
        {
            lock (sync)
            {
                AudioDevice d = GetAssociatedDevice(role);
                if (d == null)
                {
                    throw new InvalidOperationException("No " + role + " device associated");
                }
                float v;
                return volumes.TryGetValue(d.DeviceName, out v) ? v : DEFAULT_VOLUME;
            }
        }

        public void SetVolume(StudyAudioDevice role, float volume)
        {
            AudioDevice d = GetAssociatedDevice(role);
            if (d == null || volume < 0f || volume > 1f)
            {
                throw new SetVolumeFailedException("Cannot set " + role + " volume to " + volume);
            }
            lock (sync)
            {
                volumes[d.DeviceName] = volume;
                Save();
            }
            foreach (StudyAudioDevice r in new List<StudyAudioDevice>(associations.Keys))
            {
                if (associations[r] == d)
                {
                    RaiseVolumeChanged(r);
                }
            }
        }

        public void SelectActiveCaptureDevice(StudyAudioDevice role)
        {
            AudioDevice d = GetAssociatedDevice(role);
            if (d == null || d.Type != DeviceType.INPUT)
            {
                throw new InvalidOperationException("No capture device associated for " + role);
            }
            LoggerClient.Log.LogInformation("Mixer", "Active capture device: " + d);
        }

        private AudioDevice SidetoneDevice()
        {
            AudioDevice d = GetAssociatedDevice(StudyAudioDevice.Playback);
            if (d == null || !d.HasSidetone)
            {
                throw new InvalidOperationException("The playback device has no sidetone");
            }
            return d;
        }

        public void GetSidetoneMute(ref bool muted)
        {
            SidetoneDevice();
            muted = sidetoneMuted;
        }

        public void SetSidetoneMute(bool muted)
        {
            SidetoneDevice();
            lock (sync)
            {
                sidetoneMuted = muted;
                Save();
            }
            RaiseSidetoneChanged();
        }

        public void SetSidetoneVolume(float volume)
        {
            SidetoneDevice();
            lock (sync)
            {
                sidetoneVolume = volume;
                Save();
            }
            RaiseSidetoneChanged();
        }

        public void SetStorageValue(string name, float value)
        {
            lock (sync)
            {
                storage[name] = value;
                Save();
            }
            RaiseStorageValueChanged(name, value);
        }

        private void RaiseVolumeChanged(StudyAudioDevice role)
        {
            VolumeChangedHandler handler = VolumeChanged;
            if (handler != null)
            {
                VolumeChangedEventArgs arg = new VolumeChangedEventArgs();
                arg.Device = role;
                arg.Volume = GetVolume(role);
                handler(this, arg);
            }
        }

        private void RaiseSidetoneChanged()
        {
            SidetoneChangedHandler handler = SidetoneChanged;
            if (handler != null)
            {
                AudioDevice d = GetAssociatedDevice(StudyAudioDevice.Playback);
                SidetoneChangedEventArgs arg = new SidetoneChangedEventArgs();
                arg.IsSidetoneSupported = d != null && d.HasSidetone;
                arg.IsMuted = sidetoneMuted;
                arg.Volume = sidetoneVolume;
                handler(this, arg);
            }
        }

        private void RaiseStorageValueChanged(string name, float value)
        {
            ValueChangedHandler handler = StorageValueChanged;
            if (handler != null)
            {
                ValueChangedEventArgs arg = new ValueChangedEventArgs();
                arg.Name = name;
                arg.Value = value;
                handler(this, arg);
            }
        }

        public void Dispose()
        {
            VolumeChanged = null;
            SidetoneChanged = null;
            StorageValueChanged = null;
            LoggerClient.Log.LogInformation("Mixer", "Disposed");
        }
    }
}
