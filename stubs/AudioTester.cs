// Stand-in for the sound device tester library. There is no sound device here: playback runs
// through the samples at their real pace, recording appends silence, and the phone channels stream
// their samples, times the gain, to the receiver.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CMCCommon;
using Logger;

namespace AudioTester
{
    internal static class Wave
    {
        /// <summary>
        /// Reads the first channel of a 8 or 16 bit PCM WAV file as floats -1..1.
        /// </summary>
        public static float[] Read(string fileName, out int sampleRate)
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(fileName)))
            {
                if (new string(r.ReadChars(4)) != "RIFF")
                {
                    throw new InvalidDataException(fileName + " is not a WAV file");
                }
                r.ReadInt32();
                r.ReadChars(4);
                int channels = 1, bits = 16;
                sampleRate = 8000;
                while (true)
                {
                    string id = new string(r.ReadChars(4));
                    int size = r.ReadInt32();
                    if (id == "fmt ")
                    {
                        if (r.ReadInt16() != 1)
                        {
                            throw new InvalidDataException(fileName + " is not PCM");
                        }
                        channels = r.ReadInt16();
                        sampleRate = r.ReadInt32();
                        r.ReadBytes(6);
                        bits = r.ReadInt16();
                        r.ReadBytes(size - 16);
                    }
                    else if (id == "data")
                    {
                        int bytes = bits / 8;
                        float[] samples = new float[size / bytes / channels];
                        for (int i = 0; i < samples.Length; i++)
                        {
                            samples[i] = bytes == 2 ? r.ReadInt16() / 32768f : (r.ReadByte() - 128) / 128f;
                            r.ReadBytes((channels - 1) * bytes);
                        }
                        return samples;
                    }
                    else
                    {
                        r.ReadBytes(size);
                    }
                }
            }
        }
    }

    public class Tester
    {
        private readonly List<float> buffer = new List<float>();
        private int sampleRate = 8000;
        private Thread playThread;
        private Thread recordThread;
        private volatile bool playing;
        private volatile bool recording;

        public void ReadWave(string fileName)
        {
            int rate;
            float[] samples = Wave.Read(fileName, out rate);
            lock (buffer)
            {
                buffer.Clear();
                buffer.AddRange(samples);
            }
            sampleRate = rate;
            LoggerClient.Log.LogInformation("Tester", "Read " + samples.Length + " samples at " + rate + " Hz from " + fileName);
        }

        public void StartPlayback(string device)
        {
            StopPlayback();
            int total;
            lock (buffer)
            {
                total = buffer.Count;
            }
            playing = true;
            playThread = new Thread(() =>
            {
                Stopwatch watch = Stopwatch.StartNew();
                long played = 0;
                while (playing && played < total)
                {
                    Thread.Sleep(20);
                    played = Math.Min(total, watch.ElapsedMilliseconds * sampleRate / 1000);
                }
                playing = false;
                LoggerClient.Log.LogInformation("Tester", "Played " + played + " of " + total + " samples on \"" + device + "\"");
            });
            playThread.IsBackground = true;
            playThread.Start();
        }

        public void StopPlayback()
        {
            playing = false;
            if (playThread != null)
            {
                playThread.Join();
                playThread = null;
            }
        }

        public void StartRecord(string device)
        {
            StopRecord();
            recording = true;
            recordThread = new Thread(() =>
            {
                Stopwatch watch = Stopwatch.StartNew();
                long recorded = 0;
                while (recording)
                {
                    Thread.Sleep(20);
                    long now = watch.ElapsedMilliseconds * sampleRate / 1000;
                    lock (buffer)
                    {
                        buffer.AddRange(new float[now - recorded]);
                    }
                    recorded = now;
                }
                LoggerClient.Log.LogInformation("Tester", "Recorded " + recorded + " samples from \"" + device + "\"");
            });
            recordThread.IsBackground = true;
            recordThread.Start();
        }

        public void StopRecord()
        {
            recording = false;
            if (recordThread != null)
            {
                recordThread.Join();
                recordThread = null;
            }
        }

        public void ClearBuffer()
        {
            lock (buffer)
            {
                LoggerClient.Log.LogInformation("Tester", "Cleared " + buffer.Count + " samples");
                buffer.Clear();
            }
        }
    }

    public class CTesterInterface
    {
        public enum PhoneSystemChannel { BASE, HANDSET }

        public ExternalInputControl OpenPhoneInput(string device, PhoneSystemChannel channel, IExternalFloatStreamReceiver receiver)
        {
            LoggerClient.Log.LogInformation("Tester", "Opened input " + channel + " on \"" + device + "\"");
            return new ExternalInputControl(device + " " + channel);
        }

        public ExternalOutputControl OpenPhoneOutput(string device, PhoneSystemChannel channel, IExternalFloatStreamReceiver receiver)
        {
            LoggerClient.Log.LogInformation("Tester", "Opened output " + channel + " on \"" + device + "\"");
            return new ExternalOutputControl(device + " " + channel, receiver);
        }

        public void CloseInput(ExternalInputControl control)
        {
            LoggerClient.Log.LogInformation("Tester", "Closed input " + control.Name);
        }

        public void CloseOutput(ExternalOutputControl control)
        {
            control.Pause();
            LoggerClient.Log.LogInformation("Tester", "Closed output " + control.Name);
        }
    }

    public class ExternalInputControl
    {
        internal readonly string Name;
        private float gain;

        internal ExternalInputControl(string name)
        {
            Name = name;
        }

        public void setGain(float gain)
        {
            this.gain = gain;
        }
    }

    public class ExternalOutputControl
    {
        public delegate void OnPlaybackStoppedHandler();

        public event OnPlaybackStoppedHandler OnPlaybackStopped;

        internal readonly string Name;
        private readonly IExternalFloatStreamReceiver receiver;
        private float[] samples;
        private int sampleRate;
        private volatile float gain;
        private volatile bool playing;
        private Thread thread;

        internal ExternalOutputControl(string name, IExternalFloatStreamReceiver receiver)
        {
            Name = name;
            this.receiver = receiver;
        }

        public void Open(string fileName)
        {
            Pause();
            samples = Wave.Read(fileName, out sampleRate);
        }

        /// <summary>
        /// Streams the samples, times the gain, in blocks of 50 ms at real pace.
        /// </summary>
        public void Play()
        {
            Pause();
            playing = true;
            thread = new Thread(() =>
            {
                int block = sampleRate / 20, position = 0;
                Stopwatch watch = Stopwatch.StartNew();
                while (playing && position < samples.Length)
                {
                    float[] b = new float[Math.Min(block, samples.Length - position)];
                    float factor = (float)Math.Pow(10, gain / 20);
                    for (int i = 0; i < b.Length; i++)
                    {
                        b[i] = samples[position + i] * factor;
                    }
                    receiver.onStreamData(new ExtFloatStream(b));
                    position += b.Length;
                    long wait = (long)position * 1000 / sampleRate - watch.ElapsedMilliseconds;
                    if (wait > 0)
                    {
                        Thread.Sleep((int)wait);
                    }
                }
                LoggerClient.Log.LogInformation("Tester", Name + " played " + position + " of " + samples.Length + " samples");
                if (playing)
                {
                    playing = false;
                    OnPlaybackStoppedHandler handler = OnPlaybackStopped;
                    if (handler != null)
                    {
                        handler();
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Pause()
        {
            playing = false;
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
            thread = null;
        }

        public void setGain(float gain)
        {
            this.gain = gain;
        }
    }
}
