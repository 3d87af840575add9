/*
 * Decodes a WAV file into an AudioClip. It reads the channel count and sample rate at their
 * standard header offsets, walks the chunks to find the data block, and converts each sample as
 * 16-bit signed PCM to a float. It returns null if the bytes are missing or decoding throws.
 */
using System;
using System.IO;
using UnityEngine;

namespace KawummPack
{
    public static class WavLoader
    {
        public static AudioClip Load(string file)
        {
            try
            {
                byte[] bytes = Plugin.LoadBytes(file);
                if (bytes == null)
                    return null;

                int channels = BitConverter.ToInt16(bytes, 22);
                int sampleRate = BitConverter.ToInt32(bytes, 24);

                // Offset 12 skips the RIFF header and the WAVE tag. Each chunk has a 4-byte id and
                // a 4-byte length, and the walk jumps past chunks until it finds data.
                int pos = 12;
                int dataLen = 0;
                while (pos < bytes.Length - 8)
                {
                    int len = BitConverter.ToInt32(bytes, pos + 4);
                    bool isData = bytes[pos] == 'd' && bytes[pos + 1] == 'a' && bytes[pos + 2] == 't' && bytes[pos + 3] == 'a';
                    if (isData)
                    {
                        pos += 8;
                        dataLen = len;
                        break;
                    }
                    pos += 8 + len;
                }
                // A missing, zero or oversized data length falls back to every byte from pos to
                // the end of the file.
                if (dataLen <= 0 || pos + dataLen > bytes.Length)
                    dataLen = bytes.Length - pos;

                int samples = dataLen / 2;
                float[] floats = new float[samples];
                for (int i = 0; i < samples; i++)
                    floats[i] = BitConverter.ToInt16(bytes, pos + i * 2) / 32768f;

                // The clip length is given in frames. For example, 1 s of stereo at 44100 Hz is
                // 176400 bytes, which gives 88200 samples and 44100 frames.
                AudioClip clip = AudioClip.Create(file, samples / channels, channels, sampleRate, false);
                clip.SetData(floats, 0);
                return clip;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("WAV-Fehler " + file + ": " + ex.Message);
                return null;
            }
        }
    }
}
