/*
 * Checks the audio building blocks one at a time: the Opus and pass-through codecs round-tripping
 * a test tone in frames, the parameter store, the microphone source reading a clip fed from a
 * temporary WAV file, the player writing buffers ahead of play in its looping clip, and the
 * profile table. Tone supplies the signal for the codec tests. The microphone and player tests
 * drive time through World.Run, which calls a frame every 10 ms. Microphone.InputFile is set
 * through the type, so tests in the "Microphone" collection are kept from running alongside each
 * other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PrileNia.VRHub.Audio.Decoder;
using PrileNia.VRHub.Audio.Decoder.Opus;
using PrileNia.VRHub.Audio.Encoder;
using PrileNia.VRHub.Audio.Encoder.Opus;
using PrileNia.VRHub.Audio.Unity.Source.Input;
using PrileNia.VRHub.Audio.Unity.Source.Output;
using UnityEngine;
using Xunit;

namespace PrileNia.VRHub.Audio.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the codecs, the positions in the looping clips, the profiles.
    /// </summary>
    [Collection("Microphone")]
    public class RuleTests
    {
        /// <summary>
        /// Gives count samples of a 440 Hz sine of amplitude 0.5, sampled at frequency Hz; at 48000
        /// Hz one period is about 109 samples.
        /// </summary>
        private static float[] Tone(int frequency, int count)
        {
            return Enumerable.Range(0, count).Select(i => 0.5f * (float)Math.Sin(2 * Math.PI * 440 * i / frequency)).ToArray();
        }

        [Fact]
        public void OpusRoundTripOfEachProfile()
        {
            foreach (AudioProfile profile in AudioProfile.GetProfiles())
            {
                AudioInfo info = profile.AudioInfo;
                // 25 frames of tone; for the 48 kHz profile that is 25 × 960 = 24000 samples, half
                // a second.
                float[] tone = Tone(info.Frequency, info.SampleSize * 25);
                OpusAudioEncoder encoder = new OpusAudioEncoder(info);
                OpusAudioDecoder decoder = new OpusAudioDecoder(info);
                List<float> decoded = new List<float>();
                for (int i = 0; i < tone.Length; i += info.SampleSize)
                {
                    // Four bytes per sample gives far more room than a 12000 bit/s packet needs,
                    // so the buffer size never limits the encoder.
                    byte[] bytes = new byte[info.SampleSize * 4];
                    int length = encoder.Encode(new AudioBuffer(tone.Skip(i).Take(info.SampleSize).ToArray()), bytes, bytes.Length);
                    // One record, [length][packet], of about 12000 bit/s in 20 ms (30 bytes).
                    Assert.Equal(length, bytes[0] + 1);
                    // The range leaves room on either side of the nominal 30 bytes, since packet
                    // sizes may vary from frame to frame.
                    Assert.InRange(length, 10, 60);
                    AudioBuffer buffer = new AudioBuffer(info.SampleSize, info.Channels);
                    // Each record decodes back to exactly one frame of SampleSize samples, which
                    // is appended in order.
                    Assert.Equal(info.SampleSize, decoder.Decode(buffer, bytes, length));
                    decoded.AddRange(buffer.SampleBuffer);
                }
                // The codec's delay is under 10 ms; past the first frames the tone comes back.
                int delay = Enumerable.Range(0, info.Frequency / 100).OrderByDescending(d =>
                    Enumerable.Range(info.SampleSize * 5, info.SampleSize * 10).Sum(i => tone[i] * decoded[i + d])).First();
                // The lag found above lies below Frequency/100 samples (10 ms) and maximizes the
                // correlation over frames 5 to 14, skipping the codec's warm-up. Frame 15 plus
                // that lag stays inside the 25 frames, so decoded[i + delay] never runs past the
                // end. A mean error under 0.1 on a 0.5 amplitude means the waveform survives.
                double error = Enumerable.Range(info.SampleSize * 5, info.SampleSize * 10).Average(i => Math.Abs(tone[i] - decoded[i + delay]));
                Assert.True(error < 0.1, profile.Name + ": mean error " + error);
            }
        }

        [Fact]
        public void OpusStereoAtAHighBitrateKeepsItsFramesAndLengthBytes()
        {
            AudioInfo info = new AudioInfo(AudioType.VOICE, new AudioCompressionInfo("Opus", 256000), 48000, 2, 960);
            // 1920 values fill one 20 ms frame of 960 samples per channel.
            float[] tone = Tone(48000, 960 * 2);
            byte[] bytes = new byte[960 * 2 * 4];
            // At 256000 bit/s a 20 ms frame would nominally be 640 bytes, but a single length byte
            // counts only up to 255. The assertion below therefore requires the encoder to keep
            // each packet within that.
            int length = new OpusAudioEncoder(info).Encode(new AudioBuffer(tone), bytes, bytes.Length);
            // One record of one 20 ms stereo frame, its packet within its length byte.
            Assert.Equal(length, bytes[0] + 1);
            AudioBuffer buffer = new AudioBuffer(info.SampleSize, info.Channels);
            // For stereo, Decode counts values across both channels: 960 × 2.
            Assert.Equal(960 * 2, new OpusAudioDecoder(info).Decode(buffer, bytes, length));
        }

        [Fact]
        public void DummyRoundTripIsExact()
        {
            float[] tone = Tone(48000, 960);
            byte[] bytes = new byte[960 * 4];
            // The pass-through encoder stores each float in 4 bytes: 960 samples give 3840 bytes,
            // and decoding restores them bit for bit.
            Assert.Equal(bytes.Length, new DummyAudioEncoder().Encode(new AudioBuffer(tone), bytes, bytes.Length));
            AudioBuffer buffer = new AudioBuffer(960, 1);
            Assert.Equal(bytes.Length, new DummyAudioDecoder().Decode(buffer, bytes, bytes.Length));
            Assert.Equal(tone, buffer.SampleBuffer);
            // A 10-byte buffer holds only two whole floats, so 8 bytes are written and the
            // remainder is left unused.
            Assert.Equal(8, new DummyAudioEncoder().Encode(new AudioBuffer(tone), new byte[10], 10));
        }

        [Fact]
        public void ParametersGiveTheirDefaultWhenUnsetAndTakeANewValue()
        {
            AudioParameters parameters = new AudioParameters();
            // An unset name returns the default passed in.
            Assert.Equal(100, parameters.GetParameter("playDelayMs", 100));
            parameters.SetParameter("mute", false);
            // Setting the same name a second time replaces the value rather than failing on the
            // duplicate.
            parameters.SetParameter("mute", true);
            Assert.True(parameters.GetParameter("mute", false));
        }

        [Fact]
        public void MicrophoneReadsFollowTheRecordPositionAcrossTheClipsEnd()
        {
            // A fresh file name per run keeps parallel or leftover runs from sharing a file.
            string pattern = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            // Two seconds at 44100 Hz of a sawtooth running from -0.498 to 0.498 every 997
            // samples, so each read value can be matched to its file position.
            float[] samples = Enumerable.Range(0, 88200).Select(i => (i % 997 - 498) / 1000f).ToArray();
            WavFile.Write(pattern, samples, 1, 44100);
            Microphone.InputFile = pattern;
            // The profile is adapted to the device, giving 44100 Hz mono in 882-sample buffers, as
            // checked in the profile test below.
            AudioInfo info = MicrophoneInputSource.GetAudioInfo(Microphone.Device, AudioProfile.GetProfile("Voice 48000 Hz Mono Opus codec 12000 bit/s").AudioInfo);
            MicrophoneInputSource source = new MicrophoneInputSource(Microphone.Device, false, info);
            List<float> read = new List<float>();
            // For 1.3 s, each 10 ms frame drains every whole buffer the source has ready.
            World.Run(1.3, () =>
            {
                AudioBuffer buffer = new AudioBuffer(info.SampleSize, info.Channels);
                while (source.Read(buffer))
                {
                    read.AddRange(buffer.SampleBuffer);
                    buffer = new AudioBuffer(info.SampleSize, info.Channels);
                }
            });
            source.Dispose();
            File.Delete(pattern);

            // Whole buffers only, in order, past the one-second clip's end.
            Assert.Equal(0, read.Count % 882);
            // 1.3 s is about 65 buffers of 882; the lower bound of 55 allows for start-up and
            // sleep slack.
            Assert.InRange(read.Count, 55 * 882, 66 * 882);
            for (int i = 0; i < read.Count; i++)
            {
                // Comparing against the file position i means the clip's wrap may neither skip nor
                // repeat samples; 66 buffers (58212 samples) stay inside the 88200 written.
                Assert.Equal(samples[i], read[i], 0.0001);
            }
        }

        [Fact]
        public void PlayerWritesAheadOfPlayInItsLoopingClip()
        {
            AudioInfo info = AudioProfile.GetProfile("Voice 48000 Hz Mono Opus codec 12000 bit/s").AudioInfo;
            AudioSource audioSource = new AudioSource();
            AudioPlayerOutputSource player = new AudioPlayerOutputSource(audioSource, false, 20, 100, info);
            // (20 ms + 100 ms) at 48 kHz, one buffer and one second.
            Assert.Equal(54720, audioSource.clip.samples);
            Assert.True(audioSource.loop);
            // Buffer k is filled with k/100, so any stretch of the clip shows which write it came
            // from (buffer 58 holds 0.58).
            Func<int, AudioBuffer> buffer = k => new AudioBuffer(Enumerable.Repeat(k / 100f, 960).ToArray());

            for (int k = 1; k <= 6; k++)
            {
                player.Write(buffer(k));
            }
            // Plays once more than 100 ms and one buffer are written.
            Assert.False(audioSource.isPlaying);
            // The seventh buffer brings the total to 6720 samples, past the 4800 + 960 = 5760
            // needed to start.
            player.Write(buffer(7));
            Assert.True(audioSource.isPlaying && player.IsPlaying);

            // 64 buffers: the 58th wraps to the clip's start. Play, falling behind by more than
            // 120 ms plus 20 ms and a buffer, jumps to 100 ms and one buffer behind the write
            // position, and has played on since (in real time).
            for (int k = 8; k <= 64; k++)
            {
                player.Write(buffer(k));
            }
            float[] first = new float[960];
            // The clip holds 54720 / 960 = 57 buffers exactly, so buffer 58 lands at offset 0.
            audioSource.clip.GetData(first, 0);
            Assert.All(first, value => Assert.Equal(0.58f, value));
            // Buffer 57, the last before the wrap, sits at offset 56 × 960.
            audioSource.clip.GetData(first, 56 * 960);
            Assert.All(first, value => Assert.Equal(0.57f, value));
            // 64 buffers put the write position at 61440, which is 6720 in the clip. Play must be
            // 1 to 7680 samples behind it, measured modulo the clip length.
            Assert.InRange((61440 - audioSource.timeSamples) % 54720, 1, 5760 + 1920);

            // With nothing more written, play stops within a buffer of the write position and
            // waits there.
            Assert.True(World.Run(1, () => player.Write(null), () => !audioSource.isPlaying));
            Assert.False(player.IsPlaying);
            // Play stops exactly at the write position, 61440 mod 54720 = 6720.
            Assert.Equal(61440 % 54720, audioSource.timeSamples);
        }

        [Fact]
        public void PlayerWritesStereoBuffersOneAfterTheOther()
        {
            AudioSource audioSource = new AudioSource();
            // A null compression info with two channels gives an uncompressed stereo player.
            AudioPlayerOutputSource player = new AudioPlayerOutputSource(audioSource, false, 20, 100, new AudioInfo(AudioType.VOICE, null, 48000, 2, 960));
            player.Write(new AudioBuffer(Enumerable.Repeat(0.1f, 960 * 2).ToArray()));
            player.Write(new AudioBuffer(Enumerable.Repeat(0.2f, 960 * 2).ToArray()));

            float[] written = new float[960 * 2 * 2];
            audioSource.clip.GetData(written, 0);
            // The two 1920-value buffers lie back to back from the clip's start, the second
            // following on at the first's end.
            Assert.Equal(Enumerable.Repeat(0.1f, 960 * 2).Concat(Enumerable.Repeat(0.2f, 960 * 2)), written);
        }

        [Fact]
        public void ProfilesAndTheMicrophonesShareOfThem()
        {
            // The three profiles come in this order, each frame being 20 ms at its rate.
            Assert.Equal(new[] { (48000, 960), (24000, 480), (12000, 240) },
                AudioProfile.GetProfiles().Select(p => (p.AudioInfo.Frequency, p.AudioInfo.SampleSize)));
            foreach (AudioProfile profile in AudioProfile.GetProfiles())
            {
                // Looking a profile up by its name returns the very same instance.
                Assert.Same(profile, AudioProfile.GetProfile(profile.Name));
                Assert.Equal(new AudioInfo(AudioType.VOICE, new AudioCompressionInfo("Opus", 12000), profile.AudioInfo.Frequency, 1, profile.AudioInfo.SampleSize), profile.AudioInfo);
                // The stand-in microphone records at 44.1 kHz at most: 20 ms are 882 samples, uncompressed.
                Assert.Equal(new AudioInfo(AudioType.VOICE, null, 44100, 1, 882), MicrophoneInputSource.GetAudioInfo(Microphone.Device, profile.AudioInfo));
            }
            Assert.Equal(
                "PrileNia.VRHub.Audio.AudioInfo[audioType=VOICE,compressionInfo=PrileNia.VRHub.Audio.AudioCompressionInfo[codecName=Opus,bitrate=12000],frequency=24000,channels=1,sampleSize=480]",
                AudioProfile.GetProfile("Voice 24000 Hz Mono Opus codec 12000 bit/s").AudioInfo.ToString());
        }
    }
}
