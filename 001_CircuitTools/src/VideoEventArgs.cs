/*
 * Event data for video updates: one type carries a readonly position, start position and scrubbing
 * flag (false unless passed), the other a writable integer Controller.
 */
using System;

namespace CircuitTools
{
    public class VideoPositionEventArgs : EventArgs
    {
        public readonly double Position;
        public readonly double StartPosition;
        public readonly bool Scrubbing;

        public VideoPositionEventArgs(double position, double startPosition, bool scrubbing = false)
        {
            Position = position;
            StartPosition = startPosition;
            Scrubbing = scrubbing;
        }
    }

    public class VideoControllerEventArgs : EventArgs
    {
        public int Controller;

        public VideoControllerEventArgs(int controller)
        {
            Controller = controller;
        }
    }
}
