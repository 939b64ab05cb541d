using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PrileNia.BlueCloud.Audio.Filter.LevelMeter;
using PrileNia.BlueCloud.Audio.Filter.VoiceActivityDetection;
using PrileNia.VRHub.Audio.Decoder.Opus;
using PrileNia.VRHub.Audio.EventProcessing;
using PrileNia.VRHub.Audio.Filter.Resampler;
using PrileNia.VRHub.Audio.Unity;
using PrileNia.VRHub.Audio.Unity.Source.Input;
using PrileNia.VRHub.Client;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.EventProcessing;
using UnityEngine;
using Xunit;
using EventFilter = PrileNia.VRHub.Client.EventInterface.EventFilter;
using EventHandler = PrileNia.VRHub.Client.EventInterface.EventHandler;

namespace PrileNia.VRHub.Audio.Tests
{
    /// <summary>
    /// The jobs of the voice chat example: "alice" speaks from the stand-in microphone recording
    /// voice.wav, a second client of the same world on the hub stand-in receives.
    /// </summary>
    [Collection("Microphone")]
    public class JobTests
    {
        /// <summary>
        /// 48 kHz mono Opus; the tests below take 960 samples, which is 20 ms, as one buffer.
        /// </summary>
        private static readonly AudioProfile Profile = AudioProfile.GetProfile("Voice 48000 Hz Mono Opus codec 12000 bit/s");

        /// <summary>
        /// The microphone's own format, which the resampler converts from; Filters treats it as
        /// 44.1 kHz.
        /// </summary>
        private static readonly AudioInfo MicrophoneInfo = MicrophoneInputSource.GetAudioInfo(Microphone.Device, Profile.AudioInfo);

        /// <summary>
        /// Announces alice's stream and waits until the hub has given it its entity.
        /// </summary>
        private static AudioInputEventWriter Announce(VRHubClientInstance speaker, World world)
        {
            using (ManualResetEventSlim created = new ManualResetEventSlim())
            {
                // Subscribing before the writer exists makes sure the "created" event cannot
                // arrive unseen.
                Subscription subscription = speaker.EventBus.Subscribe((EventFilter)(evt => evt.Activity == "alice::audio::created"), (EventHandler)((sender, evt) => created.Set()));
                AudioInputEventWriter writer = new AudioInputEventWriter(Profile.AudioInfo, speaker.EventBus, world.Id, "alice");
                Assert.True(created.Wait(5000));
                // Unsubscribed so that later events no longer reach a handler whose event has been
                // disposed.
                speaker.EventBus.Unsubscribe(subscription);
                return writer;
            }
        }

        private static AudioInput Speak(AudioInputEventWriter writer)
        {
            // Static, so it affects every microphone input started after this call.
            Microphone.InputFile = World.Voice;
            return AudioInput.NewAudioInput()
                .WithAudioProfile(Profile)
                .WithMicrophone(Microphone.Device, false, MicrophoneInfo)
                .WithAudioFilter(Resampler.NewResampler().WithSourceAudioInfo(MicrophoneInfo).WithTargetAudioInfo(Profile.AudioInfo).Build())
                .WithAudioInputWriter(writer)
                .Build();
        }

        private static double Rms(float[] samples, int from, int count)
        {
            // Root mean square of count samples from from; an empty range would have no Average.
            return Math.Sqrt(samples.Skip(from).Take(count).Select(s => (double)s * s).Average());
        }

