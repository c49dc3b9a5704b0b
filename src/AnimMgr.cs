/*
 * Drives a sequence of timed animation steps from one normalized time value. Each pass, the caller
 * calls FrameBegin with the time and the total frame count, then calls IsInFrame once per step, in
 * the same order every pass. The first pass only records each step's duration and cumulative start
 * frame and reports nothing. Later passes find the active step and report, for each step, whether
 * it runs, its progress subT, and one-shot start and end flags.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimMgr
{
    public int frames;
    public float t;

    public List<bool> frameStarted = new List<bool>();
    public List<bool> frameEnded = new List<bool>();
    public List<int> frameDurations = new List<int>();
    public List<int> frameStarts = new List<int>();
    public float subT;
    public float simFrameF;
    public int fCount;

    public bool debugLog;
    int lastFrame;
    int frame;
    string dbgLogStr;
    bool initializing;

    public void FrameBegin(float t, int maxFrames)
    {
        this.t = t;
        frames = 0;
        subT = 0;
        fCount = 0;
        // Maps t to a frame position; for example, maxFrames 60 and t 0.5 give 30.
        simFrameF = maxFrames * t;
        if (frameStarts.Count > 0)
        {
            initializing = false;
            lastFrame = frame;
            frame = 0;
            // Picks the last step whose start is at or before simFrameF: with starts 0, 10 and 30
            // and simFrameF 30 it is step 2, since 30 is not greater than 30.
            for (int fi = 0; fi < frameStarts.Count; fi++)
            {
                if (frameStarts[fi] > simFrameF)
                    break;
                frame = fi;
            }
        }
        else
        {
            initializing = true;
        }
        if (debugLog)
        {
            // Prints the previous pass's log before starting a new one, so each pass's lines
            // appear at the next FrameBegin.
            Debug.Log(dbgLogStr);
            dbgLogStr = $"frame={frame} lastFrame={lastFrame} simFrameF={simFrameF} t={t}\n";
        }
        // Going backwards in time means the animation looped, so the flags are cleared; those of
        // the steps from the previous frame on are cleared by IsInFrame once it has closed them out.
        if (frame < lastFrame)
        {
            for (int fi = 0; fi < lastFrame; fi++)
            {
                frameStarted[fi] = false;
                frameEnded[fi] = false;
            }
        }
    }

    public bool IsInFrame(int dur) => IsInFrame(dur, out _, out _);
    public bool IsInFrame(int dur, out bool start) => IsInFrame(dur, out start, out _);
    public bool IsInFrame(int dur, out bool start, out bool end)
    {
        start = false;
        end = false;
        frames += dur;
        // A step is registered only the first time its index is reached, so durations passed on
        // later passes are ignored except for the frames total.
        if (frameStarted.Count <= fCount)
        {
            frameStarted.Add(false);
            frameEnded.Add(false);
            frameDurations.Add(dur);
            int st = 0;
            for (int i = 0; i < fCount; i++)
            {
                st += frameDurations[i];
            }
            frameStarts.Add(st);
        }
        if (initializing)
            return false;

        int reason = 0;
        subT = 0;
        bool inFrame = fCount == frame;
        if (inFrame)
        {
            subT = Mathf.Clamp01((simFrameF - frameStarts[fCount]) / frameDurations[fCount]);
        }
        // An earlier step that has not ended is closed out at subT 1, so its end still fires when
        // time skipped past it.
        if (fCount < frame && !frameEnded[fCount])
        {
            inFrame = true;
            subT = 1;
            reason = 1;
        }
        // After a loop, steps from the previous active step onward that never ended are closed out
        // here with subT 1.
        if (frame < lastFrame && fCount >= lastFrame && !frameEnded[fCount])
        {
            inFrame = true;
            subT = 1;
            reason = 2;
        }
        if (inFrame)
        {
            if (!frameStarted[fCount])
            {
                frameStarted[fCount] = true;
                start = true;
            }
            if (subT == 1 && !frameEnded[fCount])
            {
                frameEnded[fCount] = true;
                end = true;
            }
        }
        // Clears these steps' flags once they are handled, so the next cycle can start them again.
        if (frame < lastFrame && fCount >= lastFrame)
        {
            frameStarted[fCount] = false;
            frameEnded[fCount] = false;
        }
        if (debugLog)
        {
            dbgLogStr += $"fCount={fCount} inFrame={inFrame} rsn={reason} start={start} end={end} subT={subT} \n";
        }
        fCount++;
        return inFrame;
    }
}
