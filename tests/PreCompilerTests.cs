/*
 * Tests run the music step from start to end. Each test builds a temporary game folder, writes
 * MIDI files with NAudio under resources/music, runs GenerateMusic on it and compares the headers
 * under generated/music with exact text. Track 0 holds only the tempo, so each header has a single
 * track1 array.
 */
using System.IO;
using NAudio.Midi;
using Xunit;

namespace MusicPreCompiler.Tests
{
    public class PreCompilerTests
    {
        [Fact]
        public void ConvertsEveryMidiFileIntoHeader()
        {
            var game = CreateGame();

            new PreCompiler().GenerateMusic(game);

            // Note 69 is 440 Hz, and 2048 - 156250/440 rounds to 1693. Its 480 ticks, at 480 per
            // quarter and 500000 µs per quarter, last 500 ms. The silence up to tick 960 gives the
            // 0, 500 rest.
            Assert.Equal("""
                #ifndef TITLE_H
                #define TITLE_H
                static const unsigned short title_track1[] = {
                    1693, 500,
                    0, 500,
                    1749, 1000,
                };
                #endif

                """, File.ReadAllText(Path.Combine(game, "generated/music/title.h")));
            // The first note is cut at tick 480, where note 30 starts, which is 2500 ms at the
            // default tempo. Note 30's VSU value is negative and is raised to 1. Its 96 ticks
            // under the new tempo last 1000 ms. The file name's hyphen becomes an underscore.
            Assert.Equal("""
                #ifndef LEVEL_1_H
                #define LEVEL_1_H
                static const unsigned short level_1_track1[] = {
                    1693, 2500,
                    1, 1000,
                };
                #endif

                """, File.ReadAllText(Path.Combine(game, "generated/music/level1/level_1.h")));
        }

        [Fact]
        public void WritesAllMusicHeaderWithoutItself()
        {
            var game = CreateGame();
            var relativeGame = Path.GetRelativePath(Directory.GetCurrentDirectory(), game);

            // The second run finds the first run's allMusic.h, which must still be left out of its
            // own includes.
            new PreCompiler().GenerateMusic(relativeGame);
            new PreCompiler().GenerateMusic(relativeGame);

            // Ordinal ordering puts level1/level_1.h before title.h.
            Assert.Equal("""
                #ifndef ALLMUSIC_H
                #define ALLMUSIC_H
                #include "level1/level_1.h"
                #include "title.h"
                #endif

                """, File.ReadAllText(Path.Combine(game, "generated/music/allMusic.h")));
        }

        [Fact]
        public void LeavesFolderWithoutMusicAsItIs()
        {
            var game = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(game, "resources"));

            new PreCompiler().GenerateMusic(game);

            Assert.False(Directory.Exists(Path.Combine(game, "generated")));
        }

        private static string CreateGame()
        {
            var game = Directory.CreateTempSubdirectory().FullName;
            var music = Directory.CreateDirectory(Path.Combine(game, "resources/music/level1")).Parent!.FullName;
            WriteMidi(Path.Combine(music, "title.mid"), 480, new TempoEvent(500000, 0), (69, 0, 480), (72, 960, 960));
            WriteMidi(Path.Combine(music, "level1/level-1.mid"), 96, new TempoEvent(1000000, 480), (69, 0, 960), (30, 480, 96));
            return game;
        }

        private static void WriteMidi(string path, int ticksPerQuarterNote, TempoEvent tempo, params (int Note, int Tick, int Length)[] notes)
        {
            var events = new MidiEventCollection(1, ticksPerQuarterNote);
            events.AddTrack();
            events.AddTrack();
            events.AddEvent(tempo, 0);
            foreach (var (note, tick, length) in notes)
            {
                var noteOn = new NoteOnEvent(tick, 1, note, 100, length);
                events.AddEvent(noteOn, 1);
                events.AddEvent(noteOn.OffEvent, 1);
            }
            events.PrepareForExport();
            MidiFile.Export(path, events);
        }
    }
}
