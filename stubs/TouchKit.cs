// Stand-in for the TouchKit gesture library: a plain stand-in of the touch device. It keeps the added
// recognizers, and the host makes a swipe with Swipe(direction).
using System;
using System.Collections.Generic;

public enum TKSwipeDirection { Left, Right, Up, Down }

public enum TKGestureRecognizerState { Began, Recognized }

public class TKSwipeRecognizer
{
    public event Action<TKSwipeRecognizer> gestureRecognizedEvent;

    public TKSwipeRecognizer(float minimumDistanceCm)
    {
    }

    public TKGestureRecognizerState state { get; private set; }

    public TKSwipeDirection completedSwipeDirection { get; private set; }

    internal void Report(TKSwipeDirection direction, TKGestureRecognizerState reached)
    {
        completedSwipeDirection = direction;
        state = reached;
        gestureRecognizedEvent?.Invoke(this);
    }
}

public static class TouchKit
{
    private static readonly List<TKSwipeRecognizer> recognizers = new List<TKSwipeRecognizer>();

    public static void addGestureRecognizer(TKSwipeRecognizer recognizer)
    {
        recognizers.Add(recognizer);
    }

    public static void removeAllGestureRecognizers()
    {
        recognizers.Clear();
    }

    /// <summary>
    /// A finger swipes in a direction and lifts: each recognizer hears the swipe begin, then
    /// complete with the Recognized state.
    /// </summary>
    public static void Swipe(TKSwipeDirection direction)
    {
        foreach (var state in new[] { TKGestureRecognizerState.Began, TKGestureRecognizerState.Recognized })
        {
            new List<TKSwipeRecognizer>(recognizers).ForEach(r => r.Report(direction, state));
        }
    }
}