        [Fact]
        public void CaptureAndSend()
        {
            using (World world = new World())
            {
                VRHubClientInstance speaker = world.Join();
                ConcurrentQueue<Event> seen = new ConcurrentQueue<Event>();
                // The second client joined is the receiver and keeps every "alice::" event in
                // arrival order.
                world.Join().EventBus.Subscribe((EventFilter)(evt => evt.Activity.StartsWith("alice::")), (EventHandler)((sender, evt) => seen.Enqueue(evt)));

                AudioInputEventWriter writer = Announce(speaker, world);
                AudioInput audioInput = Speak(writer);
                // Captures and sends for about 1.2 s, after which the input and writer are
                // disposed.
                World.Run(1.2, audioInput.Process);
                audioInput.Dispose();
                writer.Dispose();
                // The audioInfo "deleted" event marks that the writer's teardown has reached the
                // receiver.
                Assert.True(World.Run(5, () => { }, () => seen.Any(evt => evt.Activity == "alice::audioInfo::deleted")));

                Event info = seen.First(evt => evt.Activity == "alice::audioInfo::created");
                // 960 samples per buffer is 20 ms at 48000 Hz.
                Assert.Equal(new[] { "VOICE", "48000", "1", "960", "Opus", "12000" },
                    new[] { "audioType", "frequency", "channels", "sampleSize", "codecName", "bitrate" }.Select(name => info.Attributes.Values[name]));
                long entityId = seen.First(evt => evt.Activity == "alice::audio::created").EntityId;
                Assert.True(entityId > 0);

                List<Event> audio = seen.Where(evt => evt.Activity == "alice::audio").ToList();
                // A buffer each 20 ms for 1.2 s; a slow machine may take a little longer between frames.
                Assert.InRange(audio.Count, 50, 75);
                OpusAudioDecoder decoder = new OpusAudioDecoder(Profile.AudioInfo);
                float[] decoded = new float[0];
                foreach (Event evt in audio)
                {
                    Assert.Equal(entityId, evt.EntityId);
                    Assert.Equal(1L, evt.ComponentId);
                    // One record: its length byte, then that many bytes of Opus.
                    Assert.Equal(evt.DataLength, evt.Data.Value[0] + 1);
                    AudioBuffer buffer = new AudioBuffer(960, 1);
                    // Each record decodes into a single 20 ms buffer of 960 samples.
                    Assert.Equal(960, decoder.Decode(buffer, evt.Data.Value, evt.DataLength));
                    decoded = decoded.Concat(buffer.SampleBuffer).ToArray();
                }
                // Silence for 0.7 s, then "Hello there".
                Assert.True(Rms(decoded, 0, 28800) < 0.01);
                // 38400 to 52800 is 0.8 s to 1.1 s, where the speech is.
                Assert.True(Rms(decoded, 38400, 14400) > 0.03);
            }
        }

        [Fact]
        public void DiscoverAndPlay()
        {
            string played = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            using (World world = new World())
            {
                VRHubClientInstance listener = world.Join();
                VRHubClientInstance speaker = world.Join();
                AudioDiscovery discovery = new AudioDiscovery(listener.EventBus);
                List<AudioDiscovery.DiscoverItem> items = new List<AudioDiscovery.DiscoverItem>();
                AudioOutputEventReader reader = null;
                AudioOutput audioOutput = null;
                bool playing = false;
                // Called on every frame: it takes new discovery items and builds the reader and
                // output on the first APPEARED, then processes the output.
                Action listen = () =>
                {
                    foreach (AudioDiscovery.DiscoverItem item in discovery.Discover())
                    {
                        items.Add(item);
                        if (item.State == AudioDiscovery.DiscoverState.APPEARED)
                        {
                            reader = new AudioOutputEventReader(listener.EventBus, item.WorldId, item.EntityName);
                            audioOutput = AudioOutput.NewAudioOutput()
                                // Room for a slow machine: 300 ms buffered, a lag of up to 1 s.
                                .WithAudioPlayer(new AudioSource { OutputFile = played }, false, 1000, 300)
                                .WithAudioOutputReader(reader)
                                .Build();
                        }
                    }
                    audioOutput?.Process();
                    // Latched so that a later check can tell that playback started and then
                    // stopped.
                    playing |= audioOutput != null && audioOutput.IsPlaying;
                };

                AudioInputEventWriter writer = Announce(speaker, world);
                // Waits up to 5 s for alice's stream to be discovered and the output to be built.
                Assert.True(World.Run(5, listen, () => audioOutput != null));
                Assert.Equal(("alice", world.Id, AudioDiscovery.DiscoverState.APPEARED), (items[0].EntityName, items[0].WorldId, items[0].State));

                // Alice says the whole recording, in 20 ms buffers, then stops talking; she
                // leaves once it has been played.
                float[] input = WavFile.Read(World.Voice, out _, out int frequency);
                // 50 buffers of 20 ms per second, rounded up: 2.5 s of input gives 125.
                int buffers = (int)Math.Ceiling((double)input.Length / frequency * 50);
                AudioInput audioInput = Speak(writer);
                // Speaks and listens until the reader has counted as many events as the recording
                // needs buffers.
                Assert.True(World.Run(10, () => { audioInput.Process(); listen(); }, () => reader.EventCounter >= buffers));
                audioInput.Dispose();
                // Waits for playback to start and then run dry after alice stops talking.
                Assert.True(World.Run(5, listen, () => playing && !audioOutput.IsPlaying));
                writer.Dispose();
                // Disposing the writer must produce a second discovery item, the DISAPPEARED one.
                Assert.True(World.Run(5, listen, () => items.Count == 2));
                Assert.Equal(("alice", AudioDiscovery.DiscoverState.DISAPPEARED), (items[1].EntityName, items[1].State));
                reader.Dispose();
                audioOutput.Dispose();
                discovery.Dispose();

                // Everything is disposed first so that the output file is complete before it is
                // read.
                float[] output = WavFile.Read(played, out _, out int outputFrequency);
                File.Delete(played);
                Assert.Equal(48000, outputFrequency);
                // The checks treat the input as 8000 Hz: six output samples per input sample at 48
                // kHz, allowing up to one 960-sample buffer of difference.
                Assert.InRange(output.Length - input.Length * 6, -960, 960);
                // Each 100 ms of speech in the input is heard, each 100 ms of silence (between
                // silent ones) is silent.
                for (int window = 1; window < input.Length / 800 - 1; window++)
                {
                    // Windows of 800 input samples and 4800 output samples both span 100 ms; the
                    // first and last windows are skipped because the next check also reads the
                    // windows on either side.
                    double inputRms = Rms(input, window * 800, 800);
                    double outputRms = Rms(output, window * 4800, 4800);
                    if (inputRms > 0.05)
                    {
                        Assert.True(outputRms > 0.02, "no voice in window " + window);
                    }
                    // Only a window whose neighbours are silent too must be silent, since playback
                    // can shift speech into an adjacent window.
                    if (Rms(input, window * 800 - 800, 2400) < 0.005)
                    {
                        Assert.True(outputRms < 0.01, "noise in window " + window);
                    }
                }
            }
        }

