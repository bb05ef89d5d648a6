/*
 * Runs the chosen engine's search on a background thread and copies its results into public fields
 * for display. Start subscribes to the settings and engine events and launches the first search.
 * Engine events update eval, bestMove, tile, cell and bestLine, while StartSearch and the finish
 * event only set flags. Update reads those flags on the main thread to time the search, log, and,
 * with iterative deepening, restart at the next depth.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using static Engine;

public class EngineManager : MonoBehaviour
{
    private Thread thread;
    private Engine engine;
    /// <summary>
    /// Iterative deepening starts this at 1 and raises it by one per finished search; otherwise it
    /// stays at 6.
    /// </summary>
    public int depth;
    public int eval;
    public Move bestMove;
    public int tile;
    public int cell;
    public List<Move> bestLine;
    /// <summary>
    /// Set by the search thread after a normal finish; Update clears it and either deepens or only
    /// signals the depth.
    /// </summary>
    private bool isSearchDone;
    /// <summary>
    /// Raised by onFinishedSearch so the timing and logging run in Update on the main thread, not
    /// on the search thread.
    /// </summary>
    private bool stopEngineTimer;

    private void Start()
    {
        EngineSettings.Update += UpdateEngine;
        onEvaluationChanged += UpdateEvaluation;
        onBestMoveChanged += UpdateBestMove;
        onEngineLinesChanged += UpdateEngineLines;
        onFinishedSearch += StopEngineTimer;

        UpdateEngine();
    }

    private void OnDestroy()
    {
        EngineSettings.Update -= UpdateEngine;
        onEvaluationChanged -= UpdateEvaluation;
        onBestMoveChanged -= UpdateBestMove;
        onEngineLinesChanged -= UpdateEngineLines;
        onFinishedSearch -= StopEngineTimer;

        // Stop search thread also here

        thread?.Abort();
    }

    private void Update()
    {
        if (stopEngineTimer)
        {
            // debug.time held Time.time from when the search started, so this leaves the elapsed
            // seconds.
            engine.debug.time = Time.time - engine.debug.time;

            if (AppManager.instance.engineSettings.debug.isDebug) { 
                Debug.Log(depth);
                Debug.Log(engine.PrintDebugInformation());
            }

            stopEngineTimer = false;
        }

        // Example: a finished depth 3 search makes this branch abort the old thread, set depth 4
        // and search again.
        if (AppManager.instance.engineSettings.iterativeDeepening.isIterative && isSearchDone)
        {
            isSearchDone = false;
            thread?.Abort();
            depth++;

            EngineLinesManager.onDepthChanged?.Invoke();

            if (engine != null)
            {
                engine.debug.time = Time.time;
                thread = new Thread(StartSearch);
                thread.Start();
            }
        }
        else if (isSearchDone)
        {
            isSearchDone = false;
            EngineLinesManager.onDepthChanged?.Invoke();
        }
    }

    public void UpdateEngine()
    {
        // Stop thread if running
        isSearchDone = false;
        // Any running search is aborted before the engine object is replaced.
        thread?.Abort();

        // Get input
        if (AppManager.instance.engineSettings.iterativeDeepening.isIterative)
                depth = 1;
        else
                depth = 6;

        // Get and overwrite engine
        switch (AppManager.instance.engineSettings.engine.EngineOption)
        {
            case EngineSettings.Engine.EngineOptions.NONE:
                engine = null;
                eval = 0;
                // (-1, -1) stands for no move while no engine is selected.
                bestMove = new Move(-1, -1);
                tile = 0;
                cell = 0;
                break;

            case EngineSettings.Engine.EngineOptions.ISOHEL_Z1:
                engine = new Isohelz1();
                break;

            case EngineSettings.Engine.EngineOptions.ISOHEL_Z2:
                engine = new SytaNor.Isohelz2();
                break;
        }

        // Start
        if (engine != null)
        {
            engine.debug.time = Time.time;
            thread = new Thread(StartSearch);
            thread.Start();
        }
    }

    public void UpdateEvaluation(int eval)
    {
        this.eval = eval;
    }

    public void UpdateBestMove(Move bestMove)
    {
        this.bestMove = bestMove;
        this.tile = bestMove.tile;
        this.cell = bestMove.cell;
    }

    public void UpdateEngineLines(List<Move> bestLine)
    {
        this.bestLine = bestLine;
    }

    public void StartSearch()
    {
        engine.debugLog = AppManager.instance.engineSettings.debug.isDebug;
        engine.ReceiveBoard(GameManager.instance.board.GetFEN());
        engine.Search(depth);

        // A score above 99919 in magnitude, or a maxPly that is set and below depth, leaves
        // isSearchDone false, so Update starts no deeper search.
        if (Mathf.Abs(eval) > 99919 || (engine.maxPly < depth && engine.maxPly > -1))
        {
            isSearchDone = false;
            return;
        }

        isSearchDone = true;
    }

    public void StopEngineTimer()
    {
        stopEngineTimer = true;
    }

    public string GetEvalString()
    {
        // eval is in hundredths. Zero gets "+". For example -1234 gives "-12.34", 5 gives "+0.05",
        // and 99997 gives "+M3".
        string str = Math.Sign(eval) == -1 ? "-" : "+";
        if (Mathf.Abs(eval) > 100000)
        {
            str += "Checkmate";
        }
        else if (Mathf.Abs(eval) > 99919)
        {
            str += "M" + (100000 - Mathf.Abs(eval));
        }
        else
        {
            str += Mathf.Abs(eval) / 100 + "."
                + (Mathf.Abs(eval) % 100 / 10)
                + (Mathf.Abs(eval) % 10);
        }

        return str;
    }
}
