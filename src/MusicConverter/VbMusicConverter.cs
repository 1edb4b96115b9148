using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NAudio.Midi;

namespace MusicConverter
{
    /// <summary>
    /// Converts the MIDI files of a folder into C headers of VSU frequency values and lengths.
    /// </summary>
    public class VbMusicConverter
    {
        public void Convert(string inputDirectory, string outputDirectory)
        {
            Directory.CreateDirectory(outputDirectory);
            foreach (var midiPath in Directory.GetFiles(inputDirectory, "*.mid"))
            {
                var name = Regex.Replace(Path.GetFileNameWithoutExtension(midiPath), "[^A-Za-z0-9_]", "_");
                var header = ConvertMidi(new MidiFile(midiPath), name);
                File.WriteAllText(Path.Combine(outputDirectory, name + ".h"), header);
            }
        }

        private static string ConvertMidi(MidiFile midiFile, string name)
        {
            var tempos = midiFile.Events.SelectMany(x => x).OfType<TempoEvent>().OrderBy(x => x.AbsoluteTime).ToList();
            var builder = new StringBuilder();
            builder.AppendLine($"#ifndef {name.ToUpperInvariant()}_H");
            builder.AppendLine($"#define {name.ToUpperInvariant()}_H");
            for (var track = 0; track < midiFile.Tracks; track++)
            {
                var notes = midiFile.Events[track].OfType<NoteOnEvent>().Where(x => x.OffEvent != null).ToList();
                if (notes.Any())
                {
                    builder.AppendLine($"static const unsigned short {name}_track{track}[] = {{");
                    AppendNotes(builder, notes, x => ToMilliseconds(x, tempos, midiFile.DeltaTicksPerQuarterNote));
                    builder.AppendLine("};");
                }
            }
            builder.AppendLine("#endif");
            return builder.ToString();
        }

        /// <summary>
        /// Appends a frequency and length pair for each note, with a rest pair for each gap; a
        /// note is cut where the next one starts.
        /// </summary>
        private static void AppendNotes(StringBuilder builder, IList<NoteOnEvent> notes, Func<long, long> toMilliseconds)
        {
            var previousEnd = toMilliseconds(notes[0].AbsoluteTime);
            for (var i = 0; i < notes.Count; i++)
            {
                var start = toMilliseconds(notes[i].AbsoluteTime);
                var endTick = notes[i].OffEvent.AbsoluteTime;
                if (i + 1 < notes.Count)
                {
                    endTick = Math.Min(endTick, notes[i + 1].AbsoluteTime);
                }
                var end = toMilliseconds(endTick);
                if (start > previousEnd)
                {
                    builder.AppendLine($"    0, {start - previousEnd},");
                }
                builder.AppendLine($"    {GetVsuFrequency(notes[i].NoteNumber)}, {end - start},");
                previousEnd = end;
            }
        }

        /// <summary>
        /// Milliseconds from the song's start to the tick, each tempo counting from its own tick.
        /// </summary>
        private static long ToMilliseconds(long tick, IList<TempoEvent> tempos, int ticksPerQuarterNote)
        {
            var microseconds = 0.0;
            var lastTick = 0L;
            var microsecondsPerQuarterNote = 500000;
            foreach (var tempo in tempos.TakeWhile(x => x.AbsoluteTime < tick))
            {
                microseconds += (tempo.AbsoluteTime - lastTick) * (double)microsecondsPerQuarterNote / ticksPerQuarterNote;
                lastTick = tempo.AbsoluteTime;
                microsecondsPerQuarterNote = tempo.MicrosecondsPerQuarterNote;
            }
            microseconds += (tick - lastTick) * (double)microsecondsPerQuarterNote / ticksPerQuarterNote;
            return (long)Math.Round(microseconds / 1000);
        }

        /// <summary>
        /// The VSU value of a MIDI note, 1 below the VSU's range since 0 marks a rest.
        /// </summary>
        private static int GetVsuFrequency(int noteNumber)
        {
            var frequency = 440 * Math.Pow(2, (noteNumber - 69) / 12.0);
            return Math.Max(1, (int)Math.Round(2048 - 156250 / frequency));
        }
    }
}