        [Fact]
        public void Filters()
        {
            // 44.1 kHz as from the stand-in microphone: 1 s of faint noise, 0.5 s of a tone, 1 s of noise.
            Random random = new Random(1);
            // 110250 samples is 2.5 s at 44100 Hz: noise within ±0.003, a 0.3 amplitude 440 Hz
            // tone from 1 s to 1.5 s, then noise again.
            float[] signal = Enumerable.Range(0, 110250).Select(i => i >= 44100 && i < 66150
                ? 0.3f * (float)Math.Sin(2 * Math.PI * 440 * i / 44100)
                : (float)(random.NextDouble() - 0.5) * 0.006f).ToArray();
            List<bool> handled = new List<bool>();
            VoiceActivityDetection detection = VoiceActivityDetection.NewVoiceActivityDetection()
                .WithAudioInfo(MicrophoneInfo)
                .WithVoiceActivityDetectionHandler((sender, info) => handled.Add(info.VoiceDetected))
                .Build();
            // Calibrates over 0.6 s, which is the 30 buffers of 882 samples (20 ms at 44.1 kHz)
            // after which calibration is checked to be over.
            detection.Calibrate(0.6f);
            Assert.True(detection.Calibrating);

            List<bool> passed = new List<bool>();
            for (int i = 0; i < signal.Length; i += 882)
            {
                passed.Add(detection.Process(new AudioBuffer(signal.Skip(i).Take(882).ToArray())) != null);
                if (passed.Count == 30)
                {
                    // Calibrated on the noise: twice its mean half-second peak.
                    Assert.False(detection.Calibrating);
                    // The noise peaks at no more than 0.003, so a threshold of about twice that
                    // lies inside this range.
                    Assert.InRange(detection.Threshold, 0.003f, 0.006f);
                }
            }
            // Passed from the tone's first buffer until 0.5 s without it have been counted.
            Assert.Equal(Enumerable.Range(0, passed.Count).Select(i => i >= 50 && i < 99), passed);
            // The handler is called once when voice starts and once when it ends.
            Assert.Equal(new[] { true, false }, handled);

            LevelMeter levelMeter = LevelMeter.NewLevelMeter().WithAudioInfo(MicrophoneInfo).Build();
            // 441 Hz fits exactly 441 whole periods in 1 s of 44100 samples.
            float[] tone = Enumerable.Range(0, 44100).Select(i => 0.5f * (float)Math.Sin(2 * Math.PI * 441 * i / 44100)).ToArray();
            levelMeter.Process(new AudioBuffer(tone));
            Assert.Equal(0.5f, levelMeter.CurrentPeakAmplitude, 3);
            // The mean absolute value of a sine is 2/π of its peak, about 0.318 here.
            Assert.Equal(0.5f * 2 / Math.PI, levelMeter.CurrentAverageAmplitude, 2);

            Resampler resampler = Resampler.NewResampler().WithSourceAudioInfo(MicrophoneInfo).WithTargetAudioInfo(Profile.AudioInfo).Build();
            AudioBuffer resampled = resampler.Process(new AudioBuffer(tone.Take(882).ToArray()));
            // 882 samples at 44.1 kHz times 48000/44100 gives 960.
            Assert.Equal(960, resampled.SampleBufferLength);
            // Ten samples at each edge are skipped, where the resampler has no neighbouring input
            // to interpolate from.
            for (int i = 10; i < 950; i++)
            {
                Assert.Equal(0.5 * Math.Sin(2 * Math.PI * 441 * i / 48000), resampled.SampleBuffer[i], 0.05);
            }
        }

