using UnityEngine;
using System.Collections.Generic;
using System.IO;

using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Interaction;


public class MIDIReader : MonoBehaviour
{
    public string spawnPath;
    public string tapTempoPath;
    public string interactionTempoPath;

    public List<float> GarbageTimes { get; private set; } = new List<float>();
    public List<int> GarbagePositions { get; private set; } = new List<int>();  
    public List<float> CoinTimes { get; private set; } = new List<float>();
    public List<int> CoinPositions { get; private set; } = new List<int>();  
    public List<float> TapTempoTimes { get; private set; } = new List<float>();
    public List<float> InteractionTimes { get; private set; } = new List<float>();
    public List<float> InteractionDurations { get; private set; } = new List<float>();

    private float TurtleStartBeatTime = -1f;
    public float TurtleStartFlagTime = -1f;
    public float EndGameTime = -1f;
    public float LaLaMoveTime1 = -1f;
    public float LaLaMoveTime2 = -1f;

    public void LoadMIDI()
    {
        if (!string.IsNullOrEmpty(spawnPath))
        {
            ParseGarbage(spawnPath);
        }

        if (!string.IsNullOrEmpty(spawnPath))
        {
            ParseCoin(spawnPath);
        }

        if (!string.IsNullOrEmpty(tapTempoPath))
        {
            ParseTapTempo(tapTempoPath);
        }

        if (!string.IsNullOrEmpty(interactionTempoPath))
        {
            ParseInteractionTempo(interactionTempoPath);
        }
    }

    void ParseGarbage(string pathName)
    {
        string path = Path.Combine(Application.streamingAssetsPath, pathName);

        MidiFile midiFile = null;

        if (File.Exists(path))
        {
            midiFile = MidiFile.Read(path);
            Debug.Log("MIDI file loaded successfully.");
        }
        else
        {
            Debug.LogError("MIDI file not found at path: " + path);
            return;
        }

        // Get the tempo map from the MIDI file to convert MIDI ticks to seconds
        TempoMap tempoMap = midiFile.GetTempoMap();

        // Parse the MIDI file
        foreach (var note in midiFile.GetNotes()) // Get all notes in the MIDI file
        {
            // Check if the note is C4, D4, or E4
            if (note.NoteNumber == 60 || note.NoteNumber == 62 || note.NoteNumber == 64) // C4 = 60, D4 = 62, E4 = 64
            {   
                // Get the time of the note in seconds
                var time = note.TimeAs<MetricTimeSpan>(tempoMap);

                // Convert the time to a float (total seconds) and add it to the NoteTimes list
                GarbageTimes.Add((float)time.TotalSeconds);

                // Calculate the column index based on the note
                // For this example, let's say: C4 = 0, D4 = 1, E4 = 2
                int columnIndex = (note.NoteNumber - 60) / 2;  // This gives 0 for C4, 1 for D4, and 2 for E4
                GarbagePositions.Add(columnIndex);
            }
        }

        // Optionally log the parsed times to debug
        Debug.Log("Performance parsed: Garbage spawn data loaded.");
    }

    void ParseCoin(string pathName)
    {
        string path = Path.Combine(Application.streamingAssetsPath, pathName);

        MidiFile midiFile = null;

        if (File.Exists(path))
        {
            midiFile = MidiFile.Read(path);
            Debug.Log("MIDI file loaded successfully.");
        }
        else
        {
            Debug.LogError("MIDI file not found at path: " + path);
            return;
        }

        // Get the tempo map from the MIDI file to convert MIDI ticks to seconds
        TempoMap tempoMap = midiFile.GetTempoMap();

        // Parse the MIDI file
        foreach (var note in midiFile.GetNotes()) // Get all notes in the MIDI file
        {
            // Check if the note is F4, G4, or A4
            if (note.NoteNumber == 65 || note.NoteNumber == 67 || note.NoteNumber == 69) // F4 = 65, G4 = 67, A4 = 69
            {   

                // Get the time of the note in seconds
                var time = note.TimeAs<MetricTimeSpan>(tempoMap);

                // Convert the time to a float (total seconds) and add it to the NoteTimes list
                CoinTimes.Add((float)time.TotalSeconds);

                // Calculate the column index based on the note
                int columnIndex = (note.NoteNumber - 65) / 2;  // This gives 0 for F4, 1 for G4, and 2 for A4
                CoinPositions.Add(columnIndex);
            }
        }

        // Optionally log the parsed times to debug
        Debug.Log("Performance parsed: coin spawn data loaded.");
    }

