// Stand-in for Melanchall.DryWetMidi, which the package registry here does not serve: only the members
// that MIDIReader calls. NAudio.Midi reads the file, and its tempo map of the file turns ticks into seconds.
using System.Collections.Generic;
using System.Linq;
using Melanchall.DryWetMidi.Interaction;
using NAudio.Midi;
using NAudio.Sequencing;

namespace Melanchall.DryWetMidi.Core
{
    public class MidiFile
    {
        private readonly NAudio.Midi.MidiFile file;

        private MidiFile(NAudio.Midi.MidiFile file)
        {
            this.file = file;
        }

        public static MidiFile Read(string filePath)
        {
            return new MidiFile(new NAudio.Midi.MidiFile(filePath, false));
        }

        public TempoMap GetTempoMap()
        {
            return new TempoMap(MidiFileSequence.FromMidiFile(file).TempoMap, file.DeltaTicksPerQuarterNote);
        }

        // Every note of every track with its note-off, in order of time
        public IEnumerable<Note> GetNotes()
        {
            return file.Events.SelectMany(track => track).OfType<NoteOnEvent>().Where(note => note.OffEvent != null)
                .OrderBy(note => note.AbsoluteTime)
                .Select(note => new Note((byte)note.NoteNumber, note.AbsoluteTime, note.NoteLength));
        }
    }
}

namespace Melanchall.DryWetMidi.Interaction
{
    public class TempoMap
    {
        private readonly ITempoMap tempoMap;
        private readonly int ticksPerQuarterNote;

        internal TempoMap(ITempoMap tempoMap, int ticksPerQuarterNote)
        {
            this.tempoMap = tempoMap;
            this.ticksPerQuarterNote = ticksPerQuarterNote;
        }

        internal double Seconds(long ticks)
        {
            return tempoMap.SecondsFromTicks(MusicalTime.RescaleFromPpq(ticks, ticksPerQuarterNote));
        }
    }

    public class Note
    {
        private readonly long time;
        private readonly long length;

        internal Note(byte noteNumber, long time, long length)
        {
            NoteNumber = noteNumber;
            this.time = time;
            this.length = length;
        }

        public byte NoteNumber { get; }

        /// <summary>
        /// Only MetricTimeSpan can be asked for here, and the type argument goes unused.
        /// DryWetMidi's TimeAs accepts any ITimeSpan type and converts the time to it.
        /// </summary>
        public MetricTimeSpan TimeAs<TTimeSpan>(TempoMap tempoMap) where TTimeSpan : MetricTimeSpan
        {
            return new MetricTimeSpan(tempoMap.Seconds(time));
        }

        public MetricTimeSpan LengthAs<TTimeSpan>(TempoMap tempoMap) where TTimeSpan : MetricTimeSpan
        {
            return new MetricTimeSpan(tempoMap.Seconds(time + length) - tempoMap.Seconds(time));
        }
    }

    public class MetricTimeSpan
    {
        public MetricTimeSpan(double totalSeconds)
        {
            TotalSeconds = totalSeconds;
        }

        public double TotalSeconds { get; }
    }
}