        [Fact]
        public void MuteOnTheMicrophoneAndThePlayer()
        {
            string played = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            using (World world = new World())
            {
                VRHubClientInstance listener = world.Join();
                VRHubClientInstance speaker = world.Join();
                AudioDiscovery discovery = new AudioDiscovery(listener.EventBus);
                AudioInputEventWriter writer = Announce(speaker, world);
                AudioOutputEventReader reader = null;
                AudioOutput audioOutput = null;
                // The output is built once any stream has been discovered, and the player is told
                // to start muted.
                Assert.True(World.Run(5, () =>
                {
                    if (discovery.Discover().Count > 0)
                    {
                        reader = new AudioOutputEventReader(listener.EventBus, world.Id, "alice");
                        audioOutput = AudioOutput.NewAudioOutput()
                            .WithAudioPlayerLowLatency(new AudioSource { OutputFile = played }, true)
                            .WithAudioOutputReader(reader)
                            .Build();
                    }
                }, () => audioOutput != null));

                AudioInput audioInput = Speak(writer);
                Action frame = () => { audioInput.Process(); audioOutput.Process(); };
                // 0.6 s of sending with playback running, enough to fill the muted player's
                // output.
                World.Run(0.6, frame);
                Assert.True(audioOutput.AudioOutputSource.Mute);

                audioInput.AudioInputSource.Mute = true;
                // The first 0.5 s after muting lets buffers already on their way arrive before the
                // counter is sampled.
                World.Run(0.5, frame);
                uint received = reader.EventCounter;
                World.Run(0.5, frame);
                // No event may arrive during a further 0.5 s of muted capture.
                Assert.Equal(received, reader.EventCounter);

                // Recording again: a buffer each 20 ms, none of them from before the mute.
                Stopwatch clock = Stopwatch.StartNew();
                audioInput.AudioInputSource.Mute = false;
                World.Run(0.5, frame);
                double seconds = clock.Elapsed.TotalSeconds;
                Assert.True(SpinWait.SpinUntil(() => reader.EventCounter - received >= 15, 5000));
                // At least 15 buffers (0.3 s) must arrive, and no more than one per 20 ms of
                // unmuted time plus one; any buffers recorded during the mute would push the count
                // above that bound.
                Assert.InRange(reader.EventCounter - received, 15, seconds * 50 + 1);

                // Bob leaves while alice still talks.
                Thread leave = new Thread(() => { audioOutput.Dispose(); reader.Dispose(); }) { IsBackground = true };
                leave.Start();
                Assert.True(leave.Join(5000));
                audioInput.Dispose();
                writer.Dispose();
                discovery.Dispose();

                float[] output = WavFile.Read(played, out _, out _);
                File.Delete(played);
                // 9600 samples is 0.2 s at 48 kHz, and the whole file must be zeros because the
                // player was muted throughout.
                Assert.True(output.Length > 9600);
                Assert.All(output, sample => Assert.Equal(0f, sample));
            }
        }
    }
}
