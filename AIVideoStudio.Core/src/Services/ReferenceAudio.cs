/*
 * Reads a WAV file whole into memory and walks its RIFF chunks. The fmt chunk gives the sample and
 * byte rates, and seconds are the data chunk's size divided by the byte rate.
 */
using System.Buffers.Binary;

namespace AIVideoStudio.Core.Services;

/// <summary>Reads the length of a PCM WAV file from its header.</summary>
public static class ReferenceAudio
{
    /// <summary>False when the file is not a readable PCM WAV with audio in it.</summary>
    public static bool TryMeasure(string? path, out double seconds, out int sampleRate)
    {
        seconds = 0;
        sampleRate = 0;
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return false;
        var bytes = File.ReadAllBytes(path);
        // A 44-byte minimum is the shortest header with RIFF, fmt and data. "RIFF" sits at byte 0
        // and "WAVE" at byte 8.
        if (bytes.Length < 44 || !bytes.AsSpan(0, 4).SequenceEqual("RIFF"u8) || !bytes.AsSpan(8, 4).SequenceEqual("WAVE"u8)) return false;
        int byteRate = 0;
        // Chunks start after the 12-byte RIFF header. Each chunk is a 4-byte id, a 4-byte
        // little-endian size, then its body.
        for (var offset = 12; offset + 8 <= bytes.Length;)
        {
            var id = bytes.AsSpan(offset, 4);
            var size = BinaryPrimitives.ReadInt32LittleEndian(bytes.AsSpan(offset + 4, 4));
            if (size < 0) return false;
            if (id.SequenceEqual("fmt "u8) && size >= 16 && offset + 24 <= bytes.Length)
            {
                // Sample rate is at body byte 4 and byte rate at body byte 8. The audio format
                // field is not read.
                sampleRate = BinaryPrimitives.ReadInt32LittleEndian(bytes.AsSpan(offset + 12, 4));
                byteRate = BinaryPrimitives.ReadInt32LittleEndian(bytes.AsSpan(offset + 16, 4));
            }
            else if (id.SequenceEqual("data"u8))
            {
                // A data chunk met before any fmt chunk gives false.
                if (byteRate <= 0) return false;
                // The size is clipped to the bytes actually present. For example, 16-bit stereo at
                // 44100 Hz has a byte rate of 176400, so 352800 data bytes give 2.0 s.
                seconds = Math.Min(size, bytes.Length - offset - 8) / (double)byteRate;
                return seconds > 0;
            }
            // Odd-sized chunks carry one pad byte, so size 3 advances the offset by 12.
            offset += 8 + size + (size & 1);
        }
        return false;
    }
}