    void ParseTapTempo(string pathName)
    {
        string path = Path.Combine(Application.streamingAssetsPath, pathName);

        MidiFile midiFile = null;

        if (File.Exists(path))
        {
            midiFile = MidiFile.Read(path);
            Debug.Log("MIDI file loaded successfully.");
        }
        else
        {
            Debug.LogError("MIDI file not found at path: " + path);
            return;
        }

        // Get the tempo map from the MIDI file to convert MIDI ticks to seconds
        TempoMap tempoMap = midiFile.GetTempoMap();

        // Parse the MIDI file
        foreach (var note in midiFile.GetNotes()) // Get all notes in the MIDI file
        {
            TapTempoTimes.Add((float)note.TimeAs<MetricTimeSpan>(tempoMap).TotalSeconds);

            if (note.NoteNumber == 60) {
                // Get the time of the note in seconds
                var time = note.TimeAs<MetricTimeSpan>(tempoMap);

                TurtleStartBeatTime = (float) time.TotalSeconds;

            } else if (note.NoteNumber == 62) {
                // Get the time of the note in seconds
                var time = note.TimeAs<MetricTimeSpan>(tempoMap);

                TurtleStartFlagTime = (float) time.TotalSeconds;

            } else if (note.NoteNumber == 96) {
                // Get the time of the note in seconds
                var time = note.TimeAs<MetricTimeSpan>(tempoMap);

                EndGameTime = (float) time.TotalSeconds;

            } else if (note.NoteNumber == 48) {
                // Get the time of the note in seconds
                var time = note.TimeAs<MetricTimeSpan>(tempoMap);

                LaLaMoveTime1 = (float) time.TotalSeconds;

            } else if (note.NoteNumber == 55) {
                // Get the time of the note in seconds
                var time = note.TimeAs<MetricTimeSpan>(tempoMap);

                LaLaMoveTime2 = (float) time.TotalSeconds;

            } 
        } 

        // Optionally log the parsed times to debug
        Debug.Log("TapTempoTimes parsed: Rhythm data loaded.");
    }

    void ParseInteractionTempo(string pathName)
    {
        string path = Path.Combine(Application.streamingAssetsPath, pathName);

        MidiFile midiFile = null;

        if (File.Exists(path))
        {
            midiFile = MidiFile.Read(path);
            Debug.Log("MIDI file loaded successfully.");
        }
        else
        {
            Debug.LogError("MIDI file not found at path: " + path);
            return;
        }

        // Get the tempo map from the MIDI file to convert MIDI ticks to seconds
        TempoMap tempoMap = midiFile.GetTempoMap();

        // Parse the MIDI file
        foreach (var note in midiFile.GetNotes()) // Get all notes in the MIDI file
        {

            // Get the time of the note in seconds
            var time = note.TimeAs<MetricTimeSpan>(tempoMap);

            // Convert the length (duration) of the note to seconds
            var duration = note.LengthAs<MetricTimeSpan>(tempoMap);
            double durationInSeconds = duration.TotalSeconds;

            // Convert the time to a float (total seconds) and add it to the NoteTimes list
            InteractionTimes.Add((float)time.TotalSeconds - (float)durationInSeconds / 2);
            InteractionDurations.Add((float)durationInSeconds);
        }

        // Optionally log the parsed times to debug
        Debug.Log("InteractionTimes parsed: Player interaction rhythm data loaded.");
        DebugData();
    }

    public void DebugData(){

        Debug.Log("Interaction Times:");
        foreach (var time in InteractionTimes)
        {
            Debug.Log(time);
        }
    }
}
